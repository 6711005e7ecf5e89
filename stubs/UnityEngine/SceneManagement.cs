// Stand-in for the engine's SceneManager: LoadScene ends the scene's objects (not DontDestroyOnLoad ones) and has the host build the named scene.
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Host side: builds the named scene's objects.
        public static Action<string> SceneBuilder;
        static string pending;


        // Inside a frame the load happens at the frame's end; outside one, at once.
        public static void LoadScene(string sceneName)
        {
            if (Eng.inFrame) pending = sceneName; else Load(sceneName);
        }
        internal static void RunPending() { if (pending != null) { var n = pending; pending = null; Load(n); } }
        static void Load(string sceneName)
        {
            foreach (var go in Eng.objects.ToArray())
                if (go.transform.parent == null && !go.dontDestroy && !go.asset) Eng.DestroyNow(go);
            SceneBuilder?.Invoke(sceneName);
        }
        internal static void Reset() { SceneBuilder = null; pending = null; }
    }
}
