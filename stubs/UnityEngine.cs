// Stand-in for the Unity engine's core (UnityEngine): objects, components, transforms, physics,
// camera, input, time, audio and PlayerPrefs, with only the members that the game's scripts and the
// example host call. Engine.cs beside it plays the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;
        internal virtual bool alive => !destroyed;

        /// <summary>
        /// Only this conversion treats destroyed objects as missing; == and != stay reference
        /// comparisons, while Unity also overloads them so that a destroyed object equals null.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && o.alive;

        /// <summary>Copies the hierarchy and its components; the copy's name gets "(Clone)".</summary>
        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            GameObject copy = original.Clone(parent);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>The components of type T on active objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component =>
            Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToArray();

        /// <summary>Deferred to the end of the frame, as in the engine.</summary>
        public static void Destroy(Object obj) => Engine.Destroy((GameObject)obj);
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        bool active = true;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object gets a RectTransform here, whereas Unity gives a plain Transform to
            // objects that are not UI.
            transform = new RectTransform();
            Attach(transform);
            Engine.objects.Add(this);
            foreach (Type type in components)
                Attach((Component)Activator.CreateInstance(type));
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>Components on this object and its descendants that are active, depth first.</summary>
        public T[] GetComponentsInChildren<T>() =>
            Descendants().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        internal IEnumerable<GameObject> Descendants() =>
            new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Descendants()));

        Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                Engine.unstarted.Add(behaviour);
            return component;
        }

        internal GameObject Clone(Transform parent)
        {
            GameObject copy = new GameObject(name) { tag = tag, layer = layer, active = active };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.eulerAngles = transform.eulerAngles;
            foreach (Component component in components.Where(c => c != transform))
                copy.Attach(component.Clone());
            foreach (Transform child in transform.children)
                child.gameObject.Clone(copy.transform);
            copy.transform.SetParent(parent);
            return copy;
        }

        /// <summary>Finds an active object by name, or by a path "A/B/C" below an active object A.</summary>
        public static GameObject Find(string name)
        {
            int slash = name.IndexOf('/');
            foreach (GameObject g in Engine.objects)
            {
                if (!g.activeInHierarchy || g.name != (slash < 0 ? name : name.Substring(0, slash)))
                    continue;
                Transform found = slash < 0 ? g.transform : g.transform.Find(name.Substring(slash + 1));
                if (found != null && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            return null;
        }

        /// <summary>
        /// A tag that no object has gives null, and so does an undefined tag, unlike Unity, which
        /// throws for a tag not defined in its tag list.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal override bool alive => gameObject != null && !gameObject.destroyed;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>
        /// A shallow copy: fields that point at other objects in the copied hierarchy still point
        /// at the originals, whereas Unity's Instantiate remaps them to the copies.
        /// </summary>
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now, then once a frame as its waits allow.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    /// <summary>Positions are plain offsets from the parent; rotation is kept but not composed.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 eulerAngles { get; set; }
        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Vector3 position
        {
            get => (parent == null ? Vector3.zero : parent.position) + localPosition;
            set => localPosition = value - (parent == null ? Vector3.zero : parent.position);
        }

        public Transform GetChild(int index) => children[index];

        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
                if ((found = found.children.FirstOrDefault(c => c.name == part)) == null)
                    return null;
            return found;
        }

        /// <summary>
        /// The local position is kept, so the world position moves with the new parent; Unity's
        /// SetParent keeps the world position by default.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin;
        public Vector2 anchorMax;
        public Vector2 anchoredPosition;
    }

    public class HideInInspector : Attribute { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>Kept in memory for the life of the process.</summary>
    public static class PlayerPrefs
    {
        static readonly SortedDictionary<string, object> values = new SortedDictionary<string, object>(StringComparer.Ordinal);
        public static int GetInt(string key) => values.TryGetValue(key, out object v) && v is int i ? i : 0;
        public static string GetString(string key) => values.TryGetValue(key, out object v) && v is string s ? s : "";
        public static void SetInt(string key, int value) => values[key] = value;
        public static void SetString(string key, string value) => values[key] = value;
        public static void DeleteKey(string key) => values.Remove(key);
        public static void DeleteAll() => values.Clear();
        /// <summary>For the example host, which prints what is stored.</summary>
        public static IEnumerable<KeyValuePair<string, object>> All => values;
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime { get; internal set; }
    }

    public enum ShadowProjection { CloseFit, StableFit }

    public static class QualitySettings
    {
        public static ShadowProjection shadowProjection;
        /// <summary>
        /// Always level 0 here; Unity returns the current quality level.
        /// </summary>
        public static int GetQualityLevel() => 0;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public override string ToString() => $"({x:0.##}, {y:0.##})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// A zero vector gives NaN components here, while Unity returns the zero vector when the
        /// magnitude is too small to divide by.
        /// </summary>
        public Vector3 normalized => this / magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        /// <summary>
        /// An exact comparison; Unity's Color equality allows a tiny tolerance.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public override string ToString() => $"(x:{x}, y:{y}, width:{width}, height:{height})";
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        /// <summary>Distance along the ray to this collider, or null when the ray misses it.</summary>
        internal abstract float? Hit(Ray ray);
    }

    /// <summary>An axis-aligned box around the object's position; rotation is not applied.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        internal override float? Hit(Ray ray)
        {
            Vector3 min = transform.position + center - size / 2, max = min + size;
            float near = 0, far = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return null;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            // A ray starting inside the box reports a hit at distance 0 here, whereas Unity's
            // raycasts do not detect colliders that contain the ray's origin.
            return near <= far ? near : (float?)null;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) =>
            Raycast(ray, out hitInfo, float.MaxValue, ~0, QueryTriggerInteraction.UseGlobal);

        /// <summary>The nearest active collider on a layer in layerMask within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = new RaycastHit { distance = float.MaxValue };
            foreach (Collider c in Engine.objects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.GetComponents<Collider>()))
            {
                if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
                    continue;
                float? distance = c.Hit(ray);
                if (distance <= maxDistance && distance < hitInfo.distance)
                    hitInfo = new RaycastHit { distance = distance.Value, point = ray.origin + ray.direction * distance.Value, collider = c };
            }
            return hitInfo.collider != null;
        }
    }

    /// <summary>A pinhole camera on a 1280 x 720 screen, turned by its transform's Euler angles.</summary>
    public class Camera : Behaviour
    {
        public const int pixelWidth = 1280, pixelHeight = 720;
        public Rect rect = new Rect(0, 0, 1, 1);
        public float fieldOfView = 60;
        public float farClipPlane = 1000;

        /// <summary>
        /// The camera's enabled flag is not checked, while Unity's Camera.main takes only an
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main =>
            Engine.objects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        float TanHalf => (float)Math.Tan(fieldOfView * Math.PI / 360);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            // The rect is ignored and the ray starts at the camera's position; Unity's ray allows
            // for the viewport rect and starts on the near clip plane.
            Vector3 local = new Vector3((pos.x / pixelWidth * 2 - 1) * TanHalf * pixelWidth / pixelHeight, (pos.y / pixelHeight * 2 - 1) * TanHalf, 1);
            return new Ray(transform.position, Rotate(local, transform.eulerAngles, 1));
        }

        /// <summary>For the example host and the tests, which touch where an object is seen.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Rotate(position - transform.position, transform.eulerAngles, -1);
            return new Vector3((local.x / local.z / (TanHalf * pixelWidth / pixelHeight) + 1) / 2 * pixelWidth, (local.y / local.z / TanHalf + 1) / 2 * pixelHeight, local.z);
        }

        // The engine turns about z, then x, then y; sign -1 undoes that in reverse order.
        static Vector3 Rotate(Vector3 v, Vector3 euler, int sign)
        {
            double rx = sign * euler.x * Math.PI / 180, ry = sign * euler.y * Math.PI / 180, rz = sign * euler.z * Math.PI / 180;
            Func<Vector3, Vector3> aboutZ = p => new Vector3((float)(p.x * Math.Cos(rz) - p.y * Math.Sin(rz)), (float)(p.x * Math.Sin(rz) + p.y * Math.Cos(rz)), p.z);
            Func<Vector3, Vector3> aboutX = p => new Vector3(p.x, (float)(p.y * Math.Cos(rx) - p.z * Math.Sin(rx)), (float)(p.y * Math.Sin(rx) + p.z * Math.Cos(rx)));
            Func<Vector3, Vector3> aboutY = p => new Vector3((float)(p.x * Math.Cos(ry) + p.z * Math.Sin(ry)), p.y, (float)(-p.x * Math.Sin(ry) + p.z * Math.Cos(ry)));
            return sign > 0 ? aboutY(aboutX(aboutZ(v))) : aboutZ(aboutX(aboutY(v)));
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        /// <summary>Set by the example host for each frame.</summary>
        public static Touch[] touches { get; set; } = new Touch[0];
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        /// <summary>
        /// Play and PlayOneShot do nothing here, so no sound is produced.
        /// </summary>
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
    }

    public class ParticleSystem : Component
    {
        public void Play(bool withChildren) { }
    }

    public class Mesh : Object { }
    public class Material : Object { }
    public class Renderer : Component { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Material sharedMaterial;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) { this.seconds = seconds; }
    }
}
