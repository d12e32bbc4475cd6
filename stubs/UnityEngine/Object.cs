// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject): identity with Unity's null, hierarchy, components, life cycle and Instantiate's clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool m_destroyed;
        [NonSerialized] string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }

        static bool IsNull(Object o) => (object)o == null || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object
        {
            var go = GameObjectOf(original);
            return Cloner.CloneInto(original, null, go.transform.position, go.transform.rotation, true);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var t = GameObjectOf(original).transform;
            if (worldPositionStays) return Cloner.CloneInto(original, parent, t.position, t.rotation, true);
            return Cloner.CloneInto(original, parent, t.localPosition, t.localRotation, false);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Cloner.CloneInto(original, null, position, rotation, true);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Cloner.CloneInto(original, parent, position, rotation, true);

        static GameObject GameObjectOf(Object o) => o as GameObject ?? (o as Component)?.gameObject
            ?? throw new ArgumentException("Instantiate: not a GameObject or Component: " + o);

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Host.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = GameObjectOf(target);
            go.transform.root.gameObject.m_scene = Host.DontDestroyScene;
        }

        /// <summary>
        /// Only components on active GameObjects are gathered, so asking for GameObject or a
        /// ScriptableObject type gives an empty array in this stub, while Unity also returns active
        /// GameObjects and loaded ScriptableObject instances.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Host.AllGameObjects().Where(g => g.activeInHierarchy)
                .SelectMany(g => g.m_components.OfType<T>()).ToArray();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs in this stub; Unity also calls Awake and OnEnable on a newly
        /// created ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> m_components = new List<Component>();
        [NonSerialized] internal int m_scene;
        [NonSerialized] bool m_activeSelf = true;
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws when a tag that
        /// is not defined in the project is assigned.
        /// </summary>
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var c in components) AddComponent(c);
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            m_scene = Host.SceneForNewObjects;
            var t = new Transform { m_go = this };
            m_components.Add(t);
            if (register) Host.AddRoot(this);
        }

        public Transform transform => (Transform)m_components[0];
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.m_parent)
                    if (!t.m_go.m_activeSelf) return false;
                return !m_destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            if (!wasActive && activeInHierarchy) Host.Activate(this);
            else if (wasActive && !activeInHierarchy) Host.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                // a RectTransform takes the place of the Transform, as in Unity
                if (type == transform.GetType()) return transform;
                var rt = (Transform)Activator.CreateInstance(type, true);
                transform.MoveTo(rt);
                m_components[0] = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_go = this;
            m_components.Add(c);
            c.OnAttach();
            if (c is MonoBehaviour mb && activeInHierarchy && !Host.Building) Host.AwakeBehaviour(mb);
            return c;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type t) => m_components.FirstOrDefault(t.IsInstanceOfType);
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (var mb in m_components.OfType<MonoBehaviour>().ToList())
                received |= Host.CallMessage(mb, methodName, value, true);
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>An active GameObject by name, or by path from a root ("a/b").</summary>
        public static GameObject Find(string name)
        {
            foreach (var root in Host.Roots())
            {
                if (!root.activeInHierarchy) continue;
                if (name.Contains('/'))
                {
                    var parts = name.TrimStart('/').Split('/', 2);
                    if (root.name != parts[0]) continue;
                    var t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    continue;
                }
                var found = root.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == name);
                if (found != null) return found.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_go;

        public GameObject gameObject => m_go;
        public Transform transform => m_go?.transform;
        public string tag { get => m_go.tag; set => m_go.tag = value; }
        public override string name { get => m_go.name; set => m_go.name = value; }

        internal virtual void OnAttach() { }

        public T GetComponent<T>() => m_go.GetComponent<T>();
        public Component GetComponent(Type type) => m_go.GetComponent(type);
        public T[] GetComponents<T>() => m_go.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            void Walk(Transform t, bool first)
            {
                if (!first && !includeInactive && !t.m_go.activeSelf) return;
                result.AddRange(t.m_go.m_components.OfType<T>());
                foreach (var child in t.m_children) Walk(child, false);
            }
            Walk(transform, true);
            return result.ToArray();
        }

        /// <summary>
        /// Every ancestor is searched whether or not it is active, whereas Unity's
        /// GetComponentInParent skips inactive GameObjects unless told to include them.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.m_parent)
            {
                var c = t.m_go.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public void SendMessage(string methodName, object value = null) => m_go.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        [NonSerialized] bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && mb.m_awoken && m_go.activeInHierarchy)
                {
                    if (value) Host.EnableBehaviour(mb);
                    else Host.DisableBehaviour(mb);
                }
            }
        }

        public bool isActiveAndEnabled => m_enabled && m_go != null && m_go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_awoken, m_enableCalled, m_started, m_startQueued;

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = Host.FindMethod(GetType(), methodName, value != null);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, value != null ? new[] { value } : null);
            return Host.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine) => Host.StopCoroutines(c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Host.StopCoroutines(c => c.m_owner == this && c.m_routine == routine);
        public void StopCoroutine(string methodName) => Host.StopCoroutines(c => c.m_owner == this && c.m_methodName == methodName);

        public void Invoke(string methodName, float time) => Host.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Host.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Host.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => Host.CancelInvokes(this, methodName);
    }
}
