// Stand-in for the Unity engine, which can't be had here: only what the game's scripts and its start
// call, written from how they call it, and Engine, which does the engine's part of running a scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class HideInInspector : Attribute
    {
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static readonly Vector3 zero = new Vector3(0, 0, 0);
        public static readonly Vector3 one = new Vector3(1, 1, 1);
        public static readonly Vector3 up = new Vector3(0, 1, 0);
        public static readonly Vector3 down = new Vector3(0, -1, 0);
        public static readonly Vector3 left = new Vector3(-1, 0, 0);
        public static readonly Vector3 right = new Vector3(1, 0, 0);
        public static readonly Vector3 forward = new Vector3(0, 0, 1);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude
        {
            get { return (float)Math.Sqrt(x * x + y * y + z * z); }
        }

        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this * (1 / m) : zero;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0f, 1f);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public static readonly Quaternion identity = new Quaternion(0, 0, 0, 1);

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>
        /// A turn about y after a tilt about x, so that forward points along the direction with no roll.
        /// </summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            double yaw = Math.Atan2(f.x, f.z) / 2;
            double pitch = -Math.Asin(f.y) / 2;
            return new Quaternion((float)(Math.Cos(yaw) * Math.Sin(pitch)), (float)(Math.Sin(yaw) * Math.Cos(pitch)),
                (float)(-Math.Sin(yaw) * Math.Sin(pitch)), (float)(Math.Cos(yaw) * Math.Cos(pitch)));
        }

        /// <summary>
        /// Turns the shorter way round, t clamped to 0..1.
        /// </summary>
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            float d = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            float sign = d < 0 ? -1 : 1;
            d *= sign;
            double wa = 1 - t;
            double wb = t;
            if (d < 0.9995f)
            {
                double angle = Math.Acos(d);
                wa = Math.Sin((1 - t) * angle) / Math.Sin(angle);
                wb = Math.Sin(t * angle) / Math.Sin(angle);
            }
            wb *= sign;
            double qx = a.x * wa + b.x * wb, qy = a.y * wa + b.y * wb, qz = a.z * wa + b.z * wb, qw = a.w * wa + b.w * wb;
            double m = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
            return new Quaternion((float)(qx / m), (float)(qy / m), (float)(qz / m), (float)(qw / m));
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static readonly Color white = new Color(1, 1, 1, 1);
        public static readonly Color yellow = new Color(1, 0.92f, 0.016f, 1);

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Sin(float f)
        {
            return (float)Math.Sin(f);
        }

        public static float Cos(float f)
        {
            return (float)Math.Cos(f);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static float Range(float min, float max)
        {
            // NextDouble never reaches 1, so max itself is never returned; Unity's float Range
            // includes max.
            return min + (float)random.NextDouble() * (max - min);
        }

        /// <summary>
        /// max is excluded.
        /// </summary>
        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public static class Input
    {
        internal static HashSet<string> held = new HashSet<string>();
        internal static HashSet<string> down = new HashSet<string>();

        public static bool GetKey(string name)
        {
            // Returns false for any name not held, including names that are not keys at all; Unity
            // throws an ArgumentException for a key name it does not know.
            return held.Contains(name);
        }

        /// <summary>
        /// True on the first frame that the key is held.
        /// </summary>
        public static bool GetKeyDown(string name)
        {
            return down.Contains(name);
        }
    }

    public static class Application
    {
        /// <summary>
        /// Set by Quit, for the start to end on.
        /// </summary>
        public static bool hasQuit;

        public static void Quit()
        {
            // Only sets the flag. Nothing is closed here, whereas a Unity player shuts down (Unity
            // ignores the call in the editor).
            hasQuit = true;
        }
    }

    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>
        /// Unity's test of an object: false once it is destroyed.
        /// </summary>
        public static implicit operator bool(Object o)
        {
            return o != null && !o.destroyed;
        }

        /// <summary>
        /// Copies the object and its children into the scene with their components' public fields; a
        /// field that points into the original points to the copy's own part.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, null, copies);
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                foreach (FieldInfo f in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Only public instance fields are carried over, and a list or other non-array
                    // reference is shared with the original rather than copied. Unity also copies
                    // private fields marked SerializeField and gives the clone its own copy of
                    // serialized lists and classes.
                    f.SetValue(pair.Value, Remap(f.GetValue(pair.Key), copies));
                }
            }
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> copies)
        {
            // The copy keeps the original's name; Unity appends "(Clone)" to the name of an
            // instantiated object.
            GameObject g = new GameObject(original.name);
            g.transform.parent = parent;
            copies[original] = g;
            foreach (Component c in original.components)
            {
                copies[c] = c is Transform ? g.transform : g.AddComponent(c.GetType());
            }
            foreach (Transform t in original.transform)
            {
                Copy(t.gameObject, g.transform, copies);
            }
            Engine.scene.Add(g);
            return g;
        }

        static object Remap(object value, Dictionary<Object, Object> copies)
        {
            if (value is Object o && copies.TryGetValue(o, out Object copy))
            {
                return copy;
            }
            if (value is Array array)
            {
                array = (Array)array.Clone();
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(Remap(array.GetValue(i), copies), i);
                }
                return array;
            }
            return value;
        }

        /// <summary>
        /// Takes effect at the end of the frame, children with it.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            Engine.doomed.Add(obj);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.scene.SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    /// <summary>
    /// new GameObject(name) stays out of the scene, like a prefab; Object.Instantiate puts a copy in.
    /// </summary>
    public class GameObject : Object
    {
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            // The component is only constructed and attached, with no Awake or OnEnable call;
            // Unity runs Awake on a new behaviour at once when it is added to an active object.
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    /// <summary>
    /// A child's world position follows its parent's; nothing rotates or scales a parent.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform parentTransform;
        List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        /// <summary>
        /// Setting it keeps the world position.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 p = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = p;
            }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.LookRotation(worldPosition - position);
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        Material ownMaterial;

        /// <summary>
        /// As in Unity, the first read gives the renderer a material of its own.
        /// </summary>
        public Material material
        {
            get { return ownMaterial ?? (ownMaterial = new Material()); }
        }
    }

    /// <summary>
    /// The engine's part: the scene and the frame loop that runs it.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> scene = new List<GameObject>();
        internal static List<GameObject> doomed = new List<GameObject>();

        /// <summary>
        /// Empties the scene, the keys and the quit, as on loading a scene anew.
        /// </summary>
        public static void NewScene()
        {
            scene.Clear();
            doomed.Clear();
            Input.held.Clear();
            Application.hasQuit = false;
        }

        /// <summary>
        /// Runs one frame with the keys held: Start on each behaviour new to the scene, Update on every
        /// one, then LateUpdate, then the destroys. Objects made during the frame wait for the next.
        /// </summary>
        public static void Frame(float deltaTime, params string[] keys)
        {
            Time.deltaTime = deltaTime;
            Input.down = new HashSet<string>(keys.Except(Input.held));
            Input.held = new HashSet<string>(keys);
            List<MonoBehaviour> behaviours = scene.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour b in behaviours)
            {
                if (!b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                Call(b, "Update");
            }
            foreach (MonoBehaviour b in behaviours)
            {
                Call(b, "LateUpdate");
            }
            foreach (GameObject g in doomed)
            {
                Remove(g);
            }
            doomed.Clear();
        }

        static void Call(MonoBehaviour b, string method)
        {
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        static void Remove(GameObject g)
        {
            // No OnDestroy message is sent to the object's behaviours, unlike Unity, which calls
            // it on each of them when the object is destroyed.
            g.destroyed = true;
            foreach (Component c in g.components)
            {
                c.destroyed = true;
            }
            scene.Remove(g);
            foreach (Transform t in g.transform)
            {
                Remove(t.gameObject);
            }
            g.transform.parent = null;
        }
    }
}
