// Helpers with which the host lays out its scenes: objects, components and their serialized fields.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    static class B
    {
        public static GameObject Go(string name, Transform parent = null, Vector3 position = default, string layer = null, string tag = null, bool active = true)
        {
            var go = new GameObject(name);
            // With worldPositionStays false the object keeps its local values, so the position
            // below is relative to the parent, or in world space when there is no parent.
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            if (layer != null) go.layer = LayerMask.NameToLayer(layer);
            if (tag != null) go.tag = tag;
            if (!active) go.SetActive(false);
            return go;
        }

        /// <summary>Adds a component and sets its serialized fields: name, value, name, value...</summary>
        public static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            var c = go.AddComponent<T>();
            Set(c, fields);
            return c;
        }

        public static T Set<T>(T target, params object[] fields)
        {
            // The fields alternate name and value: Set(x, "speed", 3, "label", "a") sets two
            // fields. An odd count makes fields[i + 1] throw, and a name that isn't a string fails
            // the cast.
            for (int i = 0; i < fields.Length; i += 2) SetField(target, (string)fields[i], fields[i + 1]);
            return target;
        }

        /// <summary>A field by name, or the backing field of a property, whatever its visibility.</summary>
        public static void SetField(object target, string name, object value)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Walks from the runtime type up through its bases, because DeclaredOnly sees only
            // what each type declares itself. The first type holding the field, or the
            // <name>k__BackingField of an auto-property, wins.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, all) ?? t.GetField("<" + name + ">k__BackingField", all);
                if (f == null) continue;
                // A mismatched IConvertible value is converted first, so an int 3 for a float
                // field becomes 3f; any other mismatch goes to SetValue as it is.
                if (value != null && !f.FieldType.IsInstanceOfType(value) && value is IConvertible) value = Convert.ChangeType(value, f.FieldType);
                f.SetValue(target, value);
                return;
            }
            // Reached when no type in the chain declares either field.
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static T So<T>(params object[] fields) where T : ScriptableObject => Set(ScriptableObject.CreateInstance<T>(), fields);

        public static Text Text(Transform parent, string name, string text = "", bool active = true)
        {
            var t = Go(name, parent, active: active).AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static Image Image(Transform parent, string name, bool active = true) => Go(name, parent, active: active).AddComponent<Image>();

        public static Button Button(Transform parent, string name, Action onClick, string label = null, bool active = true)
        {
            var go = Go(name, parent, active: active);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            // onClick takes a UnityAction, so the Action is wrapped in a lambda; a null onClick
            // leaves the button with no listener.
            if (onClick != null) button.onClick.AddListener(() => onClick());
            if (label != null) Text(go.transform, "Text", label);
            return button;
        }

        public static Toggle Toggle(Transform parent, string name, Action<bool> onValueChanged)
        {
            var toggle = Go(name, parent).AddComponent<Toggle>();
            // There is no null check here: the lambda calls onValueChanged on every change, so it
            // has to be given.
            toggle.onValueChanged.AddListener(v => onValueChanged(v));
            return toggle;
        }

        public static AnimationCurve Curve() => AnimationCurve.EaseInOut(0, 0, 1, 1);

        public static MeshRenderer Mesh(GameObject go, params Material[] materials)
        {
            var r = go.AddComponent<MeshRenderer>();
            // With no materials given, one placeholder material named Blank is set, so the
            // renderer has at least one.
            r.sharedMaterials = materials.Length > 0 ? materials : new[] { new Material("Blank") };
            return r;
        }

        public static T Box<T>(GameObject go, Vector3 size, bool trigger, Vector3 center = default) where T : Collider
        {
            var c = go.AddComponent<T>();
            c.isTrigger = trigger;
            if (c is BoxCollider box) { box.size = size; box.center = center; }
            // A SphereCollider takes only size.x, as its radius: size (0.5, 2, 2) gives radius
            // 0.5. Other collider types get only isTrigger.
            if (c is SphereCollider sphere) { sphere.radius = size.x; sphere.center = center; }
            return c;
        }

        public static AnimationClip Clip(string name, float length = 1f, params AnimationEvent[] events) =>
            new AnimationClip { name = name, length = length, events = events };
    }
}
