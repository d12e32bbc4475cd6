// Stand-in for Unity's Transform and RectTransform (hierarchy, local and world placement),
// and for the serialized copy that Object.Instantiate makes of a hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var v = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }

        public void Rotate(Vector3 eulers) => m_localRotation = m_localRotation * Quaternion.Euler(eulers);

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) => rotation = Quaternion.LookRotation(target.position - position, Vector3.up);

        /// <summary>A descendant by name or path ("a/b"), inactive ones included.</summary>
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t.m_children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = m_go.activeInHierarchy;
            int scene = root.m_go.m_scene;
            if (m_parent != null) m_parent.m_children.Remove(this); else Host.RemoveRoot(m_go);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            else { m_go.m_scene = scene; Host.AddRoot(m_go); }
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            bool isActive = m_go.activeInHierarchy;
            if (!wasActive && isActive) Host.Activate(m_go);
            else if (wasActive && !isActive) Host.Deactivate(m_go);
        }

        // gives this Transform's place to another (a RectTransform)
        internal void MoveTo(Transform other)
        {
            other.m_go = m_go;
            other.m_parent = m_parent;
            other.m_children = m_children;
            other.m_localPosition = m_localPosition;
            other.m_localRotation = m_localRotation;
            other.m_localScale = m_localScale;
            foreach (var c in m_children) c.m_parent = other;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(this)] = other;
        }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Anchors and pivot aren't modeled: anchoredPosition is just the x and y of localPosition,
        /// whereas Unity measures it from the anchor reference point, so the two agree only in
        /// simple layouts.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }

    /// <summary>
    /// Instantiate's copy: every clone component is made new, then what Unity serializes is copied in;
    /// references into the cloned hierarchy point at the clones.
    /// </summary>
    static class Cloner
    {
        static readonly Assembly StubAssembly = typeof(Cloner).Assembly;

        internal static T CloneInto<T>(T original, Transform parent, Vector3 pos, Quaternion rot, bool world) where T : Object
        {
            var srcGo = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var cloneGo = CloneTree(srcGo, map);
            cloneGo.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src) CopyFields(src, pair.Value, src.GetType(), map);
            var t = cloneGo.transform;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            else
            {
                cloneGo.m_scene = Host.SceneForNewObjects;
                Host.AddRoot(cloneGo);
            }
            if (world) { t.position = pos; t.rotation = rot; }
            else { t.localPosition = pos; t.localRotation = rot; }
            foreach (var c in map.Values.OfType<Component>()) c.OnAttach();
            if (!Host.Building && cloneGo.activeInHierarchy) Host.Activate(cloneGo);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var dst = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
            if (!src.activeSelf) dst.SetActive(false);
            map[src] = dst;
            foreach (var c in src.m_components)
            {
                Component copy;
                if (c is Transform)
                {
                    copy = c.GetType() == typeof(Transform) ? dst.transform : dst.AddComponent(c.GetType());
                }
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy.m_go = dst;
                    dst.m_components.Add(copy);
                }
                map[c] = copy;
            }
            foreach (var child in src.transform.m_children)
            {
                var childCopy = CloneTree(child.m_go, map).transform;
                childCopy.m_parent = dst.transform;
                dst.transform.m_children.Add(childCopy);
            }
            return dst;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                bool stub = t.Assembly == StubAssembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (stub || f.IsPublic || f.IsDefined(typeof(SerializeField))) yield return f;
                }
            }
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(type))
                if (TryCopy(f.GetValue(src), f.FieldType, map, out var value)) f.SetValue(dst, value);
        }

        static bool TryCopy(object v, Type declared, Dictionary<object, object> map, out object result)
        {
            result = v;
            // A null field stays null in the clone here; Unity's serializer has no null for custom
            // serializable classes, so such a field comes back as a new default instance.
            if (v == null) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return true;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    if (TryCopy(arr.GetValue(i), t.GetElementType(), map, out var e)) copy.SetValue(e, i);
                result = copy;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v)
                    list.Add(TryCopy(item, t.GetGenericArguments()[0], map, out var e) ? e : null);
                result = list;
                return true;
            }
            // The copy keeps the runtime type of the value; Unity serializes such fields by their
            // declared type, so a derived instance stored in a base-typed field comes back as the
            // base type unless it uses SerializeReference.
            if (t.IsDefined(typeof(SerializableAttribute), false))
            {
                var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, copy, t, map);
                result = copy;
                return true;
            }
            return false;
        }
    }
}
