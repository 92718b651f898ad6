// Stand-in for the Unity 4 engine's UnityEngine.GameObject: an object of the scene with its components, activation and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        // Every GameObject not yet destroyed, in creation order.
        internal static readonly List<GameObject> s_all = new List<GameObject>();
        internal readonly List<Component> m_components = new List<Component>();
        readonly Transform m_transform;
        bool m_active = true;
        internal bool m_dying, m_keep, m_building;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            Attach(m_transform);
            s_all.Add(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored as the layer here, while Unity accepts only layers 0 to 31 and logs an
        /// error for any other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when the tag is
        /// not defined in its tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return m_active; } }

        public bool activeInHierarchy
        {
            get { return m_active && !m_dying && (m_transform.m_parent is null || m_transform.m_parent.m_gameObject.activeInHierarchy); }
        }

        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            m_active = value;
            RefreshTree();
        }

        // Runs Awake/OnEnable/OnDisable on this object and its children as their active state now asks.
        internal void RefreshTree()
        {
            foreach (Component c in m_components.ToArray()) c.Refresh();
            foreach (Transform child in m_transform.m_children.ToArray()) child.m_gameObject.RefreshTree();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        // Adds what [RequireComponent] asks for first; Awake and OnEnable run at once when the object is active.
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (!required.m_Type0.IsAbstract && FindComponent(required.m_Type0) is null) AddComponent(required.m_Type0);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            c.Refresh();
            return c;
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour b) MonoBehaviour.s_all.Add(b);
        }

        internal Component FindComponent(Type type)
        {
            foreach (Component c in m_components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() where T : Component { return (T)FindComponent(typeof(T)); }

        public T GetComponentInChildren<T>() where T : Component
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : null;
        }

        public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            Collect(found, true, includeInactive);
            return found.ToArray();
        }

        internal void Collect<T>(List<T> found, bool children, bool includeInactive) where T : Component
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in m_components)
                if (c is T t) found.Add(t);
            if (children)
                foreach (Transform child in m_transform.m_children) child.m_gameObject.Collect(found, true, includeInactive);
        }

        // Calls the method of that name (private ones too) on every script of this object.
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in m_components.ToArray())
                if (c is MonoBehaviour b) b.Call(methodName, value);
        }

        internal GameObject CloneTree(Transform parent, Dictionary<Object, Object> map, List<GameObject> clones)
        {
            GameObject clone = new GameObject(name) { m_active = m_active, m_building = true, layer = layer, tag = tag, hideFlags = hideFlags };
            clones.Add(clone);
            map[this] = clone;
            map[m_transform] = clone.m_transform;
            clone.m_transform.localPosition = m_transform.localPosition;
            clone.m_transform.localRotation = m_transform.localRotation;
            clone.m_transform.localScale = m_transform.localScale;
            if (parent is not null)
            {
                clone.m_transform.m_parent = parent;
                parent.m_children.Add(clone.m_transform);
            }
            foreach (Component c in m_components)
            {
                if (c is Transform) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                clone.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in m_transform.m_children) child.m_gameObject.CloneTree(clone.m_transform, map, clones);
            return clone;
        }

        // OnDisable, then OnDestroy (for scripts that woke up), for the whole hierarchy; then it is gone.
        internal void DestroyTree()
        {
            if (m_dying) return;
            List<GameObject> tree = new List<GameObject>();
            CollectTree(tree);
            foreach (GameObject go in tree) go.m_dying = true;
            foreach (GameObject go in tree)
                foreach (Component c in go.m_components.ToArray()) c.Refresh();
            foreach (GameObject go in tree)
                foreach (Component c in go.m_components.ToArray())
                    if (c is MonoBehaviour b) b.SendDestroy();
            if (m_transform.m_parent is not null) m_transform.m_parent.m_children.Remove(m_transform);
            foreach (GameObject go in tree)
            {
                s_all.Remove(go);
                go.m_destroyed = true;
                foreach (Component c in go.m_components) Forget(c);
            }
        }

        void CollectTree(List<GameObject> tree)
        {
            tree.Add(this);
            foreach (Transform child in m_transform.m_children) child.m_gameObject.CollectTree(tree);
        }

        /// <summary>
        /// Nothing here stops a Transform from being removed and forgotten, while Unity refuses to
        /// destroy the Transform of a GameObject.
        /// </summary>
        internal void DestroyComponent(Component c)
        {
            if (c.m_dying) return;
            c.m_dying = true;
            c.Refresh();
            if (c is MonoBehaviour b) b.SendDestroy();
            m_components.Remove(c);
            Forget(c);
        }

        static void Forget(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour b) MonoBehaviour.s_all.Remove(b);
        }
    }
}
