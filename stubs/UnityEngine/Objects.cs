// Stand-in of the Unity engine for running the game's scripts without the engine: objects, game objects, components, transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;   // gone: compares equal to null
        internal bool dying;       // Destroy was called without delay: no more Start/Update
        string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        internal static bool Alive(Object o) => o is not null && !o.destroyed;

        public static implicit operator bool(Object o) => Alive(o);

        public static bool operator ==(Object a, Object b)
        {
            bool la = Alive(a), lb = Alive(b);
            if (!la || !lb) return !la && !lb;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        public override int GetHashCode() => base.GetHashCode();

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (!Alive(source)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var copy in map.Values)
                if (copy is Component c && c is not Transform) RemapFields(c, map);
            clone.transform.Link(parent);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            Engine.AwakeTree(clone);
            return original is GameObject ? clone as T : map[original] as T;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { tag = source.tag, activeSelf = source.activeSelf };
            var t = (Transform)source.transform.ShallowCopy();
            t.gameObject = go;
            t.parentTransform = null;
            t.children = new List<Transform>();
            go.components[0] = t;
            map[source] = go;
            map[source.transform] = t;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                // Every field is copied memberwise here, private and non-serialized ones included,
                // and any collection other than an array or a List<T> stays shared with the
                // original. Unity copies only serialized fields into a clone, so its other fields
                // start from their initializers.
                var copy = (Component)c.ShallowCopy();
                copy.gameObject = go;
                copy.dying = false;
                if (copy is MonoBehaviour mb) mb.awoken = mb.started = false;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.parentTransform = t;
                t.children.Add(childCopy.transform);
            }
            return go;
        }

        // References into the original hierarchy are pointed at their clones; arrays and lists are copied.
        static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            for (Type type = c.GetType(); type != null && type.Assembly != typeof(Object).Assembly; type = type.BaseType)
            {
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    if (value is Object o)
                    {
                        if (map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
                    }
                    else if (value is Array array)
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m)) copy.SetValue(m, i);
                        f.SetValue(c, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType(), value);
                        for (int i = 0; i < copy.Count; i++)
                            if (copy[i] is Object e && map.TryGetValue(e, out var m)) copy[i] = m;
                        f.SetValue(c, copy);
                    }
                }
            }
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!Alive(obj)) return;
            if (t <= 0f) obj.dying = true;
            Engine.destroys.Add((obj, Engine.Now + t));
        }

        /// <summary>
        /// Unity applies this only to root objects and components on root objects, and only warns
        /// for a child. This stub instead marks the root of whatever hierarchy the target sits in.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (Alive(go)) go.transform.Root.gameObject.kept = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab, kept;
        internal bool activeSelf_ = true;

        public string tag { get; set; } = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf { get => activeSelf_; internal set => activeSelf_ = value; }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelf_) return false;
                var parent = transform.parentTransform;
                return parent is null || parent.gameObject.activeInHierarchy;
            }
        }

        internal bool InPrefab => transform.Root.gameObject.isPrefab;

        // Active in the running scene: the objects that get life-cycle calls.
        internal bool Live => activeInHierarchy && !InPrefab;

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool was = activeInHierarchy;
            activeSelf_ = value;
            bool now = activeInHierarchy;
            if (was && !now) Engine.StopCoroutinesIn(this);
            if (!was && now) Engine.AwakeTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && transform is not RectTransform) transform.ReplaceWith(new RectTransform());
                return transform;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponentOfType(require.requiredType) is null) AddComponent(require.requiredType);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb && Live) Engine.Awake(mb);
            return c;
        }

        internal Component GetComponentOfType(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (!c.destroyed && c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        // Depth first, the object itself included.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) return;
            foreach (var c in go.components)
                if (!c.destroyed && c is T t) list.Add(t);
            foreach (var child in go.transform.children)
                Collect(child.gameObject, includeInactive, list);
        }
    }

    public class Component : Object
    {
        internal GameObject gameObject_;

        public GameObject gameObject { get => gameObject_; internal set => gameObject_ = value; }

        public Transform transform => gameObject_.transform;

        /// <summary>
        /// Read-only in this stub, unlike Unity's Component.tag, which can also be set.
        /// </summary>
        public string tag => gameObject_.tag;

        public override string name { get => gameObject_.name; set => gameObject_.name = value; }

        public T GetComponent<T>() => gameObject_.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject_.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject_.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            // Unity also adjusts localScale so the world scale stays the same. This setter keeps
            // only the world position and rotation.
            set
            {
                Vector3 p = position;
                Quaternion r = rotation;
                Link(value);
                position = p;
                rotation = r;
            }
        }

        internal Transform Root => parentTransform is null ? this : parentTransform.Root;

        internal void Link(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = Alive(newParent) ? newParent : null;
            parentTransform?.children.Add(this);
        }

        internal void ReplaceWith(Transform t)
        {
            t.gameObject = gameObject;
            t.localPosition = localPosition;
            t.localRotation = localRotation;
            t.localScale = localScale;
            t.parentTransform = parentTransform;
            if (parentTransform is not null) parentTransform.children[parentTransform.children.IndexOf(this)] = t;
            t.children = children;
            foreach (var child in children) child.parentTransform = t;
            gameObject.components[0] = t;
        }

        internal Vector3 LocalToWorld(Vector3 p)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform is null ? inParent : parentTransform.LocalToWorld(inParent);
        }

        internal Vector3 WorldToLocal(Vector3 p)
        {
            Vector3 inParent = parentTransform is null ? p : parentTransform.WorldToLocal(p);
            Vector3 v = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.LocalToWorld(localPosition);
            set => localPosition = parentTransform is null ? value : parentTransform.WorldToLocal(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);

        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);

        public void Translate(float x, float y, float z) => position += TransformDirection(new Vector3(x, y, z));

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type requiredType;

        public RequireComponent(Type requiredComponent) { requiredType = requiredComponent; }
    }
}
