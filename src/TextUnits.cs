using System;

namespace Utils
{
    /// <summary>
    /// Unit labels shown by the HUD.
    /// </summary>
    [Serializable]
    public class TextUnits
    {
        public string Hours = "h ";
        public string Minutes = "' ";
        public string Seconds = "\"";
        public string Speed = "km/h";
    }
}
