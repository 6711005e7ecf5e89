// Stand-in plumbing shared by the plug-in stand-ins (UniRx, UniTask, DOTween): their work on the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIns
{
    internal static class FrameLoop
    {
        static readonly List<Func<bool>> _update = new(), _fixed = new();
        static int _lastFrame = -1;

        // Scaled time of the frames run since start; the clock of the frame-loop scheduler.
        public static double Time { get; private set; }

        // The step runs each frame (or fixed step) until it returns false.
        public static void Add(bool fixedStep, Func<bool> step)
        {
            if (UnityEngine.Time.frameCount < _lastFrame) { _update.Clear(); _fixed.Clear(); _lastFrame = UnityEngine.Time.frameCount; } // the host was reset (once)
            // Handlers may have been cleared by EngineHost.Reset: subscribe again, never twice.
            EngineHost.OnUpdate -= TickUpdate; EngineHost.OnUpdate += TickUpdate;
            EngineHost.OnFixedUpdate -= TickFixed; EngineHost.OnFixedUpdate += TickFixed;
            (fixedStep ? _fixed : _update).Add(step);
        }

        static void TickUpdate()
        {
            _lastFrame = UnityEngine.Time.frameCount;
            Time += UnityEngine.Time.deltaTime;
            Run(_update);
        }

        static void TickFixed() => Run(_fixed);

        // Steps added while running wait for the next tick.
        static void Run(List<Func<bool>> list)
        {
            int n = list.Count;
            for (int i = 0; i < n && i < list.Count; i++)
            {
                var step = list[i];
                if (step == null) continue;
                bool keep;
                try { keep = step(); }
                catch (Exception e) { Debug.LogError(e.ToString()); keep = false; }
                if (!keep && i < list.Count) list[i] = null;
            }
            list.RemoveAll(s => s == null);
        }
    }
}
