// Stand-in for the engine's Resources: Load returns the prefab or asset the host registered under that path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Host side. A registered GameObject becomes an asset (a prefab): out of the scene, no messages, survives scene loads.
        // Register it before adding its scripts to keep their Awake from running on the prefab itself.
        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
            var go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (go == null) return;
            go.transform.SetParent(null, true);
            go.asset = true;
            Eng.Reconcile(go);
        }
        internal static void Clear() => assets.Clear();

        public static Object Load(string path) => assets.TryGetValue(path, out var a) && a ? a : null;
        public static T Load<T>(string path) where T : Object => (T)As(Load(path), typeof(T));
        static Object As(Object a, Type type)
        {
            if (a == null || type.IsInstanceOfType(a)) return a;
            var go = a as GameObject ?? (a as Component)?.gameObject;
            if (go == null) return null;
            return type == typeof(GameObject) ? go : typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }
    }
}
