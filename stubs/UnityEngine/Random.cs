// Stand-in of Unity's Random: Range (int max-exclusive, float inclusive), value and seeding, backed by a System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random();
        static int currentSeed;

        [Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
        public static int seed { get => currentSeed; set => InitState(value); }

        /// <summary>
        /// A given seed gives other numbers than in Unity, whose generator is not System.Random.
        /// </summary>
        public static void InitState(int seed) { currentSeed = seed; generator = new System.Random(seed); }

        public static float value => (generator.Next() & 0x007FFFFF) * (1f / 8388607f);

        public static float Range(float min, float max) => min + (max - min) * value;

        public static int Range(int min, int max)
        {
            if (min < max) return (int)(min + generator.NextInt64((long)max - min));
            if (min > max) return (int)(min - generator.NextInt64((long)min - max));
            return min;
        }
    }
}
