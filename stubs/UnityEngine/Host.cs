// Stand-in for the Unity player loop: scene loading, Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy,
// coroutines, Invoke, deferred Destroy, Time, Input, Debug, Application, SceneManager and the attributes src/ uses.
// Host is the host-only entry point: the example and the tests drive the engine through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal const int DontDestroyScene = -1;
        const int NoScene = -2;

        static readonly List<GameObject> s_roots = new List<GameObject>();
        static readonly Dictionary<int, Action> s_scenes = new Dictionary<int, Action>();
        static readonly List<(int index, LoadSceneMode mode)> s_pendingLoads = new List<(int, LoadSceneMode)>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_startQueue = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<Object> s_destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static readonly List<Camera> Cameras = new List<Camera>();
        internal static readonly List<Animator> Animators = new List<Animator>();
        static int s_activeScene, s_buildingScene = NoScene;
        static bool s_inStartPhase;

        /// <summary>Exceptions thrown by scripts, logged and kept.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static bool Building => s_buildingScene != NoScene;
        internal static int SceneForNewObjects => Building ? s_buildingScene : s_activeScene;

        class InvokeEntry { public MonoBehaviour owner; public string method; public float time, rate; }

        // ---------------------------------------------------------------- host entry points

        /// <summary>Registers the builder of the scene with that build index.</summary>
        public static void RegisterScene(int buildIndex, Action build) => s_scenes[buildIndex] = build;

        /// <summary>The input of the next frames: the mouse button held, and keys pressed this frame.</summary>
        public static void SetInput(bool mouseHeld, params KeyCode[] keysDown) => Input.Set(mouseHeld, keysDown);

        public static void SetPersistentDataPath(string path) => Application.persistentDataPath = path;

        /// <summary>Runs one frame with this unscaled delta time.</summary>
        public static void Frame(float unscaledDeltaTime)
        {
            Time.Advance(unscaledDeltaTime);
            ProcessLoads();
            RunStarts();
            Physics.Step();
            foreach (var mb in s_behaviours.ToList())
                if (mb.m_started && mb && mb.isActiveAndEnabled) CallMessage(mb, "Update", null, false);
            foreach (var animator in Animators.ToList()) animator.Tick(Time.deltaTime);
            RunCoroutines();
            RunInvokes();
            foreach (var mb in s_behaviours.ToList())
                if (mb.m_started && mb && mb.isActiveAndEnabled) CallMessage(mb, "LateUpdate", null, false);
            ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary>Destroys every object and resets the clock, the input and the log: a fresh engine.</summary>
        public static void Reset()
        {
            foreach (var root in s_roots.ToList()) DestroyNow(root);
            s_roots.Clear(); s_scenes.Clear(); s_pendingLoads.Clear(); s_behaviours.Clear(); s_startQueue.Clear();
            s_coroutines.Clear(); s_invokes.Clear(); s_destroyQueue.Clear();
            Colliders.Clear(); Cameras.Clear(); Animators.Clear(); Physics.Reset();
            s_activeScene = 0; s_buildingScene = NoScene;
            Time.Reset(); Input.Set(false); Input.EndFrame();
            Exceptions.Clear();
        }

        // ---------------------------------------------------------------- hierarchy

        internal static void AddRoot(GameObject go) => s_roots.Add(go);
        internal static void RemoveRoot(GameObject go) => s_roots.Remove(go);
        internal static IEnumerable<GameObject> Roots() => s_roots.ToList();

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (var root in s_roots.ToList())
                foreach (var t in root.GetComponentsInChildren<Transform>(true)) yield return t.gameObject;
        }

        // ---------------------------------------------------------------- life cycle

        internal static void Activate(GameObject go)
        {
            if (Building || !go.activeSelf) return;
            foreach (var c in go.m_components.ToList())
            {
                if (!(c is MonoBehaviour mb) || !go.activeInHierarchy) continue;
                if (!mb.m_awoken) AwakeBehaviour(mb);
                else if (mb.enabled && !mb.m_enableCalled) EnableBehaviour(mb);
            }
            foreach (var child in go.transform.m_children.ToList())
                if (child.m_go.activeInHierarchy) Activate(child.m_go);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToList())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (mb.m_enableCalled) DisableBehaviour(mb);
                StopCoroutines(co => co.m_owner == mb);
            }
            foreach (var child in go.transform.m_children.ToList())
                if (child.m_go.activeSelf) Deactivate(child.m_go);
        }

        internal static void AwakeBehaviour(MonoBehaviour mb)
        {
            mb.m_awoken = true;
            s_behaviours.Add(mb);
            CallMessage(mb, "Awake", null, false);
            if (mb && mb.enabled && mb.gameObject.activeInHierarchy) EnableBehaviour(mb);
        }

        internal static void EnableBehaviour(MonoBehaviour mb)
        {
            mb.m_enableCalled = true;
            if (!mb.m_startQueued) { mb.m_startQueued = true; s_startQueue.Add(mb); }
            CallMessage(mb, "OnEnable", null, false);
        }

        internal static void DisableBehaviour(MonoBehaviour mb)
        {
            mb.m_enableCalled = false;
            CallMessage(mb, "OnDisable", null, false);
        }

        static void RunStarts()
        {
            s_inStartPhase = true;
            bool ran = true;
            while (ran)
            {
                ran = false;
                foreach (var mb in s_startQueue.ToList())
                {
                    if (!mb) { s_startQueue.Remove(mb); continue; }
                    if (!mb.isActiveAndEnabled) continue;
                    s_startQueue.Remove(mb);
                    mb.m_started = true;
                    ran = true;
                    CallMessage(mb, "Start", null, false);
                }
            }
            s_inStartPhase = false;
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!s_destroyQueue.Contains(obj)) s_destroyQueue.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (s_destroyQueue.Count > 0)
            {
                var batch = s_destroyQueue.ToList();
                s_destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        static void DestroyNow(Object o)
        {
            if (o.m_destroyed) return;
            if (o is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                var all = go.GetComponentsInChildren<Component>(true);
                foreach (var mb in all.OfType<MonoBehaviour>())
                    if (mb.m_awoken) CallMessage(mb, "OnDestroy", null, false);
                foreach (var c in all) { c.m_go.m_destroyed = true; Forget(c); }
                var t = go.transform;
                if (t.m_parent != null) t.m_parent.m_children.Remove(t); else RemoveRoot(go);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_enableCalled) DisableBehaviour(mb);
                    if (mb.m_awoken) CallMessage(mb, "OnDestroy", null, false);
                }
                c.m_go.m_components.Remove(c);
                Forget(c);
            }
            o.m_destroyed = true;
        }

        static void Forget(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour mb)
            {
                s_behaviours.Remove(mb);
                s_startQueue.Remove(mb);
                StopCoroutines(co => co.m_owner == mb);
                s_invokes.RemoveAll(i => i.owner == mb);
            }
            if (c is Collider col) Colliders.Remove(col);
            if (c is Camera cam) Cameras.Remove(cam);
            if (c is Animator an) Animators.Remove(an);
        }

        // ---------------------------------------------------------------- scenes

        internal static void LoadScene(int index, LoadSceneMode mode) => s_pendingLoads.Add((index, mode));

        static void ProcessLoads()
        {
            foreach (var (index, mode) in s_pendingLoads.ToList())
            {
                s_pendingLoads.RemoveAt(0);
                if (!s_scenes.TryGetValue(index, out var build))
                {
                    Debug.LogError("Scene with build index " + index + " couldn't be loaded: it is not registered.");
                    continue;
                }
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var root in s_roots.ToList())
                        if (root.m_scene != DontDestroyScene) DestroyNow(root);
                    s_activeScene = index;
                    Time.timeSinceLevelLoad = 0;
                }
                s_buildingScene = index;
                try { build(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { s_buildingScene = NoScene; }
                foreach (var root in s_roots.ToList())
                    if (root.m_scene == index && root.activeSelf) Activate(root);
            }
        }

        // ---------------------------------------------------------------- messages

        internal static MethodInfo FindMethod(Type type, string name, bool withArgument)
        {
            var key = (type, name, withArgument ? 1 : 0);
            if (s_methods.TryGetValue(key, out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (withArgument ? 1 : 0));
            return s_methods[key] = found;
        }

        /// <summary>Calls a script's method by name; an exception is logged and ends only this call.</summary>
        internal static bool CallMessage(MonoBehaviour mb, string name, object argument, bool allowArgument)
        {
            var m = allowArgument && argument != null ? FindMethod(mb.GetType(), name, true) ?? FindMethod(mb.GetType(), name, false)
                : FindMethod(mb.GetType(), name, false) ?? (allowArgument ? FindMethod(mb.GetType(), name, true) : null);
            if (m == null) return false;
            try { m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { argument } : null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            return true;
        }

        // ---------------------------------------------------------------- coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
            s_coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (true)
            {
                bool more;
                try { more = c.m_routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (c.m_done) return;
                if (!more) { Finish(c); return; }
                c.m_yieldFrame = s_inStartPhase ? Time.frameCount - 1 : Time.frameCount;
                c.m_wait = c.m_routine.Current;
                switch (c.m_wait)
                {
                    case WaitForSeconds w: c.m_until = Time.time + w.m_seconds; return;
                    case WaitForSecondsRealtime w: c.m_until = Time.unscaledTime + w.m_seconds; return;
                    case Coroutine other:
                        if (other.m_done) continue;
                        return;
                    case IEnumerator nested:
                        var inner = StartCoroutine(c.m_owner, nested, null);
                        if (inner == null || inner.m_done) continue;
                        c.m_wait = inner;
                        return;
                    // Any other yielded value resumes the next frame, like null. In Unity,
                    // WaitForEndOfFrame and WaitForFixedUpdate resume at their own points in the
                    // frame.
                    default: c.m_wait = null; return;
                }
            }
        }

        static void Finish(Coroutine c)
        {
            c.m_done = true;
            s_coroutines.Remove(c);
            foreach (var waiter in s_coroutines.ToList())
                if (!waiter.m_done && waiter.m_wait == c) Advance(waiter);
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var c in s_coroutines.Where(c => match(c)).ToList())
            {
                c.m_done = true;
                s_coroutines.Remove(c);
            }
        }

        static void RunCoroutines()
        {
            foreach (var c in s_coroutines.ToList())
            {
                if (c.m_done || Time.frameCount <= c.m_yieldFrame) continue;
                bool ready = c.m_wait switch
                {
                    null => true,
                    WaitForSeconds _ => Time.time >= c.m_until,
                    WaitForSecondsRealtime _ => Time.unscaledTime >= c.m_until,
                    _ => false
                };
                if (ready) Advance(c);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate) =>
            s_invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + delay, rate = rate });

        internal static void CancelInvokes(MonoBehaviour owner, string method) =>
            s_invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (var entry in s_invokes.ToList())
            {
                if (!s_invokes.Contains(entry) || Time.time < entry.time) continue;
                if (entry.rate > 0) entry.time += entry.rate; else s_invokes.Remove(entry);
                if (!CallMessage(entry.owner, entry.method, null, false))
                    Debug.LogError("Trying to Invoke method: " + entry.owner.GetType().Name + "." + entry.method + " couldn't be called.");
            }
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal bool m_done;
        internal object m_wait;
        internal int m_yieldFrame;
        internal float m_until;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSecondsRealtime(float time) { m_seconds = time; }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Here this is the sum of the unscaled steps the host gave. In Unity it is the real time
        /// since the player started, however the frames ran.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        /// <summary>
        /// Takes the given step as it is. Unity caps deltaTime at Time.maximumDeltaTime, but this
        /// stub doesn't, so a 5-second step gives deltaTime 5 at timeScale 1.
        /// </summary>
        internal static void Advance(float unscaled)
        {
            frameCount++;
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * timeScale;
            unscaledTime += unscaled;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = timeSinceLevelLoad = 0;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    /// <summary>
    /// Only these few keys exist here, with their own numeric values; Unity's KeyCode lists every
    /// key, with other numbers.
    /// </summary>
    public enum KeyCode { None, Space, A, B, N, O, Q, Y }

    public static class Input
    {
        static bool s_mouse, s_previousMouse;
        static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();

        internal static void Set(bool mouse, params KeyCode[] keys)
        {
            s_mouse = mouse;
            foreach (var k in keys) s_keysDown.Add(k);
        }

        internal static void EndFrame()
        {
            s_previousMouse = s_mouse;
            s_keysDown.Clear();
        }

        /// <summary>
        /// Only button 0 is tracked, so any other button reads false; Unity reports the right and
        /// middle buttons too.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && s_mouse;
        public static bool GetMouseButtonDown(int button) => button == 0 && s_mouse && !s_previousMouse;
        public static bool GetKeyDown(KeyCode key) => s_keysDown.Contains(key);
    }

    public static class Debug
    {
        /// <summary>Where log lines go (host-only); the level stands first.</summary>
        public static Action<string> Output = Console.WriteLine;

        /// <summary>
        /// Log lines go only to Output, prefixed with their level, and there is no overload taking
        /// a context object as Unity has.
        /// </summary>
        public static void Log(object message) => Output?.Invoke("[Log] " + message);
        public static void LogWarning(object message) => Output?.Invoke("[Warning] " + message);
        public static void LogError(object message) => Output?.Invoke("[Error] " + message);

        public static void LogException(Exception exception)
        {
            // Also keeps the exception in Host.Exceptions, which Unity's Debug.LogException does
            // not do.
            Host.Exceptions.Add(exception);
            Output?.Invoke("[Exception] " + exception);
        }
    }

    public static class Application
    {
        /// <summary>
        /// Setting this changes no timing here, since frames run only when the host calls
        /// Host.Frame; in Unity it paces the frame rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// A fixed folder under LocalApplicationData unless the host sets another. Unity derives
        /// this path from the platform and the project's company and product names.
        /// </summary>
        public static string persistentDataPath { get; internal set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RopeRace");
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 here, whereas Unity's Screen gives the real size of the screen or
        /// window.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// The header text is dropped here; Unity's HeaderAttribute keeps it in its header field for
    /// the Inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    /// <summary>
    /// min and max are dropped here; Unity's RangeAttribute keeps them in its min and max fields
    /// for the Inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        /// <summary>Loads at the next frame, as Unity does.</summary>
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Host.LoadScene(sceneBuildIndex, mode);
    }
}
