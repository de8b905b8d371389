// Stand-in for UnityEngine.Random: seeded generator; int Range excludes max, float Range includes it.
namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// Values come from System.Random, so a sequence never matches Unity's own generator.
        /// </summary>
        private static System.Random generator = new System.Random();

        public static float value => generator.Next(0, 16777217) / 16777216f;

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive) return minInclusive + (int)(generator.NextDouble() * ((long)maxExclusive - minInclusive));
            return maxExclusive + 1 + (int)(generator.NextDouble() * ((long)minInclusive - maxExclusive));
        }
    }
}
