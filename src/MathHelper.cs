/*
 * Finds the real roots of a cubic and falls back to a quadratic or linear solve when the leading
 * coefficients are below Epsilon; the math runs in double and the roots are stored as float in the
 * caller's list.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// Polynomial root solving.
    /// </summary>
    public static class MathHelper
    {
        private const double Epsilon = 1e-9;

        /// <summary>
        /// Fills roots with the real roots of a*x^3 + b*x^2 + c*x + d = 0 (lower degrees when the
        /// leading coefficients are zero).
        /// </summary>
        public static void SolveThirdDegreeEquation(float a, float b, float c, float d, ref List<float> roots)
        {
            // The list is cleared first, so afterwards it holds only this call's roots.
            roots.Clear();
            if (Math.Abs(a) < Epsilon)
            {
                SolveSecondDegreeEquation(b, c, d, roots);
                return;
            }

            // Depressed cubic t^3 + p*t + q = 0 with x = t - b / 3a.
            double A = b / (double)a, B = c / (double)a, C = d / (double)a;
            double shift = A / 3.0;
            double p = B - A * A / 3.0;
            double q = 2.0 * A * A * A / 27.0 - A * B / 3.0 + C;
            // The sign picks the case: positive gives one real root, negative gives three distinct
            // ones, near zero a repeated one. Example: x^3 - x gives p = -1, q = 0 and
            // discriminant -1/27, so the trigonometric branch yields 1, 0 and -1.
            double discriminant = q * q / 4.0 + p * p * p / 27.0;

            // With p and q both near zero, -shift is a triple root and is added once.
            if (Math.Abs(p) < Epsilon && Math.Abs(q) < Epsilon)
            {
                roots.Add((float)-shift);
            }
            else if (discriminant > Epsilon)
            {
                double sqrtD = Math.Sqrt(discriminant);
                roots.Add((float)(Math.Cbrt(-q / 2.0 + sqrtD) + Math.Cbrt(-q / 2.0 - sqrtD) - shift));
            }
            else if (discriminant < -Epsilon)
            {
                double r = 2.0 * Math.Sqrt(-p / 3.0);
                // Clamping the acos argument to [-1, 1] keeps rounding from producing NaN.
                double phi = Math.Acos(Math.Max(-1.0, Math.Min(1.0, 3.0 * q / (p * r))));
                for (int k = 0; k < 3; ++k)
                {
                    roots.Add((float)(r * Math.Cos((phi - 2.0 * Math.PI * k) / 3.0) - shift));
                }
            }
            else
            {
                // Here 2u - shift is a simple root and -u - shift is a double root, which is added
                // only once.
                double u = Math.Cbrt(-q / 2.0);
                roots.Add((float)(2.0 * u - shift));
                roots.Add((float)(-u - shift));
            }
        }

        private static void SolveSecondDegreeEquation(float a, float b, float c, List<float> roots)
        {
            // With a near zero too, the equation is linear; if b is also near zero, no root is
            // added.
            if (Math.Abs(a) < Epsilon)
            {
                if (Math.Abs(b) >= Epsilon)
                {
                    roots.Add(-c / b);
                }
                return;
            }

            double discriminant = (double)b * b - 4.0 * a * c;
            if (discriminant < 0.0)
            {
                return;
            }
            double sqrtD = Math.Sqrt(discriminant);
            roots.Add((float)((-b + sqrtD) / (2.0 * a)));
            // A zero discriminant gives one repeated root, so the second root is skipped.
            if (sqrtD > 0.0)
            {
                roots.Add((float)((-b - sqrtD) / (2.0 * a)));
            }
        }
    }
}
