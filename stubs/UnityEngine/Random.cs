// Stand-in for the Unity engine (UnityEngine): the global seedable random number generator (Random).
using System;

namespace UnityEngine
{
    public static class Random
    {
        // The generator's whole state (xorshift128); it serializes through JsonUtility.
        [Serializable]
        public struct State
        {
            [SerializeField] private uint s0;
            [SerializeField] private uint s1;
            [SerializeField] private uint s2;
            [SerializeField] private uint s3;

            internal State(uint seed)
            {
                s0 = seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }

            internal uint Next()
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        private static State current = new State((uint)Environment.TickCount);
        private static int lastSeed = Environment.TickCount;

        public static State state
        {
            get => current;
            set => current = value;
        }

        public static void InitState(int seed)
        {
            lastSeed = seed;
            current = new State((uint)seed);
        }

        [Obsolete("Use Random.InitState and Random.state instead.")]
        public static int seed
        {
            get => lastSeed;
            set => InitState(value);
        }

        // A float from 0 to 1, both included.
        public static float value => (current.Next() & 0x7FFFFF) / 8388607f;

        // min and max both included.
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // max excluded; min when the range is empty.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive < maxExclusive)
                return (int)(minInclusive + (long)(current.Next() % (uint)((long)maxExclusive - minInclusive)));
            return (int)(minInclusive - (long)(current.Next() % (uint)((long)minInclusive - maxExclusive)));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
