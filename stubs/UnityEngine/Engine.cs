// Stand-in for the Unity engine's player loop, level loading, time, input, randomness, logging
// and Application: one static, deterministic, headless engine that the host drives frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public static class Engine {
        internal static List<GameObject> sceneObjects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<GameObject> built = new List<GameObject>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static List<Object> destroyQueue = new List<Object>();
        static Dictionary<int, Action> levels = new Dictionary<int, Action>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool building, loading;
        static int pendingLevel = -1;
        internal static float frameTime, fixedTime;
        public static bool quitRequested;
        public static List<Exception> exceptions = new List<Exception>();
        public static List<string> log = new List<string>();
        public static Dictionary<string, int> layers = new Dictionary<string, int>();
        public const float FrameSeconds = 1f / 60f;

        public static void Reset(int seed = 1) {
            foreach (GameObject go in sceneObjects) {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            sceneObjects.Clear(); behaviours.Clear(); built.Clear(); coroutines.Clear(); invokes.Clear();
            destroyQueue.Clear(); levels.Clear(); exceptions.Clear(); log.Clear(); layers.Clear();
            pendingLevel = -1; quitRequested = false; building = loading = false;
            frameTime = fixedTime = 0;
            Time.Reset();
            Input.Reset();
            Random.rng = new System.Random(seed);
            Application.loadedLevel = 0;
            AudioListener.current = 1;
            AudioSource.lastPlayedClip = null;
            PreviewLabs.PlayerPrefs.Reload();
            FB.ResetState();
            GA.events.Clear();
        }

        public static IEnumerable<GameObject> SceneObjects() { return sceneObjects.Where(g => !g.destroyed).ToList(); }

        public static void RegisterLevel(int level, Action builder) { levels[level] = builder; }

        public static void LoadLevel(int level) { LoadLevelNow(level, false); }

        static void LoadLevelNow(int level, bool notify) {
            foreach (GameObject go in sceneObjects.ToList()) {
                if (go.transform.parent == null && !go.keepOnLoad) DestroyNow(go);
            }
            Application.loadedLevel = level;
            built.Clear();
            building = loading = true;
            try { levels[level](); } finally { building = loading = false; }
            foreach (GameObject go in built.ToList()) {
                if (go.asset || !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToList()) {
                    if (c is MonoBehaviour b) Activate(b);
                }
            }
            built.Clear();
            if (notify) {
                foreach (MonoBehaviour b in behaviours.ToList()) {
                    if (Live(b)) Call(b, "OnLevelWasLoaded", level);
                }
            }
        }

        /// <summary>Turns a built object tree into a prefab: out of the scene, never updated.</summary>
        public static T Prefab<T>(T obj) where T : Object {
            GameObject go = obj as GameObject ?? (obj as Component).gameObject;
            if (go.transform.parent != null) go.transform.parent = null;
            foreach (Transform t in go.transform.Tree()) {
                t.gameObject.asset = true;
                sceneObjects.Remove(t.gameObject);
                foreach (Component c in t.gameObject.components) {
                    if (c is MonoBehaviour b) behaviours.Remove(b);
                }
            }
            return obj;
        }

        internal static void Register(GameObject go) {
            sceneObjects.Add(go);
            if (loading) built.Add(go);
        }

        internal static void ComponentAdded(Component c) {
            if (c is MonoBehaviour b) {
                behaviours.Add(b);
                if (!building && b.gameObject.activeInHierarchy && !b.gameObject.asset) Activate(b);
            }
        }

        internal static void Activate(MonoBehaviour b) {
            if (b.destroyed) return;
            if (!b.awoken) {
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void Deactivate(MonoBehaviour b) {
            if (b.awoken && b.enabled) Call(b, "OnDisable");
            StopCoroutines(b);
        }

        static bool Live(MonoBehaviour b) {
            GameObject go = b.gameObject;
            return !b.destroyed && b.awoken && b.enabledValue && !go.asset && !go.pendingDestroy && go.activeInHierarchy;
        }

        internal static void Destroy(Object obj) {
            if (obj is null) return;
            if (obj is GameObject go) {
                if (go.asset) { go.destroyed = true; return; }
                foreach (Transform t in go.transform.Tree()) t.gameObject.pendingDestroy = true;
                destroyQueue.Add(go);
            } else if (obj is Component) {
                destroyQueue.Add(obj);
            } else {
                obj.destroyed = true;
            }
        }

        static void DestroyNow(Object obj) {
            if (obj.destroyed) return;
            if (obj is GameObject go) {
                foreach (Transform t in go.transform.Tree().ToList()) {
                    foreach (Component c in t.gameObject.components.ToList()) DestroyComponent(c);
                    t.gameObject.destroyed = true;
                    sceneObjects.Remove(t.gameObject);
                }
                if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
            } else if (obj is Component c) {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
        }

        static void DestroyComponent(Component c) {
            if (c is MonoBehaviour b) {
                if (b.awoken && b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
                if (b.awoken) Call(b, "OnDestroy");
                StopCoroutines(b);
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        internal static Object Instantiate(Object original, Vector3? position = null, Quaternion? rotation = null) {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<GameObject> clones = new List<GameObject>();
            bool wasBuilding = building;
            building = true;
            foreach (Transform t in source.transform.Tree()) {
                GameObject src = t.gameObject;
                GameObject copy = new GameObject(src.name);
                copy.tag = src.tag;
                copy.layer = src.layer;
                copy.activeSelfValue = src.activeSelfValue;
                copy.transform.localPositionValue = t.localPositionValue;
                copy.transform.localRotationValue = t.localRotationValue;
                copy.transform.localScale = t.localScale;
                if (t != source.transform) {
                    Transform parent = (Transform)map[t.parentValue];
                    copy.transform.parentValue = parent;
                    parent.children.Add(copy.transform);
                }
                map[src] = copy;
                map[t] = copy.transform;
                foreach (Component c in src.components.Skip(1)) {
                    Component cc = c is MonoBehaviour
                        ? (Component)Activator.CreateInstance(c.GetType(), true)
                        : (Component)c.CloneShallow();
                    copy.AddComponentInternal(cc);
                    map[c] = cc;
                }
                clones.Add(copy);
            }
            foreach (KeyValuePair<Object, Object> pair in map.ToList()) {
                if (pair.Key is MonoBehaviour from) CopyFields(from, (MonoBehaviour)pair.Value, map);
            }
            building = wasBuilding;
            GameObject root = clones[0];
            root.name = source.name + "(Clone)";
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            foreach (GameObject copy in clones) {
                foreach (Component c in copy.components) {
                    if (c is MonoBehaviour b) behaviours.Add(b);
                }
            }
            if (!building) {
                foreach (GameObject copy in clones) {
                    if (!copy.activeInHierarchy) continue;
                    foreach (Component c in copy.components.ToList()) {
                        if (c is MonoBehaviour b) Activate(b);
                    }
                }
            }
            return map[original];
        }

        static void CopyFields(MonoBehaviour from, MonoBehaviour to, Dictionary<Object, Object> map) {
            to.enabledValue = from.enabledValue;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        /// <summary>
        /// Other reference values, such as instances of serializable classes or dictionaries, come
        /// back unchanged, so the clone shares them with the original. Unity copies serializable
        /// class fields by value when instantiating. Only arrays and generic lists are rebuilt
        /// here.
        /// </summary>
        static object Remap(object value, Dictionary<Object, Object> map) {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array) {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType) {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }

        internal static MethodInfo FindMethod(Type type, string name) {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType) {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            }
            methods[(type, name)] = found;
            return found;
        }

        internal static object Call(MonoBehaviour b, string name, object arg = null) {
            MethodInfo m = FindMethod(b.GetType(), name);
            if (m == null) return null;
            try {
                return m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
            } catch (TargetInvocationException e) {
                Report(e.InnerException);
                return null;
            }
        }

        static void Report(Exception e) {
            exceptions.Add(e);
            Console.WriteLine("Exception: " + e);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            Coroutine co = new Coroutine { routine = routine, owner = owner };
            if (routine == null) { co.done = true; return co; }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        static void Step(Coroutine co) {
            co.endOfFrame = false;
            co.waitOn = null;
            co.resumeTime = 0;
            bool more;
            try {
                more = co.routine.MoveNext();
            } catch (Exception e) {
                Report(e);
                more = false;
            }
            if (!more) {
                co.done = true;
                return;
            }
            object current = co.routine.Current;
            co.resumeFrame = Time.frameCount + 1;
            if (current is WaitForSeconds wait) co.resumeTime = Time.time + wait.seconds;
            else if (current is WaitForEndOfFrame) co.endOfFrame = true;
            else if (current is Coroutine nested) co.waitOn = nested;
        }

        internal static void StopCoroutines(MonoBehaviour owner) {
            foreach (Coroutine co in coroutines) {
                if (co.owner == (object)owner) co.done = true;
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay) {
            invokes.Add((owner, method, Time.time + delay));
        }

        static bool OwnerRuns(Coroutine co) {
            return !co.done && !co.owner.destroyed && co.owner.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Each frame adds a fixed 1/60 s, scaled by timeScale, to game time, and
        /// realtimeSinceStartup also grows by exactly 1/60 s rather than by wall-clock time as in
        /// Unity. A timeScale of 0.5, for example, gives deltaTime 1/120 s while
        /// realtimeSinceStartup still moves 1/60 s.
        /// </summary>
        public static void Frame() {
            Time.frameCount++;
            Time.realtimeSinceStartup += FrameSeconds;
            float dt = FrameSeconds * Time.timeScale;
            frameTime += dt;
            Input.BeginFrame();

            while (fixedTime + Time.fixedDeltaTime <= frameTime + 1e-5f) {
                fixedTime += Time.fixedDeltaTime;
                Time.time = fixedTime;
                Time.deltaTime = Time.fixedDeltaTime;
                foreach (MonoBehaviour b in behaviours.ToList()) {
                    if (Live(b) && b.started) Call(b, "FixedUpdate");
                }
                Physics2D.Step(Time.fixedDeltaTime);
            }
            Time.time = frameTime;
            Time.deltaTime = dt;

            foreach (MonoBehaviour b in behaviours.ToList()) {
                if (Live(b) && !b.started) {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine) StartCoroutine(b, routine);
                }
            }
            foreach (MonoBehaviour b in behaviours.Where(b => Live(b) && b.started).ToList()) {
                if (Live(b)) Call(b, "Update");
            }
            foreach (var invoke in invokes.ToList()) {
                if (invoke.time <= Time.time + 1e-5f) {
                    invokes.Remove(invoke);
                    if (!invoke.owner.destroyed) Call(invoke.owner, invoke.method);
                }
            }
            foreach (Coroutine co in coroutines.ToList()) {
                if (!OwnerRuns(co) || co.endOfFrame || Time.frameCount < co.resumeFrame) continue;
                if (Time.time + 1e-5f < co.resumeTime) continue;
                if (co.waitOn != null && !co.waitOn.done) continue;
                Step(co);
            }
            foreach (MonoBehaviour b in behaviours.ToList()) {
                if (Live(b) && b.started) Call(b, "LateUpdate");
            }

            foreach (Coroutine co in coroutines.ToList()) {
                if (co.endOfFrame && OwnerRuns(co)) Step(co);
            }
            coroutines.RemoveAll(co => co.done || co.owner.destroyed);
            foreach (Object obj in destroyQueue.ToList()) DestroyNow(obj);
            destroyQueue.Clear();
            if (pendingLevel >= 0) {
                int level = pendingLevel;
                pendingLevel = -1;
                LoadLevelNow(level, true);
            }
        }

        public static void Run(float seconds) {
            int frames = (int)Math.Round(seconds / FrameSeconds);
            for (int i = 0; i < frames && !quitRequested; i++) Frame();
        }

        internal static void RequestLevel(int level) { pendingLevel = level; }
    }

    public static class Time {
        public static float time, deltaTime, realtimeSinceStartup;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount;
        internal static void Reset() {
            time = deltaTime = realtimeSinceStartup = 0;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public enum KeyCode {
        None, Backspace, Tab, Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Mouse0
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch {
        public int fingerId;
        public Vector2 position, rawPosition, deltaPosition;
        public float deltaTime;
        public int tapCount;
        public TouchPhase phase;
    }

    public static class Input {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static List<(int frame, Action apply)> queued = new List<(int, Action)>();
        static List<Touch> frameTouches = new List<Touch>();
        static bool mouseDown;
        static Vector2 lastTouchPosition;

        public static Touch[] touches { get { return frameTouches.ToArray(); } }

        internal static void Reset() {
            held.Clear(); down.Clear(); up.Clear(); queued.Clear(); frameTouches.Clear();
            mouseDown = false;
        }

        internal static void BeginFrame() {
            down.Clear(); up.Clear(); frameTouches.Clear();
            mouseDown = false;
            foreach (var q in queued.ToList()) {
                if (q.frame <= Time.frameCount) {
                    queued.Remove(q);
                    q.apply();
                }
            }
        }

        static void Queue(int framesAhead, Action apply) { queued.Add((Time.frameCount + framesAhead, apply)); }

        public static KeyCode ParseKey(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

        public static void QueueKeyDown(KeyCode key, int framesAhead = 1) { Queue(framesAhead, () => { down.Add(key); held.Add(key); }); }
        public static void QueueKeyUp(KeyCode key, int framesAhead = 1) { Queue(framesAhead, () => { up.Add(key); held.Remove(key); }); }
        /// <summary>A key pressed for two frames, so that at least one fixed step sees it held.</summary>
        public static void QueueKeyPress(KeyCode key) { QueueKeyDown(key, 1); QueueKeyUp(key, 3); }
        public static void QueueMouseClick() { Queue(1, () => mouseDown = true); }

        public static void QueueTouch(TouchPhase phase, Vector2 position) {
            Queue(1, () => {
                Touch t = new Touch { fingerId = 0, phase = phase, position = position, rawPosition = position, deltaTime = Engine.FrameSeconds };
                if (phase != TouchPhase.Began) t.deltaPosition = position - lastTouchPosition;
                if (phase == TouchPhase.Ended) t.tapCount = 1;
                lastTouchPosition = position;
                frameTouches.Add(t);
            });
        }

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKeyDown(string name) { return down.Contains(ParseKey(name)); }
        /// <summary>
        /// Only button 0 can report true, and only in a frame where a QueueMouseClick has been
        /// applied. Buttons 1 and 2 always give false, unlike Unity, which reads the real mouse.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        /// <summary>
        /// Only "Horizontal" is recognised; any other name gives 0. The value also jumps straight
        /// between -1, 0 and 1 from the arrow keys, with none of the sensitivity or gravity
        /// smoothing that Unity's configured axes apply.
        /// </summary>
        public static float GetAxis(string axis) {
            if (axis != "Horizontal") return 0;
            return (held.Contains(KeyCode.RightArrow) ? 1 : 0) - (held.Contains(KeyCode.LeftArrow) ? 1 : 0);
        }
    }

    public static class Screen {
        /// <summary>
        /// These are fixed values that nothing in the engine changes, whereas Unity reports the
        /// actual window size.
        /// </summary>
        public static int width = 960, height = 540;
        public static float dpi = 0;
    }

    public static class Random {
        internal static System.Random rng = new System.Random(1);
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        /// <summary>
        /// NextDouble is below 1, so max itself is never returned, while Unity's float Range
        /// includes max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
    }

    public static class Debug {
        static void Write(string kind, object message) {
            string line = kind + message;
            Engine.log.Add(line);
            Console.WriteLine(line);
        }
        public static void Log(object message) { Write("Log: ", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
    }

    public static class Application {
        public static string persistentDataPath = ".";
        public static int targetFrameRate;
        public static int loadedLevel { get; internal set; }
        public static void LoadLevel(int level) { Engine.RequestLevel(level); }
        /// <summary>
        /// Only prints the URL, while Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        /// <summary>
        /// Only sets a flag that Engine.Run checks between frames. The current frame finishes, and
        /// direct calls to Engine.Frame still run afterwards.
        /// </summary>
        public static void Quit() {
            Console.WriteLine("Quit");
            Engine.quitRequested = true;
        }
        /// <summary>
        /// Writes a new Texture2D sized to the screen times the factor, not a rendered frame. It is
        /// written at once, whereas Unity saves the captured image after rendering.
        /// </summary>
        public static void CaptureScreenshot(string path, int superSize = 1) {
            int factor = Math.Max(1, superSize);
            Texture2D shot = new Texture2D(Screen.width * factor, Screen.height * factor);
            File.WriteAllBytes(path, shot.EncodeToPNG());
            Console.WriteLine("Screenshot: " + path);
        }
    }
}
