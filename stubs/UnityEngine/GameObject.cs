// Stand-in for UnityEngine.GameObject (engine): component container with activation, polymorphic
// GetComponent*, AddComponent honouring [RequireComponent], and prefab templates (CreatePrefab).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_all = new List<GameObject>();

        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isTemplate;
        internal bool m_dontDestroyOnLoad;
        private int m_layer;
        private string m_tag = "Untagged";

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            s_all.Add(this);
            Transform t = new Transform();
            t.m_gameObject = this;
            m_components.Add(t);
        }

        /// <summary>Stand-in: creates a prefab template root. Objects under a template get no messages;
        /// Object.Instantiate of it gives a live copy.</summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.m_isTemplate = true;
            return go;
        }

        internal bool IsLive { get { return !m_destroyed && !transform.root.gameObject.m_isTemplate; } }

        /// <summary>Live (not a template), not destroyed and active in the hierarchy: gets messages.</summary>
        internal bool IsRunning { get { return IsLive && activeInHierarchy; } }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is stored as the layer here. Unity's layer setter only accepts layers 0 to 31
        /// and reports an error for any other value.
        /// </summary>
        public int layer
        {
            get { return m_layer; }
            set { m_layer = value; }
        }

        /// <summary>
        /// Any string is accepted as a tag here. Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag
        {
            get { return m_tag; }
            set { m_tag = value; }
        }

        public bool isStatic { get; set; }

        public bool CompareTag(string tag)
        {
            return m_tag == tag;
        }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf)
                {
                    return false;
                }
                Transform p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed)
            {
                return;
            }
            bool wasRunning = IsRunning;
            m_activeSelf = value;
            bool running = IsRunning;
            if (!wasRunning && running)
            {
                Lifecycle.Activate(this);
            }
            else if (wasRunning && !running)
            {
                Lifecycle.Deactivate(this);
            }
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return transform;
            }
            if (componentType == typeof(RectTransform))
            {
                return UseRectTransform();
            }
            // Only [RequireComponent] is honoured here. [DisallowMultipleComponent] is not
            // checked, so a second component of such a type is added where Unity refuses it.
            foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                RequireComponent req = (RequireComponent)attr;
                EnsureComponent(req.m_Type0);
                EnsureComponent(req.m_Type1);
                EnsureComponent(req.m_Type2);
            }
            Component c = CreateComponent(componentType);
            Lifecycle.OnAdded(c);
            return c;
        }

        private void EnsureComponent(Type type)
        {
            if (type != null && !type.IsAbstract && GetComponent(type) == null)
            {
                AddComponent(type);
            }
        }

        /// <summary>Creates and attaches a component without sending messages.</summary>
        internal Component CreateComponent(Type componentType)
        {
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                throw new ArgumentException("AddComponent: cannot add " + componentType.Name);
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour)
            {
                Lifecycle.Register((MonoBehaviour)c);
            }
            return c;
        }

        /// <summary>Replaces the Transform by a RectTransform keeping the pose and hierarchy.</summary>
        internal RectTransform UseRectTransform()
        {
            Transform old = transform;
            RectTransform rt = old as RectTransform;
            if (rt != null)
            {
                return rt;
            }
            rt = new RectTransform();
            rt.m_gameObject = this;
            rt.TakeOver(old);
            m_components[0] = rt;
            old.m_destroyed = true;
            return rt;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            CollectComponents(typeof(T), result);
            return result.ToArray();
        }

        private void CollectComponents<T>(Type type, List<T> result)
        {
            foreach (Component c in m_components)
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c))
                {
                    result.Add((T)(object)c);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                Component c = GetComponent(type);
                if (c != null)
                {
                    return c;
                }
            }
            foreach (Transform child in transform.m_children)
            {
                Component c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(typeof(T), includeInactive, result);
            return result.ToArray();
        }

        private void CollectInChildren<T>(Type type, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            CollectComponents(type, result);
            foreach (Transform child in transform.m_children)
            {
                child.gameObject.CollectInChildren(type, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    Component c = t.gameObject.GetComponent(type);
                    if (c != null)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        // ---- find ----

        public static GameObject Find(string name)
        {
            // Names are compared whole, so "Parent/Child" matches only an object with that exact
            // name. Unity's Find treats a name containing a slash as a path and walks the
            // hierarchy.
            foreach (GameObject go in s_all)
            {
                if (!go.m_destroyed && go.IsLive && go.activeInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        internal override void DestroyNow()
        {
            if (m_destroyed)
            {
                return;
            }
            Lifecycle.DestroyGameObject(this);
        }
    }
}
