using System.Globalization;

namespace Utils
{
    /// <summary>
    /// Text formatting for the HUD.
    /// </summary>
    public static class TextHelper
    {
        /// <summary>
        /// Formats a duration as hours, minutes and seconds with hundredths, each followed by its
        /// unit, leaving out leading zero parts: 83.456 gives "1" + minutes + "23.46" + seconds.
        /// Returns the fallback for a duration that is not positive or not finite.
        /// </summary>
        public static string FormatTime(float seconds, string hoursUnit, string minutesUnit, string secondsUnit, string fallback)
        {
            if (!(seconds > 0f) || float.IsInfinity(seconds) || seconds >= float.MaxValue)
            {
                return fallback;
            }

            int hundredths = (int)System.Math.Round(seconds * 100.0);
            int hours = hundredths / 360000;
            int minutes = (hundredths / 6000) % 60;
            float secs = (hundredths % 6000) / 100f;

            if (hours > 0)
            {
                return hours + hoursUnit + minutes.ToString("00") + minutesUnit + secs.ToString("00.00", CultureInfo.InvariantCulture) + secondsUnit;
            }
            if (minutes > 0)
            {
                return minutes + minutesUnit + secs.ToString("00.00", CultureInfo.InvariantCulture) + secondsUnit;
            }
            return secs.ToString("0.00", CultureInfo.InvariantCulture) + secondsUnit;
        }
    }
}
