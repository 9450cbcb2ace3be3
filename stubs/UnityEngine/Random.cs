// Stand-in for the Unity engine: UnityEngine.Random over a seeded System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static int _seed = System.Environment.TickCount;
        static System.Random _rng = new System.Random(_seed);

        public static int seed { get => _seed; set { _seed = value; _rng = new System.Random(value); } }
        public static float value => Range(0f, 1f);
        public static int Range(int min, int max) => min >= max ? min : _rng.Next(min, max);
        public static float Range(float min, float max) => min + (max - min) * (float)(_rng.Next(0, 0x1000001) / (double)0x1000000);
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }
}
