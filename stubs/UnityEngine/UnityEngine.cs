// Stand-in for the Unity engine, namespace UnityEngine: not Unity, only the members that RenleRen calls.
// A small scene of GameObjects and components, Vector3/Quaternion math in Unity's conventions, and a
// frame loop (Engine.Frame) that the host drives. Camera.Render draws no pixels: it writes the camera's
// pose into its target texture's native buffer (int32 width, height; float position x y z; float euler
// angles x y z; int32 render count), which the native stand-ins read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> scene = new List<Object>();
        bool alive = true;

        public Object() { Engine.OnMainThread(); lock (scene) scene.Add(this); }

        public virtual string name { get; set; } = "";

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && obj.alive;

        /// <summary>
        /// In this stub the copy is shallow: a copied GameObject shares the original's components
        /// list and transform, and no component is copied. Unity's Instantiate clones the object
        /// together with its components.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            Object copy = (Object)original.MemberwiseClone();
            lock (scene) scene.Add(copy);
            return copy;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            Object[] found;
            lock (scene) found = scene.Where(type.IsInstanceOfType).ToArray();
            Array typed = Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return (Object[])typed;
        }

        // Unity destroys at the end of the frame; here at once, running OnDestroy as Unity does
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.components.ToArray()) Destroy(component);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour) Engine.Send((MonoBehaviour)component, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
            obj.alive = false;
            lock (scene) scene.Remove(obj);
        }

        internal static void Clear()
        {
            lock (scene) { scene.ForEach(obj => obj.alive = false); scene.Clear(); }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject() { name = "New Game Object"; transform = AddComponent<Transform>(); }

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => true;   // nothing here deactivates an object
        public Transform transform { get; }

        public Component AddComponent(Type componentType)
        {
            // This stub sends no Awake or OnEnable when a component is added. Unity calls both on
            // a new MonoBehaviour inside AddComponent.
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public static GameObject FindWithTag(string tag) =>
            ((GameObject[])FindObjectsOfType(typeof(GameObject))).FirstOrDefault(g => g.activeSelf && g.tag == tag);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = new Quaternion(0f, 0f, 0f, 1f);
    }

    public sealed class Camera : Behaviour
    {
        readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();

        public static Camera[] allCameras =>
            ((Camera[])FindObjectsOfType(typeof(Camera))).Where(c => c.enabled && c.gameObject.activeSelf).ToArray();
        public static Camera main => allCameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera");
        public static Camera current => null;   // set by Unity only while a camera renders, when nothing of the plug-in runs

        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 1f;
        public DepthTextureMode depthTextureMode { get; set; }

        public void CopyFrom(Camera other)
        {
            targetTexture = other.targetTexture;
            fieldOfView = other.fieldOfView;
            aspect = other.aspect;
            depthTextureMode = other.depthTextureMode;
            gameObject.transform.position = other.gameObject.transform.position;
            gameObject.transform.rotation = other.gameObject.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        /// <summary>
        /// Here command buffers are only stored and never run, and a camera with no target texture
        /// draws nothing. Unity executes buffers at their CameraEvent and renders such a camera to
        /// the screen.
        /// </summary>
        public void Render()
        {
            if (targetTexture) targetTexture.Draw(gameObject.transform.position, gameObject.transform.rotation.eulerAngles);
        }

        public void RemoveAllCommandBuffers() => commandBuffers.Clear();

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) =>
            commandBuffers.TryGetValue(evt, out List<CommandBuffer> buffers) ? buffers.ToArray() : new CommandBuffer[0];

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            if (!commandBuffers.ContainsKey(evt)) commandBuffers[evt] = new List<CommandBuffer>();
            commandBuffers[evt].Add(buffer);
        }
    }

    public enum RenderTextureFormat { ARGBHalf = 2, BGRA32 = 20 }

    public enum DepthTextureMode { None = 0, Depth = 1 }

    public class RenderTexture : Object
    {
        IntPtr native;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.format = format;
        }

        public int width { get; }
        public int height { get; }
        public RenderTextureFormat format { get; }
        public bool isPowerOfTwo { get; set; }

        public bool Create()
        {
            if (width <= 0 || height <= 0) return false;
            if (native == IntPtr.Zero)
            {
                native = Marshal.AllocHGlobal(36);
                Marshal.Copy(new byte[36], 0, native, 36);
                Marshal.WriteInt32(native, 0, width);
                Marshal.WriteInt32(native, 4, height);
            }
            return true;
        }

        public bool IsCreated() => native != IntPtr.Zero;
        /// <summary>
        /// Returns the 36-byte host-memory block made by Create, not a graphics API texture as in
        /// Unity. It is zero until Create has run.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => native;

        internal void Draw(Vector3 position, Vector3 euler)
        {
            if (native == IntPtr.Zero) return;
            Marshal.Copy(new[] { position.x, position.y, position.z, euler.x, euler.y, euler.z }, 0, native + 8, 6);
            Marshal.WriteInt32(native, 32, Marshal.ReadInt32(native, 32) + 1);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y) : this(x, y, 0f) { }
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    // Left-handed, as Unity: Euler angles in degrees, applied Z, then X, then Y
    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0f) * new Quaternion(-q.x, -q.y, -q.z, q.w);
            return new Vector3(r.x, r.y, r.z);
        }

        public Vector3 eulerAngles
        {
            get
            {
                // rows 0 to 2 of the rotation matrix, as far as Y * X * Z needs them
                double m02 = 2 * (x * z + w * y), m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z);
                double m12 = 2 * (y * z - w * x), m22 = 1 - 2 * (x * x + y * y);
                double m00 = 1 - 2 * (y * y + z * z), m20 = 2 * (x * z - w * y);
                double ax = Math.Asin(Math.Max(-1, Math.Min(1, -m12)));
                bool gimbal = Math.Abs(m12) > 1 - 1e-6;
                double ay = gimbal ? Math.Atan2(-m20, m00) : Math.Atan2(m02, m22);
                double az = gimbal ? 0 : Math.Atan2(m10, m11);
                return new Vector3(Degrees(ax), Degrees(ay), Degrees(az));
            }
            set
            {
                this = Axis(0f, 1f, 0f, value.y) * Axis(1f, 0f, 0f, value.x) * Axis(0f, 0f, 1f, value.z);
            }
        }

        static float Degrees(double radians) => (float)((radians * 180 / Math.PI % 360 + 360) % 360);

        static Quaternion Axis(float ax, float ay, float az, float degrees)
        {
            double half = degrees * Math.PI / 360;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }
    }

    /// <summary>
    /// Members take the values 0 to 7 here, whereas in Unity a letter key's value is its lowercase
    /// ASCII code. Casts between KeyCode and int therefore differ from Unity.
    /// </summary>
    public enum KeyCode { I, J, K, L, M, O, P, U }

    public static class Input
    {
        /// <summary>
        /// Reads the keys the host adds to Engine.HeldKeys, not a keyboard.
        /// </summary>
        public static bool GetKey(KeyCode key) => Engine.HeldKeys.Contains(key);
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    // The host's side of the stand-in, not Unity's API: the frame loop, the keys held down, a new scene
    public static class Engine
    {
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();

        // Unity's main thread, here the one that makes the scene's first object: objects are made on it only,
        // and its SynchronizationContext runs what other threads post to it at the next frame
        static Thread mainThread;
        static readonly FrameContext frameContext = new FrameContext();

        internal static void OnMainThread()
        {
            if (mainThread == null)
            {
                mainThread = Thread.CurrentThread;
                SynchronizationContext.SetSynchronizationContext(frameContext);
            }
            else if (mainThread != Thread.CurrentThread)
            {
                throw new InvalidOperationException("Unity objects can be made on the main thread only");
            }
        }

        class FrameContext : SynchronizationContext
        {
            internal readonly System.Collections.Concurrent.ConcurrentQueue<Action> posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();
            public override void Post(SendOrPostCallback callback, object state) => posted.Enqueue(() => callback(state));
        }

        // One frame, as Unity runs it: what was posted to the main thread, then Start once, LateUpdate, OnGUI, on enabled
        // MonoBehaviours of active objects
        public static void Frame()
        {
            while (frameContext.posted.TryDequeue(out Action action)) action();
            MonoBehaviour[] behaviours;
            lock (Object.scene) behaviours = Object.scene.OfType<MonoBehaviour>().ToArray();
            // Only these three messages are sent, while Unity's frame also calls Update and
            // FixedUpdate.
            foreach (string message in new[] { "Start", "LateUpdate", "OnGUI" })
            {
                foreach (MonoBehaviour behaviour in behaviours)
                {
                    if (!behaviour || !behaviour.enabled || !behaviour.gameObject.activeSelf) continue;
                    if (message == "Start")
                    {
                        if (behaviour.started) continue;
                        behaviour.started = true;
                    }
                    Send(behaviour, message);
                }
            }
        }

        // Drops every object without their OnDestroy, as a new process would start, on this thread
        public static void NewScene()
        {
            Object.Clear();
            mainThread = null;
        }

        internal static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }
    }
}
