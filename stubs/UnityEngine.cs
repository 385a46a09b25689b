// Stand-in for the Unity engine (namespace UnityEngine): not the engine, only the types and members
// that the scripts call, behaving as the scripts expect. Engine.Frame plays one frame of the game loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The scene and its game loop. The host and the tests build a scene, then call Frame.
    /// </summary>
    public static class Engine
    {
        // Guards the scene, so objects made off the main thread join it safely.
        internal static readonly object sync = new object();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyed = new List<Object>();
        // The main thread's context: work posted to it from other threads runs in the next frame.
        static readonly FrameContext mainThread = new FrameContext();

        public static GameObject[] Objects { get { lock (sync) return objects.ToArray(); } }

        public static void Clear()
        {
            lock (sync)
            {
                objects.Clear();
                destroyed.Clear();
            }
        }

        /// <summary>
        /// Awake for every new behaviour on an active object, all before any Start, Start once before
        /// its first Update, Update for each active one, the work posted to the main thread, then the
        /// deferred Destroys.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(mainThread);
            lock (sync)
            {
                Time.deltaTime = deltaTime;
                MonoBehaviour[] behaviours = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
                // Awake runs here in the next frame, while Unity calls it at once inside
                // AddComponent or Instantiate on an active object. Fields set right after
                // AddComponent are therefore already in place when Awake runs.
                foreach (MonoBehaviour b in behaviours.Where(b => !b.awoken).ToArray())
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
                foreach (MonoBehaviour b in behaviours.Where(b => !b.started).ToArray())
                {
                    b.started = true;
                    Call(b, "Start");
                }
                foreach (MonoBehaviour b in behaviours)
                {
                    if (b.gameObject.activeInHierarchy) Call(b, "Update");
                }
                while (mainThread.posted.TryDequeue(out Action posted)) Run(posted);
                foreach (Object o in destroyed.ToArray()) Remove(o);
                destroyed.Clear();
            }
        }

        /// <summary>
        /// Runs a callback; an exception is logged and the caller goes on, as in the engine.
        /// </summary>
        public static void Run(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: " + (e is TargetInvocationException ? e.InnerException : e));
            }
        }

        class FrameContext : SynchronizationContext
        {
            internal readonly System.Collections.Concurrent.ConcurrentQueue<Action> posted = new System.Collections.Concurrent.ConcurrentQueue<Action>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                posted.Enqueue(() => callback(state));
            }
        }

        static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo m = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (m != null) Run(() => m.Invoke(behaviour, null));
        }

        static void Remove(Object o)
        {
            if (o is Component c) c.gameObject.components.Remove(c);
            if (!(o is GameObject g)) return;
            objects.Remove(g);
            foreach (Transform child in g.transform.children.ToArray()) Remove(child.gameObject);
            g.transform.parent = null;
        }
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// Deferred to the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            lock (Engine.sync) Engine.destroyed.Add(obj);
        }

        /// <summary>
        /// Clones the object with its children and components under parent.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject clone = new GameObject(original.name);
            clone.SetActive(original.activeSelf);
            clone.transform.parent = parent;
            lock (Engine.sync)
            {
                foreach (Component c in original.components) clone.components.Add(c.CloneTo(clone));
            }
            foreach (Transform child in original.transform.children.ToArray()) Instantiate(child.gameObject, clone.transform).name = child.gameObject.name;
            clone.name = original.name + "(Clone)";
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            lock (Engine.sync) Engine.objects.Add(this);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            // Only the flag changes here; Unity also calls OnEnable or OnDisable and, on first
            // activation, Awake.
            active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            lock (Engine.sync) components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            lock (Engine.sync) return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            // Inactive children are searched here as well; Unity's GetComponentInChildren() skips
            // inactive GameObjects.
            return GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
        }

        /// <summary>
        /// The first active object of that name, or null.
        /// </summary>
        public static GameObject Find(string name)
        {
            lock (Engine.sync) return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        internal virtual Component CloneTo(GameObject owner)
        {
            Component clone = (Component)MemberwiseClone();
            clone.gameObject = owner;
            return clone;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 eulerAngles;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
            }
        }

        public Vector3 position
        {
            // Parents add only their positions here, while Unity also applies each parent's
            // rotation and scale.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            eulerAngles = eulerAngles + new Vector3(xAngle, yAngle, zAngle);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        /// <summary>
        /// Runs the named method's enumerator to its end.
        /// </summary>
        public void StartCoroutine(string methodName, object value)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            IEnumerator routine = (IEnumerator)m.Invoke(this, new object[] { value });
            // Every step runs at once inside this call, unlike Unity, which resumes a coroutine in
            // later frames at each yield.
            while (routine.MoveNext())
            {
            }
        }

        internal override Component CloneTo(GameObject owner)
        {
            MonoBehaviour clone = (MonoBehaviour)base.CloneTo(owner);
            clone.awoken = false;
            clone.started = false;
            return clone;
        }
    }

    public class Camera : Component
    {
        public static Camera main
        {
            get { return Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null); }
        }

        // No projection: a world point is its screen point.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return position;
        }
    }

    public class Light : Component
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Shader : Object
    {
    }

    public class Font : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public int width;
        public int height;
        public byte[] data;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            return textures.GetValueOrDefault(name);
        }

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return colors.GetValueOrDefault(name);
        }
    }

    /// <summary>
    /// Reads a file:// address; its texture is a Texture2D of the file's bytes.
    /// </summary>
    public class WWW
    {
        public Texture2D texture;

        public WWW(string url)
        {
            // The file is read at once and kept as raw bytes with width and height 0, while
            // Unity's WWW loads in the background and decodes the image.
            texture = new Texture2D(0, 0) { data = File.ReadAllBytes(url.Substring("file://".Length)) };
        }
    }

    [Serializable]
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
        public static Color black { get { return new Color(0, 0, 0); } }
    }

    [Serializable]
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        /// <summary>
        /// A critically damped spring toward target, reaching it in about smoothTime seconds.
        /// </summary>
        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            float omega = 2f / Math.Max(0.0001f, smoothTime);
            float x = omega * Time.deltaTime;
            float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
            Vector3 change = current - target;
            Vector3 temp = (currentVelocity + change * omega) * Time.deltaTime;
            currentVelocity = (currentVelocity - temp * omega) * exp;
            return target + (change + temp) * exp;
        }
    }

    public enum TextAnchor
    {
        MiddleCenter
    }

    public static class Random
    {
        /// <summary>
        /// max is excluded.
        /// </summary>
        public static int Range(int min, int max)
        {
            return System.Random.Shared.Next(min, max);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight;
        public static float ambientIntensity;
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; }
        public static string streamingAssetsPath { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }
    }

    /// <summary>
    /// Public fields only. A string field missing from the JSON reads as "".
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            object value = JsonSerializer.Deserialize<T>(json, options);
            foreach (FieldInfo f in typeof(T).GetFields())
            {
                if (f.FieldType == typeof(string) && f.GetValue(value) == null) f.SetValue(value, string.Empty);
            }
            return (T)value;
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            // Public properties are written as well as fields here, while Unity's JsonUtility
            // writes serialized fields only.
            return JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(options) { WriteIndented = prettyPrint });
        }
    }

    /// <summary>
    /// Kept in a file in the data folder. A missing key reads as "".
    /// </summary>
    public static class PlayerPrefs
    {
        static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, string> load()
        {
            return File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        }

        public static string GetString(string key)
        {
            return load().GetValueOrDefault(key, string.Empty);
        }

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = load();
            prefs[key] = value;
            File.WriteAllText(file, JsonSerializer.Serialize(prefs));
        }
    }
}
