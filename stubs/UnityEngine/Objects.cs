// Stand-in for the Unity engine: objects, game objects, components and the transform hierarchy.
// Own code, written from the game's callers. A destroyed object equals null, as in the engine;
// Instantiate copies a whole hierarchy and points references inside it at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = ++lastId;
        internal bool destroyed;
        string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public int GetInstanceID() { return id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, position, rotation);
        }

        /// <summary>Takes effect at the end of the frame, as in the engine.</summary>
        public static void Destroy(Object obj) { Engine.QueueDestroy(obj); }
        /// <summary>
        /// The body is empty, so this call does nothing here, whereas Unity keeps the object alive
        /// through the next scene load.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isAsset;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t.gameObject = this;
            components.Add(t);
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parentTransform)
                    if (!t.gameObject.activeSelfValue) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            bool before = activeInHierarchy;
            activeSelfValue = value;
            if (before != activeInHierarchy) Engine.HierarchyActivated(this, !before);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            foreach (T c in GetComponentsInChildren<T>(false)) return c;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeSelfValue) return;
            foreach (Component c in t.gameObject.components)
                if (c is T match && !c.destroyed) found.Add(match);
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }

        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
        public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        /// <summary>
        /// Only the getter is overridden, so assigning a component's name stores it on the
        /// component itself and leaves the game object's name unchanged, unlike Unity, where a
        /// component and its game object share one name.
        /// </summary>
        public override string name { get { return gameObject.name; } }
        public string tag { get { return gameObject.tag; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        public Rigidbody2D rigidbody2D { get { return gameObject.rigidbody2D; } }
        public Collider2D collider2D { get { return gameObject.collider2D; } }
        public Renderer renderer { get { return gameObject.renderer; } }

        /// <summary>Called by the engine when the component's object becomes active or inactive, and when a Behaviour is disabled.</summary>
        internal virtual void OnActivated(bool active) { }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (value == enabledValue) return;
                enabledValue = value;
                Engine.BehaviourEnabled(this, value);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public static void print(object message) { Debug.Log(message); }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPositionValue;
        Quaternion localRotationValue = Quaternion.identity;
        Vector3 localScaleValue = Vector3.one;

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotationValue = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue); }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, p);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentTransform != null) p = parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotationValue) * (p - localPositionValue);
            return new Vector3(Divide(v.x, localScaleValue.x), Divide(v.y, localScaleValue.y), Divide(v.z, localScaleValue.z));
        }

        static float Divide(float a, float b) { return b == 0 ? 0 : a / b; }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        public void Rotate(Vector3 eulers) { localRotationValue = localRotationValue * Quaternion.Euler(eulers); }

        /// <summary>Keeps the world position, rotation and scale, as the engine does by default.</summary>
        public void SetParent(Transform newParent) { SetParent(newParent, true); }
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Divide(scale.x, ps.x), Divide(scale.y, ps.y), Divide(scale.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) Engine.HierarchyActivated(gameObject, !wasActive);
        }

        /// <summary>The direct child of that name, or null.</summary>
        public Transform FindChild(string childName)
        {
            foreach (Transform child in children)
                if (child.name == childName) return child;
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here, whereas Unity's attribute keeps it in a header field
        /// for the inspector.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped here, whereas Unity's attribute keeps them as min and max
        /// fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    /// <summary>
    /// Copies a game object with its children and components. Fields of the game's scripts are
    /// copied as the engine serialises them (public or [SerializeField]); the stand-in's own
    /// components copy all fields not marked [NonSerialized]. A reference to anything inside the
    /// copied hierarchy points at its copy.
    /// </summary>
    static class Cloner
    {
        public static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source.transform, null, map);
            copy.name = source.name + "(Clone)";
            if (position.HasValue) copy.transform.localPosition = position.Value;
            if (rotation.HasValue) copy.transform.localRotation = rotation.Value;
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, pair.Value, from.GetType(), map);
            if (copy.activeInHierarchy) Engine.HierarchyActivated(copy, true);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CopyTree(Transform from, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(from.name) { tag = from.gameObject.tag, layer = from.gameObject.layer };
            go.activeSelfValue = from.gameObject.activeSelfValue;
            map[from.gameObject] = go;
            map[from] = go.transform;
            if (parent != null)
            {
                go.transform.parentTransform = parent;
                parent.children.Add(go.transform);
            }
            go.transform.localPosition = from.localPosition;
            go.transform.localRotation = from.localRotation;
            go.transform.localScale = from.localScale;
            foreach (Component c in from.gameObject.components)
            {
                if (c is Transform) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.gameObject = go;
                go.components.Add(nc);
                Engine.Adopt(nc);
                map[c] = nc;
            }
            foreach (Transform child in from.children) CopyTree(child, go.transform, map);
            return go;
        }

        static readonly Assembly Own = typeof(Cloner).Assembly;

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool serialised = t.Assembly == Own || f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    if (serialised) f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out Object copy) ? copy : o;
            if (value is Array array)
            {
                var result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) result.SetValue(CopyValue(array.GetValue(i), map), i);
                return result;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var result = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) result.Add(CopyValue(item, map));
                return result;
            }
            if (value.GetType().IsSerializable && value.GetType().Assembly != typeof(object).Assembly)
            {
                object result = Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, result, value.GetType(), map);
                return result;
            }
            // Any other reference, such as a Dictionary held in a public field, ends up shared by
            // the original and the copy. Unity does not serialise such a field, so its copy keeps
            // whatever the script's own initialiser made.
            return value;
        }
    }
}
