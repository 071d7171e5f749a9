// Stand-in for the Unity engine (UnityEngine): plain objects in one scene, a frame loop driven by
// StubEngine, and mesh, material and renderer types kept as data. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public enum KeyCode
    {
        None,
        F8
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

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public override string ToString() => $"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})";
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public static class Input
    {
        /// <summary>
        /// A key counts as down only inside RunFrame, and only for the key given to PressKey before
        /// that frame; the real Unity reads the device.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == StubEngine.KeyDown;
    }

    /// <summary>
    /// What the host program does in place of the engine's player loop.
    /// </summary>
    public static class StubEngine
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal static KeyCode KeyDown;
        private static KeyCode _pressed;

        /// <summary>Advances unscaled time, then runs Update on every live, active, enabled behaviour.</summary>
        public static void RunFrame(float deltaSeconds)
        {
            Time.unscaledTime += deltaSeconds;
            KeyDown = _pressed;
            _pressed = KeyCode.None;
            // Only Update is sent; Unity also calls Start, LateUpdate and its other loop messages.
            MonoBehaviour[] behaviours = Scene.SelectMany(go => go.Components.OfType<MonoBehaviour>()).ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour != null && behaviour.isActiveAndEnabled)
                {
                    behaviour.Send("Update");
                }
            }
            KeyDown = KeyCode.None;
        }

        /// <summary>The key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key) => _pressed = key;

        /// <summary>Destroys every object and sets time back to zero.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Scene.ToArray())
            {
                Object.Destroy(go);
            }
            Time.unscaledTime = 0f;
            _pressed = KeyCode.None;
        }
    }

    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private string _name;
        internal bool Destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        /// <summary>Destroys at once; a destroyed object then equals null, so a second call does nothing.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                // Destruction happens at once in this stub, while Unity delays it until after the
                // current Update loop.
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow() => Destroyed = true;

        /// <summary>There is one scene here and it is never unloaded.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            StubEngine.Scene.Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.Components.OfType<T>()).ToArray();

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.Destroyed;
            bool bNull = b is null || b.Destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => _id;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
            StubEngine.Scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Awake runs before this returns.</summary>
        public Component AddComponent(Type type)
        {
            // Awake is sent even on an inactive object, and no OnEnable or Start follows. Unity
            // waits to call Awake until the object is active, and calls Start before its first
            // Update.
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Components.Add(component);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        /// <summary>Children go first, then this object's behaviours get OnDestroy.</summary>
        internal override void DestroyNow()
        {
            foreach (Transform child in transform.Children.ToArray())
            {
                Destroy(child.gameObject);
            }
            foreach (Component component in Components.ToArray())
            {
                component.DestroyNow();
            }
            transform.SetParent(null, false);
            StubEngine.Scene.Remove(this);
            Destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>This object first, then each parent in turn.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        /// <summary>This object and all below it, depth first.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }
            found.AddRange(t.gameObject.Components.OfType<T>());
            foreach (Transform child in t.Children)
            {
                Collect(child, includeInactive, found);
            }
        }

        internal override void DestroyNow()
        {
            (this as MonoBehaviour)?.Send("OnDestroy");
            gameObject.Components.Remove(this);
            Destroyed = true;
        }
    }

    /// <summary>Positions add up along the parents; rotation and parent scale are left out.</summary>
    public sealed class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();
        private Vector3 _localPosition;

        public Transform parent { get; private set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Vector3 position
        {
            get => parent == null ? _localPosition : parent.position + _localPosition;
            set => _localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
            if (worldPositionStays)
            {
                position = world;
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Calls the engine message (Awake, Update, OnDestroy) if this type declares it.</summary>
        internal void Send(string message)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader of that name, whereas Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public sealed class Material : Object
    {
        /// <summary>The shader is not kept: nothing is drawn here.</summary>
        public Material(Shader shader)
        {
        }

        public Color color { get; set; } = Color.white;
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// The array is stored by reference, while Unity copies it in and hands out copies.
        /// </summary>
        public Vector3[] vertices { get; set; }
        /// <summary>
        /// Indices are not checked against the vertices, unlike Unity, which rejects out-of-range
        /// triangle indices.
        /// </summary>
        public int[] triangles { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class MeshRenderer : Component
    {
        public Material sharedMaterial { get; set; }
    }
}
