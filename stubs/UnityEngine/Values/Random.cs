// Stand-in for Unity's Random: Range (int: max exclusive, float: both ends inclusive) from one seeded generator.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        // Restarts the sequence (Unity's Random.InitState); lets a run be repeated.
        public static void InitState(int seed) => rng = new System.Random(seed);

        // A float in [0, 1], both ends included.
        public static float value => rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);

        public static float Range(float min, float max) => min + (max - min) * value;

        // min inclusive, max exclusive; returns min when they are equal and counts down from min when max < min.
        public static int Range(int min, int max)
        {
            if (min < max) return rng.Next(min, max);
            if (min > max) return rng.Next(max, min) + 1;
            return min;
        }
    }
}
