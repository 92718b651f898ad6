// Stand-in for the Unity 4 engine's UnityEngine.Object: names, deferred and immediate destruction, destroyed-equals-null, Instantiate and the scene queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum HideFlags { DontSave = 4 }

    public class Object
    {
        static readonly List<Object> s_pendingDestroy = new List<Object>();
        static readonly Dictionary<Type, FieldInfo[]> s_copiedFields = new Dictionary<Type, FieldInfo[]>();
        string m_name;
        internal bool m_destroyed;

        public string name
        {
            get { return this is Component c ? c.m_gameObject.name : m_name; }
            set { if (this is Component c) c.m_gameObject.name = value; else m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.m_destroyed, yNull = y is null || y.m_destroyed;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return exists != null; }

        public override bool Equals(object other) { return (other is null || other is Object) && this == (Object)other; }

        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        // Destruction happens at the end of the frame (PlayerLoop.RunFrame).
        public static void Destroy(Object obj)
        {
            if (obj != null) s_pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.m_gameObject.DestroyComponent(c);
            else obj.m_destroyed = true;
        }

        internal static void DestroyPending()
        {
            while (s_pendingDestroy.Count > 0)
            {
                Object[] pending = s_pendingDestroy.ToArray();
                s_pendingDestroy.Clear();
                foreach (Object obj in pending) DestroyImmediate(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.m_gameObject : target as GameObject;
            if (go is not null) go.m_keep = true;
        }

        public static Object FindObjectOfType(Type type) { return Found(type).FirstOrDefault(); }

        // A typed array: (Car[])FindObjectsOfType(typeof(Car)) works.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = Found(type).ToList();
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        // Active GameObjects and their components.
        static IEnumerable<Object> Found(Type type)
        {
            foreach (GameObject go in GameObject.s_all)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_components)
                    if (type.IsInstanceOfType(c)) yield return c;
            }
        }

        public static Object Instantiate(Object original)
        {
            // Only a GameObject or a Component can be cloned here: any other Object, such as a
            // Material, fails the cast, whereas Unity's Instantiate also clones such assets.
            Transform t = original is Component c ? c.transform : ((GameObject)original).transform;
            return Instantiate(original, t.position, t.rotation);
        }

        // Clones the whole hierarchy of the original's GameObject, copies the fields the engine would serialize and points
        // references into that hierarchy at the clones; the clones wake up (Awake, OnEnable) once all fields are set.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            GameObject source = original is Component c ? c.m_gameObject : (GameObject)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<GameObject> clones = new List<GameObject>();
            GameObject clone = source.CloneTree(null, map, clones);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (!(pair.Key is Component from) || from is Transform) continue;
                foreach (FieldInfo field in CopiedFields(from.GetType()))
                    field.SetValue(pair.Value, CopyValue(field.GetValue(from), map, from is MonoBehaviour));
                if (from is Behaviour b) ((Behaviour)pair.Value).m_enabled = b.m_enabled;
            }
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = position;
            clone.transform.localRotation = rotation;
            foreach (GameObject go in clones) go.m_building = false;
            foreach (GameObject go in clones)
                foreach (Component part in go.m_components.ToArray()) part.Refresh();
            return map[original];
        }

        // Scripts (and the serializable classes they hold): public or [SerializeField] fields of serializable types.
        // Engine components: all their fields.
        static FieldInfo[] CopiedFields(Type type)
        {
            if (!s_copiedFields.TryGetValue(type, out FieldInfo[] fields))
            {
                bool script = !typeof(Component).IsAssignableFrom(type) || typeof(MonoBehaviour).IsAssignableFrom(type);
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        bool marked = f.IsPublic || f.CustomAttributes.Any(a => a.AttributeType.Name == "SerializeField");
                        if (!script || (marked && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serialized(f.FieldType))) list.Add(f);
                    }
                s_copiedFields[type] = fields = list.ToArray();
            }
            return fields;
        }

        static bool Serialized(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Namespace == "UnityEngine")
                || (!t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, bool script)
        {
            // A null field of a serializable class stays null in the clone, whereas Unity's
            // serialization gives the clone a new instance with default values.
            if (value is null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object obj) return map.TryGetValue(obj, out Object clone) ? clone : obj;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, script), i);
                return copy;
            }
            if (script && value is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map, true));
                return copy;
            }
            Type type = value.GetType();
            if (!script || type.Namespace == "UnityEngine") return value;
            object nested = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
            foreach (FieldInfo field in CopiedFields(type)) field.SetValue(nested, CopyValue(field.GetValue(value), map, true));
            return nested;
        }
    }
}
