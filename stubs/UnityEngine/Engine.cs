// Stand-in for the Unity engine: the frame loop, script messages, coroutines, time, input, the
// application, the screen, PlayerPrefs and the debug log. Own code, written from the game's
// callers. Engine is the host's side: the example and the tests build a scene, load it, feed
// input and run frames through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Where Debug output and the stand-ins' lines go.</summary>
        public static TextWriter Out = Console.Out;
        public static bool QuitRequested { get; internal set; }
        public static int Frame { get; private set; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Routine> routines = new List<Routine>();
        static bool loaded;
        static float fixedAccumulator;

        internal static void Register(GameObject go) { objects.Add(go); }

        /// <summary>The scene's objects, active or not, in the order they were made.</summary>
        public static IEnumerable<GameObject> SceneObjects { get { return objects.Where(InScene).ToArray(); } }

        /// <summary>Forgets every object and all engine state, for a new scene.</summary>
        public static void Reset()
        {
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
                if (b.awoken && b.enabled && b.gameObject.activeInHierarchy) Safe(() => Send(b, "OnDisable"));
            foreach (GameObject go in objects) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            objects.Clear();
            components.Clear();
            version++;
            destroyQueue.Clear();
            routines.Clear();
            loaded = false;
            QuitRequested = false;
            Frame = 0;
            fixedAccumulator = 0;
            Time.Reset();
            Input.Reset();
            DG.Tweening.Core.TweenManager.Reset();
            Physics2D.Reset();
            PlayerPrefs.Reset();
        }

        static void Safe(Action a) { try { a(); } catch (Exception) { } }

        /// <summary>Marks a hierarchy as an asset: it takes no part in the scene, only Instantiate copies it.</summary>
        public static GameObject Prefab(GameObject go)
        {
            foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) t.gameObject.isAsset = true;
            version++;
            return go;
        }

        /// <summary>Awake and OnEnable for every active object of the scene, before any Start.</summary>
        public static void LoadScene()
        {
            loaded = true;
            foreach (Component c in components.ToArray())
                if (InScene(c.gameObject) && c.gameObject.activeInHierarchy) Activate(c);
        }

        internal static bool InScene(GameObject go) { return !go.isAsset && !go.destroyed; }

        static int version;
        static readonly Dictionary<Type, KeyValuePair<int, object>> liveCache = new Dictionary<Type, KeyValuePair<int, object>>();

        /// <summary>The scene's live components of a kind, in the order they were made; a new list whenever one is added or destroyed.</summary>
        internal static List<T> Live<T>() where T : Component
        {
            if (liveCache.TryGetValue(typeof(T), out KeyValuePair<int, object> cached) && cached.Key == version) return (List<T>)cached.Value;
            var list = new List<T>();
            foreach (Component c in components)
                if (c is T t && !c.destroyed && InScene(c.gameObject)) list.Add(t);
            liveCache[typeof(T)] = new KeyValuePair<int, object>(version, list);
            return list;
        }

        /// <summary>Registers a component; Instantiate wakes the copies once their fields are set.</summary>
        internal static void Adopt(Component c)
        {
            components.Add(c);
            version++;
        }

        internal static void ComponentAdded(Component c)
        {
            Adopt(c);
            if (loaded && InScene(c.gameObject) && c.gameObject.activeInHierarchy) Activate(c);
        }

        static void Activate(Component c)
        {
            c.OnActivated(true);
            if (c is MonoBehaviour b)
            {
                if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
                if (b.enabled && !b.destroyed) Send(b, "OnEnable");
            }
        }

        /// <summary>The components of root and of its descendants that are active themselves, whatever root's own state.</summary>
        static void Subtree(Transform t, List<Component> found, bool root = true)
        {
            if (!root && !t.gameObject.activeSelfValue) return;
            found.AddRange(t.gameObject.components);
            foreach (Transform child in t.children.ToArray()) Subtree(child, found, false);
        }

        internal static void HierarchyActivated(GameObject root, bool active)
        {
            if (!loaded || !InScene(root)) return;
            var found = new List<Component>();
            Subtree(root.transform, found);
            foreach (Component c in found)
            {
                if (active) Activate(c);
                else
                {
                    c.OnActivated(false);
                    if (c is MonoBehaviour b && b.awoken && b.enabled) Send(b, "OnDisable");
                }
            }
        }

        internal static void BehaviourEnabled(Behaviour behaviour, bool enabled)
        {
            if (!enabled) behaviour.OnActivated(false);
            if (behaviour is MonoBehaviour b && loaded && b.awoken && InScene(b.gameObject) && b.gameObject.activeInHierarchy)
                Send(b, enabled ? "OnEnable" : "OnDisable");
        }

        internal static void QueueDestroy(Object obj) { if (obj) destroyQueue.Add(obj); }

        /// <summary>
        /// Neither this nor Reset ever sends OnDestroy, only OnDisable, unlike Unity, which calls
        /// OnDestroy on each destroyed script that had been awake.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) HierarchyActivated(go, false);
                go.transform.SetParent(null, false);
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    t.gameObject.destroyed = true;
                    foreach (Component c in t.gameObject.components) c.destroyed = true;
                    objects.Remove(t.gameObject);
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour b && b.awoken && b.enabled && c.gameObject.activeInHierarchy) Send(b, "OnDisable");
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
            components.RemoveAll(x => x.destroyed);
            version++;
        }

        static bool Runs(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        /// <summary>One frame of dt seconds: input, fixed steps with physics, Start, Update,
        /// coroutines, tweens, animators, LateUpdate, then the frame's destroys.</summary>
        public static void Step(float dt)
        {
            Frame++;
            Input.BeginFrame();
            Time.BeginFrame(dt);
            StartPending();
            fixedAccumulator += Time.deltaTime;
            // There is no cap on catch-up: a long dt runs as many fixed steps as it holds, where
            // Unity limits them through Time.maximumDeltaTime.
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.AdvanceFixed();
                Time.inFixedStep = true;
                foreach (MonoBehaviour b in Live<MonoBehaviour>()) if (b.started && Runs(b)) Send(b, "FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
                Time.inFixedStep = false;
            }
            StartPending();
            foreach (MonoBehaviour b in Live<MonoBehaviour>()) if (b.started && Runs(b)) Send(b, "Update");
            RunRoutines();
            DG.Tweening.Core.TweenManager.Update(Time.deltaTime, Time.unscaledDeltaTime);
            foreach (Animator a in Live<Animator>()) a.Advance(Time.deltaTime);
            foreach (MonoBehaviour b in Live<MonoBehaviour>()) if (b.started && Runs(b)) Send(b, "LateUpdate");
            foreach (Object obj in destroyQueue.ToArray()) DestroyNow(obj);
            destroyQueue.Clear();
        }

        static void StartPending()
        {
            foreach (MonoBehaviour b in Live<MonoBehaviour>())
                if (!b.started && b.awoken && Runs(b)) { b.started = true; Send(b, "Start"); }
        }

        /// <summary>OnApplicationQuit for every script, then `quit`; the host stops after this frame.</summary>
        internal static void Quit()
        {
            if (QuitRequested) return;
            foreach (MonoBehaviour b in Live<MonoBehaviour>()) if (b.awoken) Send(b, "OnApplicationQuit");
            Log("quit");
            QuitRequested = true;
        }

        internal static void Log(object message) { Out.WriteLine(message); }

        #region Messages
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                         .Where(m => m.Name == message && m.GetParameters().Length <= 1)
                         .OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
            methods[(type, message)] = found;
            return found;
        }

        /// <summary>Calls the method of that name, whatever its access, with the argument when it takes one.</summary>
        internal static bool Send(MonoBehaviour target, string message, object argument = null)
        {
            MethodInfo m = Find(target.GetType(), message);
            if (m == null) return false;
            object[] args = m.GetParameters().Length == 0 ? null : new[] { argument };
            try
            {
                object result = m.Invoke(target, args);
                if (result is IEnumerator routine) StartCoroutine(target, routine);
            }
            catch (TargetInvocationException e)
            {
                // The script's own exception is rethrown, so one failing message ends the whole
                // Step and skips the scripts after it; Unity logs it and goes on with the frame.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }

        /// <summary>Sends a message to every script on the object, as SendMessage does.</summary>
        internal static void SendToObject(GameObject go, string message, object argument = null)
        {
            if (!InScene(go) || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed) Send(b, message, argument);
        }
        #endregion

        #region Coroutines
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public int startFrame;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            var r = new Routine { owner = owner, body = body, startFrame = Frame };
            if (body.MoveNext()) routines.Add(r);
            return new Coroutine();
        }

        static void RunRoutines()
        {
            foreach (Routine r in routines.ToArray())
            {
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) { routines.Remove(r); continue; }
                if (r.startFrame == Frame || !Ready(r.body.Current)) continue;
                if (!r.body.MoveNext()) routines.Remove(r);
            }
        }

        static bool Ready(object wait)
        {
            if (wait is WaitForSeconds w)
            {
                // The end time is set only the first time, so yielding the same WaitForSeconds
                // instance again does not wait in this stub, unlike Unity, which waits its seconds
                // on each yield.
                if (w.until < 0) w.until = Time.time + w.seconds;
                return Time.time >= w.until - 1e-5f;
            }
            if (wait is WWW www) return www.Wait();
            // Any other value, a Coroutine included, lets the routine go on at its next pass;
            // Unity instead waits for a yielded Coroutine to finish.
            return true;
        }
        #endregion
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float until = -1;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time { get { return inFixedStep ? fixedTime : frameTime; } }
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : frameDelta; } }
        /// <summary>
        /// Not smoothed in this stub: it is the last frame's scaled delta, where Unity gives a
        /// smoothed average.
        /// </summary>
        public static float smoothDeltaTime { get { return frameDelta; } }
        public static float fixedDeltaTime = 0.02f;
        static float fixedTime;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }

        /// <summary>0 stops scaled time, fixed steps and physics.</summary>
        public static float timeScale = 1;

        static float frameTime, frameDelta;
        internal static bool inFixedStep;

        internal static void BeginFrame(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            frameDelta = dt * timeScale;
            frameTime += frameDelta;
        }

        internal static void AdvanceFixed() { fixedTime += fixedDeltaTime; }

        internal static void Reset()
        {
            frameTime = frameDelta = 0;
            fixedTime = unscaledTime = unscaledDeltaTime = 0;
            fixedDeltaTime = 0.02f;
            timeScale = 1;
            inFixedStep = false;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>Fed by the host one frame at a time: what is queued before a frame holds for that frame.</summary>
    public static class Input
    {
        static readonly Queue<Touch?> touches = new Queue<Touch?>();
        static readonly Queue<KeyCode> keys = new Queue<KeyCode>();
        static Touch? current;
        static KeyCode currentKey;

        /// <summary>
        /// At most one touch at a time, as the host feeds it, where Unity reports every finger on
        /// the screen.
        /// </summary>
        public static int touchCount { get { return current.HasValue ? 1 : 0; } }
        public static Touch GetTouch(int index)
        {
            if (index != 0 || !current.HasValue) throw new ArgumentException("Index out of bounds.");
            return current.Value;
        }
        /// <summary>
        /// Only the one key dequeued for this frame can be down, while Unity reports each key
        /// pressed in the frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return currentKey == key && key != KeyCode.None; }

        /// <summary>Queues a touch phase at a screen point (pixels) for the next free frame.</summary>
        public static void Feed(TouchPhase phase, Vector2 screenPoint)
        {
            touches.Enqueue(new Touch { phase = phase, position = screenPoint });
        }

        /// <summary>Queues a key press for the next frame.</summary>
        public static void FeedKey(KeyCode key) { keys.Enqueue(key); }

        public static bool Pending { get { return touches.Count > 0 || keys.Count > 0; } }

        internal static void BeginFrame()
        {
            current = touches.Count > 0 ? touches.Dequeue() : null;
            currentKey = keys.Count > 0 ? keys.Dequeue() : KeyCode.None;
        }

        internal static void Reset()
        {
            touches.Clear();
            keys.Clear();
            current = null;
            currentKey = KeyCode.None;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed, writable sizes in this stub; in Unity they report the real screen or window.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
    }

    public enum RuntimePlatform { Android = 11, IPhonePlayer = 8 }

    public static class Application
    {
        /// <summary>The platform the game is made for.</summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool runInBackground;
        public static int targetFrameRate = -1;

        public static void Quit() { Engine.Quit(); }
        /// <summary>
        /// Only writes the address to the output, where Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Engine.Log("open: " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.Log(message); }
        /// <summary>
        /// A warning goes to the same writer as Log with no mark of its level, and DrawRay draws
        /// nothing; Unity keeps warnings apart and draws the ray in the Scene view.
        /// </summary>
        public static void LogWarning(object message) { Engine.Log(message); }
        public static void DrawRay(Vector3 start, Vector3 direction, Color color) { }
    }

    /// <summary>Ints and floats kept in one file that the host names, read at first use and written by Save.</summary>
    public static class PlayerPrefs
    {
        public static string path = "playerprefs.txt";
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, string>();
                    if (File.Exists(path))
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0) values[line.Substring(0, eq)] = line.Substring(eq + 1);
                        }
                }
                return values;
            }
        }

        internal static void Reset() { values = null; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue;
        }
        public static float GetFloat(string key, float defaultValue = 0)
        {
            return Values.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
        }
        public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }
        /// <summary>
        /// Only this writes the file; quitting does not, unlike Unity, which also saves the
        /// preferences when the application quits.
        /// </summary>
        public static void Save()
        {
            File.WriteAllLines(path, Values.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }
    }
}
