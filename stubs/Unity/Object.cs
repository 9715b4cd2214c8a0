// Stand-in for UnityEngine's object life: GameObject, Component, Transform and MonoBehaviour.
// AddComponent runs Awake; Destroy takes effect at the end of the frame (Frame.Step) and runs
// OnDestroy; a destroyed object equals null and converts to false. Instantiate gives each copied
// component a new instance of its type (its field initializers run) with the public fields' values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        internal bool m_awake;
        public string name { get; set; } = "";

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool noA = !a, noB = !b;
            return noA || noB ? noA && noB : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            if (obj) Frame.Pending.Add(obj);
        }

        public static void DestroyImmediate(Object obj) => Frame.Kill(obj);

        // There are no scene loads here, so every object already lives on.
        public static void DontDestroyOnLoad(Object target) { }

        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            GameObject copy = Copy(original, parent);
            copy.WakeUp();
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Copy(original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.WakeUp();
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent)
        {
            // The copy keeps the original's name in this stub, unlike Unity, which gives the root
            // copy the original's name followed by "(Clone)".
            var go = new GameObject(original.name, original.transform.GetType());
            go.transform.position = original.transform.position;
            go.transform.rotation = original.transform.rotation;
            go.transform.localScale = original.transform.localScale;
            foreach (Component c in original.m_components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                // Only public instance fields are copied, and references are copied as they are.
                // Unity also copies private fields marked SerializeField, and it points references
                // to objects inside the copied hierarchy at their copies.
                foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    f.SetValue(clone, f.GetValue(c));
                clone.gameObject = go;
                go.m_components.Add(clone);
            }
            foreach (Transform child in original.transform)
                Copy(child.gameObject, go.transform);
            if (parent != null)
                go.transform.SetParent(parent, false);
            go.activeSelf = original.activeSelf;
            return go;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        public bool activeSelf { get; internal set; } = true;
        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_components.Add(rect ? new RectTransform { gameObject = this } : new Transform { gameObject = this });
            Frame.All.Add(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t))
                    AddComponent(t);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        // As in Unity, a behaviour added to an inactive object wakes when the object turns active.
        public void SetActive(bool value)
        {
            activeSelf = value;
            WakeUp();
        }

        internal void WakeUp()
        {
            if (!activeInHierarchy)
                return;
            foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
                if (!mb.m_awake)
                {
                    mb.m_awake = true;
                    Frame.Call(mb, "Awake");
                }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            m_components.Add(c);
            WakeUp();
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => m_components.FirstOrDefault(c => c && type.IsInstanceOfType(c));

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!go || (!includeInactive && !go.activeSelf))
                return;
            found.AddRange(go.m_components.Where(c => c).OfType<T>());
            foreach (Transform child in go.transform)
                Collect(child.gameObject, found, includeInactive);
        }
    }

    public class Component : Object
    {
        private GameObject m_gameObject;
        public GameObject gameObject { get => m_gameObject; internal set { m_gameObject = value; name = value.name; } }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> m_children = new List<Transform>();
        public Transform parent { get; private set; }
        /// <summary>
        /// In this stub, position and rotation are not tied to the parent, and SetParent ignores
        /// worldPositionStays. In Unity, a child's world position and rotation move with its
        /// parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Quaternion localRotation { get => rotation; set => rotation = value; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.m_children.Remove(this);
            parent = newParent;
            newParent?.m_children.Add(this);
        }

        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        /// <summary>
        /// In this stub, rect always starts at zero and takes its size from sizeDelta. In Unity, x
        /// and y come from the pivot, and the size also depends on the anchors.
        /// </summary>
        public Rect rect => new Rect(0f, 0f, sizeDelta.x, sizeDelta.y);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        // A blank placeholder: there is no art here, only the name.
        public Sprite(string name) { this.name = name; }
    }

    public static class Resources
    {
        /// <summary>
        /// Only live components are returned in this stub, so typeof(GameObject) gives an empty
        /// array. Unity also returns GameObjects and assets.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(Type type) =>
            Frame.All.Where(g => g).SelectMany(g => g.m_components).Where(c => c && type.IsInstanceOfType(c)).ToArray<Object>();
    }

    // The host's frame loop: it stands in for the engine's player loop.
    public static class Frame
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal static readonly List<Object> Pending = new List<Object>();

        // Advances the clocks by dt, runs Update then LateUpdate on live behaviours, then
        // carries out the frame's Destroy calls and forgets the keys pressed in it.
        public static void Step(float dt)
        {
            Time.time += dt;
            Time.unscaledTime += dt;
            Time.realtimeSinceStartup += dt;
            // Start, OnEnable and OnDisable are never called in this stub. Unity runs Start once
            // before a behaviour's first Update.
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (GameObject go in All.ToList())
                    if (go && go.activeInHierarchy)
                        foreach (Component c in go.m_components.ToList())
                            if (c is MonoBehaviour mb && mb && mb.enabled)
                                Call(mb, message);
            foreach (Object o in Pending.ToList())
                Kill(o);
            Pending.Clear();
            Input.EndFrame();
        }

        internal static void Call(Component c, string message)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(c, null);
                    return;
                }
            }
        }

        internal static void Kill(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform)
                    Kill(child.gameObject);
                go.transform.SetParent(null, false);
                foreach (Component c in go.m_components)
                {
                    // OnDestroy runs even for behaviours whose Awake never ran. Unity calls it
                    // only on objects that were active at some point.
                    if (c is MonoBehaviour && c)
                        Call(c, "OnDestroy");
                    c.m_destroyed = true;
                }
                All.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour)
                    Call(c, "OnDestroy");
                c.gameObject.m_components.Remove(c);
            }
            obj.m_destroyed = true;
        }
    }
}
