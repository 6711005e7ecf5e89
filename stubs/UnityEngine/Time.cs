// Stand-in for the engine's Time: advanced by EngineHost.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        internal static float t, dt, ut, udt, ft;
        internal static bool inFixed;
        public static float time => inFixed ? ft : t;
        public static float deltaTime => inFixed ? fixedDeltaTime : dt;
        public static float unscaledTime => ut;
        public static float unscaledDeltaTime => udt;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Reset() { t = dt = ut = udt = ft = 0; frameCount = 0; timeScale = 1f; fixedDeltaTime = 0.02f; inFixed = false; }
    }
}
