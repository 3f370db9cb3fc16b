// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform): headless and deterministic, driven by Engine's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object {
        public string name = "";
        internal bool destroyed;

        static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b) {
            if (Dead(a) || Dead(b)) return Dead(a) && Dead(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !Dead(o); }
        public override bool Equals(object o) { return o is Object other ? this == other : (o == null && destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static void DestroyObject(Object obj) { Engine.Destroy(obj); }
        /// <summary>
        /// This marks the root of the object's hierarchy; Unity accepts only root objects, or
        /// components on them, and logs a warning otherwise.
        /// </summary>
        public static void DontDestroyOnLoad(Object obj) {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }
        public static Object Instantiate(Object original) { return Engine.Instantiate(original); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
            return Engine.Instantiate(original, position, rotation);
        }
        public static Object FindObjectOfType(Type type) {
            foreach (GameObject go in Engine.sceneObjects) {
                if (go.destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.components) {
                    if (type.IsInstanceOfType(c) && !c.destroyed) return c;
                }
            }
            return null;
        }
        internal object CloneShallow() { return MemberwiseClone(); }
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool keepOnLoad;
        internal bool asset;
        internal bool pendingDestroy;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) {
            this.name = name;
            AddComponentInternal(new Transform());
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy {
            get {
                if (!activeSelfValue || destroyed) return false;
                Transform p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }
        public GUIText guiText { get { return GetComponent<GUIText>(); } }

        internal Component AddComponentInternal(Component c) {
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            return c;
        }
        public T AddComponent<T>() where T : Component, new() {
            T c = (T)AddComponentInternal(new T());
            Engine.ComponentAdded(c);
            return c;
        }
        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
        public Component GetComponent(Type type) {
            foreach (Component c in components) {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }
        public T[] GetComponents<T>() where T : class { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() where T : class {
            if (!activeInHierarchy) return null;
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform.children) {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return null;
        }

        public void SetActive(bool value) {
            if (activeSelfValue == value) return;
            List<GameObject> tree = transform.Tree().Select(t => t.gameObject).ToList();
            List<bool> before = tree.Select(g => g.activeInHierarchy).ToList();
            activeSelfValue = value;
            for (int i = 0; i < tree.Count; i++) {
                bool now = tree[i].activeInHierarchy;
                if (now == before[i] || tree[i].asset) continue;
                foreach (Component c in tree[i].components.ToList()) {
                    if (c is MonoBehaviour b) {
                        if (now) Engine.Activate(b); else Engine.Deactivate(b);
                    }
                }
            }
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            bool received = false;
            foreach (Component c in components.ToList()) {
                if (c is MonoBehaviour b && Engine.FindMethod(b.GetType(), methodName) != null) {
                    received = true;
                    Engine.Call(b, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
            }
        }

        /// <summary>
        /// The name is compared whole; Unity also accepts a path with '/' to search down the
        /// hierarchy, so here "Parent/Child" matches only an object that is literally named that.
        /// </summary>
        public static GameObject Find(string name) {
            foreach (GameObject go in Engine.sceneObjects) {
                if (go.name == name && go.activeInHierarchy && !go.destroyed) return go;
            }
            return null;
        }
        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) {
            foreach (GameObject go in Engine.sceneObjects) {
                if (go.tag == tag && go.activeInHierarchy && !go.destroyed) return go;
            }
            return null;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public Collider collider { get { return gameObject.GetComponent<Collider>(); } }
        public Rigidbody2D rigidbody2D { get { return gameObject.GetComponent<Rigidbody2D>(); } }
        public GUIText guiText { get { return gameObject.GetComponent<GUIText>(); } }
        public ParticleSystem particleSystem { get { return gameObject.GetComponent<ParticleSystem>(); } }
        public Renderer renderer { get { return gameObject.GetComponent<Renderer>(); } }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() where T : class { return gameObject.GetComponentInChildren<T>(); }
        public void SendMessage(string methodName, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            gameObject.SendMessage(methodName, options);
        }
    }

    public class Behaviour : Component {
        internal bool enabledValue = true;
        public bool enabled {
            get { return enabledValue; }
            set {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour b && b.awoken && gameObject.activeInHierarchy && !gameObject.asset) {
                    Engine.Call(b, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class Coroutine {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool done;
        internal int resumeFrame;
        internal float resumeTime;
        internal bool endOfFrame;
        internal Coroutine waitOn;
    }

    public class YieldInstruction { }
    public class WaitForSeconds : YieldInstruction {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class WaitForEndOfFrame : YieldInstruction { }

    public class MonoBehaviour : Behaviour {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine(string methodName) {
            return Engine.StartCoroutine(this, (IEnumerator)Engine.FindMethod(GetType(), methodName).Invoke(this, null));
        }
        public void Invoke(string methodName, float time) { Engine.Invoke(this, methodName, time); }
    }

    public class Transform : Component, IEnumerable {
        internal Vector3 localPositionValue = Vector3.zero;
        internal Quaternion localRotationValue = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal Transform parentValue;
        internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value.Normalized(); } }
        public Vector3 lossyScale {
            get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); }
        }
        public Vector3 position {
            get { return parentValue == null ? localPositionValue : parentValue.TransformPoint(localPositionValue); }
            set { localPositionValue = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }
        public Quaternion rotation {
            get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotationValue.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Transform root { get { return parentValue == null ? this : parentValue.root; } }

        public Transform parent {
            get { return parentValue; }
            set {
                Vector3 worldPosition = position;
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                if (parentValue != null) parentValue.children.Remove(this);
                parentValue = value;
                if (value != null) value.children.Add(this);
                position = worldPosition;
                rotation = worldRotation;
                localScale = value == null ? worldScale : Vector3.Unscale(worldScale, value.lossyScale);
            }
        }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 InverseTransformPoint(Vector3 p) {
            return Vector3.Unscale(Quaternion.Inverse(rotation) * (p - position), lossyScale);
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

        public Transform Find(string path) {
            Transform current = this;
            foreach (string part in path.Split('/')) {
                current = current.children.FirstOrDefault(c => c.gameObject.name == part && !c.destroyed);
                if (current == null) return null;
            }
            return current;
        }
        public Transform FindChild(string name) { return Find(name); }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        internal IEnumerable<Transform> Tree() {
            yield return this;
            foreach (Transform child in children.ToList()) {
                foreach (Transform t in child.Tree()) yield return t;
            }
        }
    }
}
