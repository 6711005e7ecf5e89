// Stand-in for the engine's rendering, animation and effects types: they keep the values set on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }
    public sealed class Texture2D : Texture { }
    public enum RenderTextureFormat { ARGB32 }
    public sealed class RenderTexture : Texture
    {
        /// <summary>
        /// Depth and format are ignored; Unity's RenderTexture keeps both.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
    }
    public sealed class Sprite : Object { }
    public sealed class Shader : Object { }
    public static class Graphics
    {
        /// <summary>
        /// Copies nothing into dest, unlike Unity's Blit.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
    }
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public sealed class TrailRenderer : Component
    {
        public float time { get; set; } = 5f;
    }

    public enum LightShadows { None, Hard, Soft }
    public sealed class Light : Behaviour
    {
        public LightShadows shadows { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }
    public sealed class Animator : Behaviour
    {
        readonly Dictionary<object, object> values = new Dictionary<object, object>();
        /// <summary>
        /// Any name is stored here; Unity warns on a parameter the controller doesn't define.
        /// </summary>
        public void SetFloat(string name, float v) => values[name] = v;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) ? (float)v : 0f;
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => values[("state", layer)] = stateName;
        public void CrossFade(string stateName, float duration) => values[("state", -1)] = stateName;
        public void SetIKPosition(AvatarIKGoal goal, Vector3 p) => values[(goal, 0)] = p;
        public void SetIKRotation(AvatarIKGoal goal, Quaternion r) => values[(goal, 1)] = r;
        public void SetIKPositionWeight(AvatarIKGoal goal, float w) => values[(goal, 2)] = w;
        public void SetIKRotationWeight(AvatarIKGoal goal, float w) => values[(goal, 3)] = w;
    }

    /// <summary>
    /// Empty here; Unity's AnimationCurve holds keys and has Evaluate.
    /// </summary>
    [Serializable] public class AnimationCurve { }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        /// <summary>
        /// Alpha is lerped along with the color keys; Unity's Gradient takes alpha from separate
        /// alphaKeys instead.
        /// </summary>
        public Color Evaluate(float t)
        {
            var k = colorKeys;
            if (k.Length == 0) return Color.white;
            if (t <= k[0].time) return k[0].color;
            for (int i = 1; i < k.Length; i++)
                if (t <= k[i].time) return Color.Lerp(k[i - 1].color, k[i].color, k[i].time > k[i - 1].time ? (t - k[i - 1].time) / (k[i].time - k[i - 1].time) : 1f);
            return k[k.Length - 1].color;
        }
    }
    [Serializable]
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static Texture2D texture { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => Cursor.texture = texture;
    }

    public enum SystemLanguage { English = 10, Russian = 30 }
    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Settable here, while Unity's Application.version is read-only.
        /// </summary>
        public static string version { get; set; } = "1.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    }
    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
