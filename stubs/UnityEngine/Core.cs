// Stand-in for the Unity engine (UnityEngine): objects, the scene, transforms, behaviours and the
// frame loop. Unity is not available here; no renderer runs. EngineLoop is the stand-in's own
// handle for the host: it runs a frame as Unity's player loop does and clears the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Every live object, in creation order: the scene that Find and the object searches see.
        internal static readonly List<Object> live = new List<Object>();
        internal bool destroyed;
        string objectName = "";

        public Object() { live.Add(this); }

        public virtual string name { get => objectName; set => objectName = value; }

        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            // Destroys at once; Unity waits until the end of the current frame.
            obj.OnDestroyed();
        }

        internal virtual void OnDestroyed() { destroyed = true; live.Remove(this); }

        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().ToArray();

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => obj != null;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public enum PrimitiveType { Sphere, Cylinder }
    public enum Space { World, Self }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is ParticleSystem) AddComponent<ParticleSystemRenderer>();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal override void OnDestroyed()
        {
            transform.parent?.children.Remove(transform);
            base.OnDestroyed();
            foreach (Transform child in transform.children.ToList()) Destroy(child.gameObject);
            foreach (Component c in components) c.OnDestroyed();
        }

        public static GameObject Find(string name) => live.OfType<GameObject>().FirstOrDefault(g => g.name == name);

        /// <summary>
        /// An undefined tag gives an empty array here, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => live.OfType<GameObject>().Where(g => g.tag == tag).ToArray();

        // A sphere of diameter 1, or a cylinder of height 2 and diameter 1, with a renderer and a
        // collider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            Vector3 half = type == PrimitiveType.Sphere ? new Vector3(0.5f, 0.5f, 0.5f) : new Vector3(0.5f, 1f, 0.5f);
            go.AddComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds { min = -half, max = half } };
            go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>(); else go.AddComponent<CapsuleCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        // Re-parenting keeps the world pose, as in Unity.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 pos = position, scale = lossyScale;
                Quaternion rot = rotation;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = pos;
                rotation = rot;
                localScale = value == null ? scale : Divide(scale, value.lossyScale);
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform == null ? inParent : parentTransform.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(localRotation) * (inParent - localPosition), localScale);
        }

        static Vector3 Divide(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self) => Turn(Quaternion.Euler(eulers), relativeTo);
        public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) => Turn(Quaternion.AngleAxis(angle, axis), relativeTo);

        void Turn(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
            position = position + (relativeTo == Space.Self ? rotation * translation : translation);

        public void LookAt(Transform target)
        {
            Vector3 forward = target.position - position;
            if (forward.magnitude > 1e-6f) rotation = Quaternion.LookRotation(forward, Vector3.up);
        }

        /// <summary>
        /// Matches direct children by exact name only; Unity also accepts a slash-separated path.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }

    // Counted in the stand-in's fixed frame steps: it resumes in the first frame that ends the time.
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly int untilFrame;
        public WaitForSecondsRealtime(float time) { untilFrame = EngineLoop.frameCount + (int)Math.Ceiling(time / Time.fixedStep - 1e-3); }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal int yieldedInFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Runs the routine to its first yield now; the frame loop resumes it.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine { routine = routine, owner = this };
            if (EngineLoop.Step(c)) EngineLoop.coroutines.Add(c);
            return c;
        }
    }

    public static class EngineLoop
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        public static int frameCount;

        // One frame: Start once on every new behaviour, Update on every live one, then the
        // coroutines that wait for the next frame or for time, then those waiting for its end.
        public static void RunFrame()
        {
            frameCount++;
            Time.deltaTime = Time.fixedStep;
            Time.time = Time.realtimeSinceStartup = frameCount * Time.fixedStep;
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started && b.enabled))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b != null && b.enabled)) Call(b, "Update");
            Resume(c => c.routine.Current is WaitForSecondsRealtime w ? frameCount >= w.untilFrame
                : !(c.routine.Current is WaitForEndOfFrame) && c.yieldedInFrame < frameCount);
            Resume(c => c.routine.Current is WaitForEndOfFrame);
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (c.owner == null) coroutines.Remove(c);
                else if (ready(c) && !Step(c)) coroutines.Remove(c);
            }
        }

        internal static bool Step(Coroutine c)
        {
            c.yieldedInFrame = frameCount;
            return c.routine.MoveNext();
        }

        static void Call(MonoBehaviour b, string method)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // Clears the scene and the engine's state, for a fresh load.
        public static void Reset()
        {
            foreach (Object o in Object.live.ToList()) Object.Destroy(o);
            coroutines.Clear();
            frameCount = 0;
            Time.time = Time.realtimeSinceStartup = Time.deltaTime = 0f;
            Input.Clear();
            RenderTexture.active = null;
        }
    }

    public static class Time
    {
        // The stand-in's fixed frame step, in seconds.
        public const float fixedStep = 0.02f;
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine(e);
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8,
        Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public static class Application
    {
        /// <summary>
        /// Settable here so the host can choose; Unity's is read-only.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Only prints the URL; Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here; Unity's Screen.width and height are read-only.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class Resources
    {
        /// <summary>
        /// Same as FindObjectsOfType here; Unity also returns assets and inactive or hidden
        /// objects.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>();
    }
}
