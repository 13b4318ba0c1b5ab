// Stand-in for the Unity engine (UnityEngine): camera, colliders and physics picking, renderers, audio, particles (no-ops that keep what is set). Not the engine; written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float fieldOfView = 60, nearClipPlane = 0.3f;
        public float orthographicSize = 5;
        public bool orthographic, useOcclusionCulling = true;
        public int cullingMask = -1;

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Object o in Engine.FindAll(typeof(Camera)))
                {
                    var c = (Camera)o;
                    if (!c.enabled) continue;
                    if (c.gameObject.tag == "MainCamera") return c;
                    first ??= c;
                }
                return first;
            }
        }
        float aspect => (float)Screen.width / Screen.height;
        float HalfHeight(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(l.z);
            return new Vector3((l.x / (h * aspect) + 1) / 2 * Screen.width, (l.y / h + 1) / 2 * Screen.height, l.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float h = HalfHeight(s.z);
            var l = new Vector3((s.x / Screen.width * 2 - 1) * h * aspect, (s.y / Screen.height * 2 - 1) * h, s.z);
            return transform.position + transform.rotation * l;
        }
        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 a = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), b = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane + 1));
            return new Ray(a, b - a);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        internal virtual bool Hit(Vector3 o, Vector3 d, out float t) { t = 0; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override bool Hit(Vector3 o, Vector3 d, out float t)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            t = 0;
            for (int i = 0; i < 3; i++)
            {
                float min = center[i] - size[i] / 2, max = center[i] + size[i] / 2;
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < min || o[i] > max) return false; continue; }
                float a = (min - o[i]) / d[i], b = (max - o[i]) / d[i];
                near = Math.Max(near, Math.Min(a, b)); far = Math.Min(far, Math.Max(a, b));
            }
            if (near > far || far < 0) return false;
            t = Math.Max(near, 0);
            return true;
        }
    }

    public static class Physics
    {
        static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Object o in Engine.FindAll(typeof(Collider)))
            {
                var c = (Collider)o;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                Transform t = c.transform;
                Vector3 lo = t.InverseTransformPoint(ray.origin), ld = t.InverseTransformPoint(ray.origin + ray.direction) - lo;
                if (!c.Hit(lo, ld, out float k)) continue;
                Vector3 p = t.TransformPoint(lo + ld * k);
                float dist = Vector3.Distance(ray.origin, p);
                if (dist <= maxDistance) hits.Add(new RaycastHit { collider = c, point = p, distance = dist });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            RaycastHit[] all = RaycastAll(ray, maxDistance, layerMask);
            hit = all.Length > 0 ? all[0] : default;
            return all.Length > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => RaycastAll(ray, maxDistance, layerMask).Length > 0;
    }

    public class Texture : Object { public int width, height; public FilterMode filterMode; public TextureWrapMode wrapMode; }
    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point }
    public enum TextureWrapMode { Clamp }
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        { this.width = width; this.height = height; }
        public void SetPixels(Color[] colors) { }
        public void Apply() { }
    }
    public class RenderTexture : Texture { }
    public class Material : Object
    {
        public Color color = Color.white;
        public int renderQueue = 2000;
        public void SetColor(string n, Color c) { }
        public void SetInt(string n, int i) { }
    }

    public class Renderer : Component
    {
        Material[] mats = { new Material() };
        public bool enabled = true;
        public Material material { get => mats.Length > 0 ? mats[0] : null; set => mats = new[] { value }; }
        public Material sharedMaterial { get => material; set => material = value; }
        public Material[] materials { get => mats; set => mats = value; }
    }
    public class MeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                Vector3 lo = vertices[0], hi = vertices[0];
                foreach (Vector3 v in vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
                return new Bounds((lo + hi) / 2, hi - lo);
            }
        }
    }
    public class MeshFilter : Component
    {
        Mesh m;
        public Mesh mesh { get => m ??= new Mesh(); set => m = value; }
        public Mesh sharedMesh { get => mesh; set => m = value; }
    }

    public class AudioClip : Object { public float length; }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool loop = true;
        public bool enableEmission = true;
        public float startSize = 1, startSpeed = 5, duration = 5;
        public Color startColor = Color.white;
        public int particleCount => 0;
        public int maxParticles = 1000;
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
        public void Clear() { }
        public void Emit(int count) { }
        public struct Particle { public Vector3 position; }
        public int GetParticles(Particle[] particles) => 0;
        public void SetParticles(Particle[] particles, int size) { }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public Color Evaluate(float t)
        {
            GradientColorKey[] k = colorKeys;
            if (t <= k[0].time) return k[0].color;
            for (int i = 1; i < k.Length; i++)
                if (t <= k[i].time) return Color.Lerp(k[i - 1].color, k[i].color, (t - k[i - 1].time) / (k[i].time - k[i - 1].time));
            return k[k.Length - 1].color;
        }
    }
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }

    public static class StaticBatchingUtility { public static void Combine(GameObject root) { } }

    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public static class GUI { public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend, float aspect) { } }
}
