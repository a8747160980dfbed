// Stand-in for UnityEngine.Random (engine): seeded pseudo-random numbers; Range(int, int) excludes max.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static void InitState(int seed)
        {
            s_random = new System.Random(seed);
        }

        /// <summary>Random float in [0, 1] inclusive.</summary>
        public static float value
        {
            get { return (float)(s_random.Next(0, 16777217) / 16777216.0); }
        }

        public static int Range(int min, int max)
        {
            if (max <= min)
            {
                return min;
            }
            return s_random.Next(min, max);
        }

        /// <summary>Random float in [min, max] inclusive.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }
    }
}
