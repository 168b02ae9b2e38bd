// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement, TMPro).
// Not the engine: a plain frame loop that the start drives (Host.RunFrame runs one frame), with only
// the members that the game's scripts call and the engine behaviour they rely on. Nothing is drawn,
// no physics is simulated and no sound is heard; a clip's time runs with the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NAudio.Wave;

namespace UnityEngine
{
    public static class Host
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        // One frame: audio time, Start and Update, coroutines, then the frame's destroys and scene load.
        public static void RunFrame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
            {
                source.Advance(deltaTime);
            }
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (behaviour.enabled)
                {
                    if (!behaviour.started)
                    {
                        behaviour.started = true;
                        Call(behaviour, "Start");
                    }
                    Call(behaviour, "Update");
                }
            }
            foreach (Coroutine routine in coroutines.ToList())
            {
                routine.Resume();
            }
            coroutines.RemoveAll(routine => routine.done);
            foreach (KeyValuePair<Object, float> entry in doomed.Where(entry => entry.Value <= Time.time).ToList())
            {
                doomed.Remove(entry);
                DestroyNow(entry.Key);
            }
            SceneManagement.SceneManager.LoadPending();
        }

        internal static void Call(MonoBehaviour behaviour, string name)
        {
            (Type, string) key = (behaviour.GetType(), name);
            if (!methods.TryGetValue(key, out MethodInfo method))
            {
                method = behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
                methods[key] = method;
            }
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            GameObject gameObject = obj as GameObject;
            List<Component> parts = gameObject is null ? new List<Component> { (Component)obj } : gameObject.components.ToList();
            foreach (Component part in parts)
            {
                if (part is MonoBehaviour behaviour && part.gameObject.activeSelf && behaviour.enabled)
                {
                    // Only OnDisable is called and OnDestroy never is, unlike Unity, which also
                    // calls OnDestroy on a destroyed MonoBehaviour.
                    Call(behaviour, "OnDisable");
                }
                part.destroyed = true;
            }
            if (gameObject is null)
            {
                ((Component)obj).gameObject.components.Remove((Component)obj);
            }
            obj.destroyed = true;
            objects.Remove(gameObject);
        }
    }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            if (b is null)
            {
                return a is null || a.destroyed;
            }
            if (a is null)
            {
                return b.destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original) where T : Object
        {
            Transform transform = original is GameObject gameObject ? gameObject.transform : (original as Component).transform;
            return Instantiate(original, transform.position, transform.rotation);
        }

        // Clones the original's GameObject with its components and their field values; given a component, returns the clone's.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            GameObject clone = new GameObject(source.name + "(Clone)") { tag = source.tag };
            clone.components.Clear();
            // Components are copied with MemberwiseClone, so a field pointing at one of the
            // original's own components still points at the original, unlike Unity, which points
            // such references at the clone's counterparts. Child objects are not cloned either.
            clone.components.AddRange(source.components.Select(part => part.Clone(clone)));
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.SetActive(source.activeSelf);
            foreach (MonoBehaviour behaviour in clone.components.OfType<MonoBehaviour>().ToList())
            {
                clone.Wake(behaviour);
            }
            return original is GameObject ? clone as T : clone.components[source.components.IndexOf(original as Component)] as T;
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t) => Host.doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));

        public static T[] FindObjectsOfType<T>() => Host.objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        bool active = true;
        bool prefab;

        public string tag = "Untagged";

        // A prefab (prefab = true) is not in the scene and never runs; its clones do.
        public GameObject(string name, bool prefab = false)
        {
            this.name = name;
            this.prefab = prefab;
            components.Add(new Transform { gameObject = this });
            if (!prefab)
            {
                Host.objects.Add(this);
            }
        }

        public GameObject gameObject => this;

        public Transform transform => (Transform)components[0];

        public bool activeSelf => active;

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable runs, unlike Unity, which calls them
        /// when an object is activated or deactivated.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Wake(behaviour);
            }
            return component;
        }

        internal void Wake(MonoBehaviour behaviour)
        {
            if (!prefab)
            {
                Host.Call(behaviour, "Awake");
                if (active)
                {
                    Host.Call(behaviour, "OnEnable");
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T found = current.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        internal virtual Component Clone(GameObject owner)
        {
            Component clone = (Component)MemberwiseClone();
            clone.gameObject = owner;
            return clone;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: setting it calls neither OnEnable nor OnDisable, unlike Unity's enabled
        /// property, which does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => new Coroutine(this, routine);
    }

    // Runs to the first yield at once; null resumes the next frame, WaitForSeconds once that much Time.time has passed.
    public class Coroutine
    {
        IEnumerator routine;
        MonoBehaviour owner;
        int frame;
        float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            Host.coroutines.Add(this);
            Step();
        }

        internal void Resume()
        {
            // Only destroying the owner ends a coroutine; deactivating its GameObject does not,
            // unlike Unity, which stops the coroutines of a deactivated object.
            if (!(owner is null) && owner == null)
            {
                done = true;
            }
            if (!done && frame != Time.frameCount && Time.time >= resumeAt)
            {
                Step();
            }
        }

        void Step()
        {
            frame = Time.frameCount;
            try
            {
                done = !routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                done = true;
            }
            resumeAt = !done && routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        /// <summary>
        /// Only GetComponentInParent follows parent; position, rotation and scale stay as set and
        /// do not follow the parent, unlike Unity's world position.
        /// </summary>
        public Transform parent;

        public Vector3 forward => rotation * Vector3.forward;

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        /// <summary>
        /// Always empty here; Unity gives the path of the game's data folder.
        /// </summary>
        public static string dataPath = "";
    }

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

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float magnitude => Mathf.Sqrt(x * x + y * y + z * z);

        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        // Exact, so that a grid point is a dictionary key.
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => "(" + x.ToString("F2") + ", " + y.ToString("F2") + ", " + z.ToString("F2") + ")";

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 toTarget = target - current;
            float distance = toTarget.magnitude;
            return distance <= maxDistanceDelta || distance == 0f ? target : current + toTarget / distance * maxDistanceDelta;
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 axis = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2f * Vector3.Cross(axis, v);
            return v + q.w * t + Vector3.Cross(axis, t);
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 from = fromDirection.normalized;
            Vector3 to = toDirection.normalized;
            Vector3 axis = Vector3.Cross(from, to);
            float w = 1f + Vector3.Dot(from, to);
            if (w < 1e-6f)
            {
                axis = Vector3.Cross(from, Vector3.right).magnitude > 1e-3f ? Vector3.Cross(from, Vector3.right) : Vector3.Cross(from, Vector3.up);
                w = 0f;
            }
            float length = Mathf.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z + w * w);
            return new Quaternion(axis.x / length, axis.y / length, axis.z / length, w / length);
        }

        // The rotation whose forward is the given direction and whose up is as near the world's up as it can be.
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            Vector3 r = Vector3.Cross(Vector3.up, f).normalized;
            if (f == Vector3.zero)
            {
                return identity;
            }
            if (r == Vector3.zero)
            {
                return FromToRotation(Vector3.forward, f);
            }
            Vector3 u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0f)
            {
                float s = Mathf.Sqrt(trace + 1f) * 2f;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = Mathf.Sqrt(1f + r.x - u.y - f.z) * 2f;
                return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = Mathf.Sqrt(1f + u.y - r.x - f.z) * 2f;
                return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float q = Mathf.Sqrt(1f + f.z - r.x - u.y) * 2f;
            return new Quaternion((f.x + r.z) / q, (f.y + u.z) / q, 0.25f * q, (r.y - u.x) / q);
        }
    }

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

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Log(float f, float p) => (float)Math.Log(f, p);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        // minInclusive to maxExclusive, as Unity's int Range.
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public class Material
    {
        public Color color = new Color(1f, 1f, 1f);

        public Material()
        {
        }

        public Material(Material source) => color = source.color;

        /// <summary>
        /// Does nothing in this stub; Unity sets the material's float property of that name.
        /// </summary>
        public void SetFloat(string name, float value)
        {
        }
    }

    // material is this renderer's own copy of sharedMaterial, made when first asked for.
    public class Renderer : Component
    {
        public Material sharedMaterial;
        bool ownMaterial;

        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownMaterial = false;
            }
        }

        internal override Component Clone(GameObject owner)
        {
            Renderer clone = (Renderer)base.Clone(owner);
            clone.ownMaterial = false;
            return clone;
        }
    }

    public class Collider : Component
    {
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
    }

    public enum ForceMode
    {
        Force,
        Impulse
    }

    public class Rigidbody : Component
    {
        public void AddForce(Vector3 force)
        {
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode)
        {
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Transform transform => collider.transform;

        public Rigidbody rigidbody => collider.GetComponent<Rigidbody>();
    }

    public static class Physics
    {
        // The nearest sphere collider of an active object that the ray meets within maxDistance.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit { distance = maxDistance };
            direction = direction.normalized;
            foreach (SphereCollider sphere in Object.FindObjectsOfType<SphereCollider>())
            {
                Vector3 center = sphere.transform.position;
                // Uses localScale.x alone, where Unity scales a sphere collider's radius by the
                // largest of its world scale components; colliders of other types are never hit,
                // unlike in Unity.
                float radius = sphere.radius * sphere.transform.localScale.x;
                Vector3 offset = origin - center;
                float along = Vector3.Dot(offset, direction);
                float discriminant = along * along - Vector3.Dot(offset, offset) + radius * radius;
                float distance = -along - Mathf.Sqrt(discriminant);
                if (discriminant >= 0f && distance >= 0f && distance <= hitInfo.distance)
                {
                    Vector3 point = origin + direction * distance;
                    hitInfo = new RaycastHit { point = point, normal = (point - center).normalized, distance = distance, collider = sphere };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }

    public class LineRenderer : Component
    {
    }

    public class AnimationCurve
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class Canvas : Behaviour
    {
    }

    public enum FFTWindow
    {
        Hanning
    }

    public enum AudioDataLoadState
    {
        Unloaded,
        Loading,
        Loaded,
        Failed
    }

    public static class AudioSettings
    {
        /// <summary>
        /// Fixed at 48000 here; Unity reports the output device's rate.
        /// </summary>
        public static int outputSampleRate => 48000;
    }

    public class AudioClip : Object
    {
        float[] data;

        public int channels { get; private set; }
        public int frequency { get; private set; }
        public int samples => data.Length / channels;
        public float length => (float)samples / frequency;
        /// <summary>
        /// Always Loaded here, and GetData always returns true; Unity reports the clip's real load
        /// state and can return false.
        /// </summary>
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;

        public bool GetData(float[] buffer, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, buffer, 0, Math.Min(buffer.Length, data.Length - offsetSamples * channels));
            return true;
        }

        // For importers: a clip of the interleaved samples that read gives until it gives none.
        internal static AudioClip Create(string name, int channels, int frequency, Func<Span<float>, int> read)
        {
            List<float> data = new List<float>();
            float[] buffer = new float[4096 * channels];
            for (int count = read(buffer); count > 0; count = read(buffer))
            {
                data.AddRange(new ArraySegment<float>(buffer, 0, count));
            }
            return new AudioClip { name = name, data = data.ToArray(), channels = channels, frequency = frequency };
        }
    }

    // Its time runs with the frames while it plays; at the clip's end it stops and goes back to 0.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float time;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = clip != null;

        /// <summary>
        /// Always throws here; Unity fills the array with the spectrum of the audio being played.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) => throw new NotSupportedException("no audio output here");

        internal void Advance(float deltaTime)
        {
            if (isPlaying)
            {
                time += deltaTime;
                if (time >= clip.length)
                {
                    isPlaying = false;
                    time = 0f;
                }
            }
        }
    }

    // Reads a local file (a path or a file:// URL); GetAudioClip decodes it as WAV with NAudio.
    public class WWW
    {
        byte[] bytes;
        string url;

        public string error { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            if (!url.StartsWith("file://"))
            {
                error = "Unsupported URL: " + url;
                return;
            }
            try
            {
                bytes = File.ReadAllBytes(url.Substring("file://".Length));
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            using (WaveFileReader reader = new WaveFileReader(new MemoryStream(bytes)))
            {
                return AudioClip.Create(Path.GetFileNameWithoutExtension(url), reader.WaveFormat.Channels, reader.WaveFormat.SampleRate, reader.ToSampleProvider().Read);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string activeScene;
        static string pendingScene;

        // The start registers the code that builds a scene, as Unity would load it from the build.
        public static void Register(string sceneName, Action builder) => builders[sceneName] = builder;

        public static Scene GetActiveScene() => new Scene { name = activeScene };

        // At the end of the frame every object is destroyed and the scene is built again.
        public static void LoadScene(string sceneName) => pendingScene = sceneName;

        internal static void LoadPending()
        {
            if (pendingScene == null)
            {
                return;
            }
            foreach (GameObject gameObject in Host.objects.ToList())
            {
                Host.DestroyNow(gameObject);
            }
            Host.coroutines.Clear();
            Host.doomed.Clear();
            activeScene = pendingScene;
            pendingScene = null;
            builders[activeScene]();
        }
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}
