// Stand-in for the engine: objects, game objects, components and behaviours, kept plain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return this == other as Object; }

        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name; }

        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null)) EngineLoop.destroyQueue.Add(obj);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return EngineLoop.LiveObjects().SelectMany(o => o.components).OfType<T>().FirstOrDefault(c => c != null);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, null, map);
            foreach (var pair in map) CopyFields(pair.Key, pair.Value, map);
            copy.name = source.name + "(Clone)";
            copy.prefab = false;
            EngineLoop.Refresh(copy);
            return (T)map[original];
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Instantiate(original);
            Transform t = copy is GameObject ? ((GameObject)(object)copy).transform : ((Component)(object)copy).transform;
            // Position and rotation are set only after the copy's Awake and OnEnable have run, so
            // those still see the transform copied from the source; Unity places the copy first.
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, parent == null, source.transform.GetType());
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform))) map[c] = copy.AddRaw(c.GetType());
            if (parent != null) copy.transform.Attach(parent);
            foreach (Transform child in source.transform.children) Clone(child.gameObject, copy.transform, map);
            return copy;
        }

        // Copies what the engine would serialize: every field not marked [NonSerialized], with references into the
        // copied hierarchy (arrays too) pointed at the copies.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            // Private fields are copied too, with or without SerializeField, and collections other
            // than arrays of Object, such as lists or int arrays, stay shared with the source;
            // Unity copies only the fields it can serialize and gives each copy its own
            // collections.
            for (Type t = from.GetType(); t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    if (!f.IsNotSerialized) f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object obj = value as Object;
            Object mapped;
            if (!ReferenceEquals(obj, null)) return map.TryGetValue(obj, out mapped) ? mapped : obj;
            Array array = value as Array;
            if (array == null || !typeof(Object).IsAssignableFrom(array.GetType().GetElementType())) return value;
            array = (Array)array.Clone();
            for (int i = 0; i < array.Length; i++) array.SetValue(Remap(array.GetValue(i), map), i);
            return array;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal bool prefab;
        [NonSerialized] Transform mTransform;
        bool active = true;

        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool prefab, params Type[] types)
        {
            this.name = name;
            this.prefab = prefab;
            mTransform = (Transform)AddRaw(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            EngineLoop.objects.Add(this);
            foreach (Type t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        /// <summary>Stand-in only: an object kept out of the scene, to be copied in with Instantiate.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            return new GameObject(name, true, components);
        }

        public Transform transform { get { return mTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        internal bool InScene
        {
            get
            {
                Transform root = transform;
                while (root.parent != null) root = root.parent;
                return !root.gameObject.prefab && !destroyed;
            }
        }

        public void SetActive(bool value)
        {
            active = value;
            EngineLoop.Refresh(this);
        }

        internal Component AddRaw(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(r.type) == null) AddComponent(r.type);
            }
            Component c = AddRaw(type);
            EngineLoop.Refresh(this);
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && c != null); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        [NonSerialized] internal bool awoken, started, on;

        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; EngineLoop.Refresh(gameObject); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartRoutine(this, routine); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            return StartCoroutine((IEnumerator)EngineLoop.Method(GetType(), methodName).Invoke(this, new[] { value }));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.timers.Add(new EngineLoop.Timer { owner = this, method = methodName, at = Time.time + time, repeat = repeatRate });
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }

    public class YieldInstruction { }

    public class Coroutine : YieldInstruction { }

    public class WaitForEndOfFrame : YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
