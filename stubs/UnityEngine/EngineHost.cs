// Stand-in for the engine's player loop: the host drives frames; scripts get their messages, coroutines run, destroys land at frame end.
using System;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static event Action OnFixedUpdate;
        public static event Action OnUpdate;
        public static event Action OnLateUpdate;

        public static void RunFrame(float deltaTime)
        {
            Eng.inFrame = true;
            try
            {
                Time.frameCount++;
                Time.udt = deltaTime; Time.ut += deltaTime;
                Time.dt = deltaTime * Time.timeScale; Time.t += Time.dt;
                Eng.RunStarts();
                while (Time.fixedDeltaTime > 0 && Time.ft + Time.fixedDeltaTime <= Time.t + 1e-5f)
                {
                    Time.ft += Time.fixedDeltaTime;
                    Time.inFixed = true;
                    try { Each("FixedUpdate"); Safe(OnFixedUpdate); }
                    finally { Time.inFixed = false; }
                }
                Each("Update");
                Coroutines();
                Safe(OnUpdate);
                Each("LateUpdate");
                Safe(OnLateUpdate);
                // Called once per frame here; Unity calls OnGUI once per GUI event, so several
                // times a frame.
                Each("OnGUI");
                Eng.RunDestroys();
                SceneManagement.SceneManager.RunPending();
                Eng.coroutines.RemoveAll(c => c.done);
            }
            finally
            {
                Input.EndFrame();
                Eng.inFrame = false;
            }
        }

        static void Each(string message)
        {
            foreach (var mb in Eng.behaviours.ToArray())
                if (!mb.dead && mb.live && mb.started) Eng.Send(mb, message);
        }
        static void Coroutines()
        {
            foreach (var c in Eng.coroutines.ToArray())
            {
                if (c.done) continue;
                if (!Object.Alive(c.owner)) { c.done = true; continue; }
                if (c.Ready()) c.Step();
            }
        }
        static void Safe(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
                try { h(); } catch (Exception e) { Debug.LogException(e); }
        }

        public static void Reset()
        {
            foreach (var go in Eng.objects.ToArray()) if (go.transform.parent == null) Eng.DestroyNow(go);
            foreach (var go in Eng.objects.ToArray()) Eng.DestroyNow(go);
            Eng.objects.Clear(); Eng.behaviours.Clear(); Eng.pendingStart.Clear(); Eng.pendingDestroy.Clear(); Eng.coroutines.Clear();
            Eng.inFrame = false;
            OnFixedUpdate = null; OnUpdate = null; OnLateUpdate = null;
            Time.Reset(); Input.Reset(); Resources.Clear(); SceneManagement.SceneManager.Reset();
        }
    }
}
