// Stand-in for the Unity engine (UnityEngine): cameras, renderers, materials, meshes, textures,
// physics picking and the UI components the code touches. Nothing is drawn: a camera renders its
// background colour, and picking tests a ray against each collider's world bounds.
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public bool allowHDR = true;
        public Color backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture;

        /// <summary>
        /// The ray starts at the camera's position, or in the camera's own plane when orthographic,
        /// whereas Unity's starts on the near clip plane.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float w = targetTexture?.width ?? Screen.width, h = targetTexture?.height ?? Screen.height;
            float nx = 2f * pos.x / w - 1f, ny = 2f * pos.y / h - 1f, aspect = w / h;
            Quaternion rot = transform.rotation;
            if (orthographic)
                return new Ray(transform.position + rot * new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, 0f), rot * Vector3.forward);
            float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            return new Ray(transform.position, rot * new Vector3(nx * tan * aspect, ny * tan, 1f));
        }

        // Nothing is drawn, so the target holds the background colour alone.
        public void Render()
        {
            if (targetTexture != null) Array.Fill(targetTexture.pixels, (Color32)backgroundColor);
        }
    }

    public class Canvas : Behaviour { }

    public class TextMesh : Component
    {
        public string text;
        public float characterSize = 1f;
        public int fontSize;
        public Color color = Color.white;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader here; Unity's Shader.Find returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public Color color = Color.white;
        public int renderQueue = 2000;
        public Texture mainTexture;

        public Material(Shader shader) { this.shader = shader; }
        public void SetFloat(string property, float value) => floats[property] = value;
        public void SetInt(string property, int value) => floats[property] = value;
        /// <summary>
        /// Only _Color is kept, as color; Unity's SetColor stores a colour under any property name.
        /// </summary>
        public void SetColor(string property, Color value) { if (property == "_Color") color = value; }
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Mesh : Object
    {
        Vector3[] meshVertices = new Vector3[0];
        public Rendering.IndexFormat indexFormat;
        public int[] triangles = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Color32[] colors32 = new Color32[0];
        public Bounds bounds;

        public Vector3[] vertices
        {
            get => meshVertices;
            set { meshVertices = value; bounds = Bounds.Enclosing(value); }
        }
    }

    public class MeshFilter : Component { public Mesh mesh; }

    public class Renderer : Component
    {
        public Material material;

        // The world box around the object's mesh.
        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.mesh;
                if (mesh == null) return new Bounds { min = transform.position, max = transform.position };
                Vector3 lo = mesh.bounds.min, hi = mesh.bounds.max;
                return Bounds.Enclosing(
                    from x in new[] { lo.x, hi.x } from y in new[] { lo.y, hi.y } from z in new[] { lo.z, hi.z }
                    select transform.TransformPoint(new Vector3(x, y, z)));
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class Collider : Component { }
    public class SphereCollider : Collider { }
    public class CapsuleCollider : Collider { }
    public class MeshCollider : Collider { }

    public struct RaycastHit
    {
        public Transform transform;
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        // The nearest object with a collider whose world bounds the ray enters.
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            bool found = false;
            foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
            {
                Renderer r = go.GetComponent<Renderer>();
                // A ray that starts inside a box hits it at distance 0 here; Unity's
                // Physics.Raycast does not report colliders that contain the ray's origin.
                if (go.GetComponent<Collider>() == null || r == null || !r.bounds.IntersectRay(ray, out float d)) continue;
                if (found && d >= hit.distance) continue;
                found = true;
                hit = new RaycastHit { transform = go.transform, distance = d, point = ray.origin + ray.direction * d };
            }
            return found;
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position;
            public float startSize;
            public Color32 startColor;
        }

        public bool playOnAwake = true;
        public Particle[] particles = new Particle[0];

        /// <summary>
        /// Empty here, so no particles are removed; in Unity, StopEmittingAndClear also clears the
        /// live particles.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { }
        public void SetParticles(Particle[] newParticles, int size) => particles = newParticles.Take(size).ToArray();
    }

    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }

    public class Texture : Object
    {
        public int width, height;
        internal Color32[] pixels;
        protected Texture(int width, int height) { this.width = width; this.height = height; pixels = new Color32[width * height]; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        /// <summary>
        /// depth is ignored here; Unity uses it for the depth buffer's bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth) : base(width, height) { }
    }

    public class Texture2D : Texture
    {
        public readonly TextureFormat format;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) { format = textureFormat; }

        // Copies the rectangle of the active render texture into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture nothing is copied, where Unity reads from the screen
            // instead.
            RenderTexture src = RenderTexture.active;
            if (src == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (sx < src.width && sy < src.height && dx < width && dy < height)
                        pixels[dy * width + dx] = src.pixels[sy * src.width + sx];
                }
        }

        // Unity keeps rows bottom-up; PNG rows run top-down. RGB24 drops the alpha channel.
        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24;
            int n = alpha ? 4 : 3;
            byte[] data = new byte[width * height * n];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * n;
                    data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b;
                    if (alpha) data[i + 3] = c.a;
                }
            using MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, alpha ? ColorComponents.RedGreenBlueAlpha : ColorComponents.RedGreenBlue, stream);
            return stream.ToArray();
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour { public Vector2 referenceResolution = new Vector2(800f, 600f); }
    public class Toggle : Behaviour { public bool isOn; }
    public class Image : Behaviour { public Color color = Color.white; }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current => FindObjectsOfType<EventSystem>().FirstOrDefault();

        // The stand-in lays out no UI, so no element can lie under the pointer.
        public bool IsPointerOverGameObject() => false;
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum IndexFormat { UInt16, UInt32 }
}

// Namespaces the code imports but takes nothing from; each holds one Unity type so that the
// import resolves.
namespace UnityEngine.Experimental.Rendering { public enum GraphicsFormat { None } }
namespace UnityEngine.SceneManagement { public static class SceneManager { } }
namespace UnityEngine.Networking { public class UnityWebRequest { } }
