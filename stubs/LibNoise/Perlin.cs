// Stand-in for LibNoise.Generator.Perlin (coherent noise library): fractal gradient (Perlin)
// noise, the sum of OctaveCount octaves of 3D gradient noise, each at Lacunarity times the
// frequency and Persistence times the amplitude of the one before; output about -1..1.
using System;

namespace LibNoise.Generator
{
    public class Perlin : ModuleBase
    {
        // The twelve gradients: the edge mid-points of a cube.
        private static readonly int[,] s_gradients =
        {
            { 1, 1, 0 }, { -1, 1, 0 }, { 1, -1, 0 }, { -1, -1, 0 },
            { 1, 0, 1 }, { -1, 0, 1 }, { 1, 0, -1 }, { -1, 0, -1 },
            { 0, 1, 1 }, { 0, -1, 1 }, { 0, 1, -1 }, { 0, -1, -1 }
        };

        /// <summary>
        /// These defaults match the library's, but the stub has no setters for them, unlike the
        /// library's Perlin, which exposes Frequency, Lacunarity, Persistence, OctaveCount and Seed
        /// properties. Every instance here gives the same noise.
        /// </summary>
        private double m_frequency = 1.0;
        private double m_lacunarity = 2.0;
        private double m_persistence = 0.5;
        private int m_octaveCount = 6;
        private int m_seed;

        public override double GetValue(double x, double y, double z)
        {
            double value = 0.0;
            double amplitude = 1.0;
            x *= m_frequency;
            y *= m_frequency;
            z *= m_frequency;
            for (int octave = 0; octave < m_octaveCount; octave++)
            {
                value += GradientNoise(x, y, z, m_seed + octave) * amplitude;
                x *= m_lacunarity;
                y *= m_lacunarity;
                z *= m_lacunarity;
                amplitude *= m_persistence;
            }
            return value;
        }

        /// <summary>One octave: the gradients of the eight lattice corners around the point, dotted
        /// with the offsets to it and blended with a quintic fade.</summary>
        private static double GradientNoise(double x, double y, double z, int seed)
        {
            int x0 = (int)Math.Floor(x);
            int y0 = (int)Math.Floor(y);
            int z0 = (int)Math.Floor(z);
            double fx = x - x0;
            double fy = y - y0;
            double fz = z - z0;
            // The quintic fade is always used here, whereas the library's Perlin picks the curve
            // by its Quality setting.
            double u = Fade(fx);
            double v = Fade(fy);
            double w = Fade(fz);

            double c000 = Corner(x0, y0, z0, seed, fx, fy, fz);
            double c100 = Corner(x0 + 1, y0, z0, seed, fx - 1, fy, fz);
            double c010 = Corner(x0, y0 + 1, z0, seed, fx, fy - 1, fz);
            double c110 = Corner(x0 + 1, y0 + 1, z0, seed, fx - 1, fy - 1, fz);
            double c001 = Corner(x0, y0, z0 + 1, seed, fx, fy, fz - 1);
            double c101 = Corner(x0 + 1, y0, z0 + 1, seed, fx - 1, fy, fz - 1);
            double c011 = Corner(x0, y0 + 1, z0 + 1, seed, fx, fy - 1, fz - 1);
            double c111 = Corner(x0 + 1, y0 + 1, z0 + 1, seed, fx - 1, fy - 1, fz - 1);

            double y0z0 = Lerp(c000, c100, u);
            double y1z0 = Lerp(c010, c110, u);
            double y0z1 = Lerp(c001, c101, u);
            double y1z1 = Lerp(c011, c111, u);
            return Lerp(Lerp(y0z0, y1z0, v), Lerp(y0z1, y1z1, v), w);
        }

        private static double Corner(int ix, int iy, int iz, int seed, double dx, double dy, double dz)
        {
            int g = (int)(Hash(ix, iy, iz, seed) % 12u);
            return s_gradients[g, 0] * dx + s_gradients[g, 1] * dy + s_gradients[g, 2] * dz;
        }

        private static uint Hash(int ix, int iy, int iz, int seed)
        {
            uint h = (uint)ix * 0x8DA6B343u ^ (uint)iy * 0xD8163841u ^ (uint)iz * 0xCB1AB31Fu ^ (uint)seed * 0x9E3779B1u;
            h ^= h >> 16;
            h *= 0x7FEB352Du;
            h ^= h >> 15;
            h *= 0x846CA68Bu;
            h ^= h >> 16;
            return h;
        }

        private static double Fade(double t)
        {
            return t * t * t * (t * (t * 6.0 - 15.0) + 10.0);
        }

        private static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }
    }
}
