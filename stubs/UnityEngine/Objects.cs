// Plain stand-in for the Unity engine, not Unity's code: scene objects, components and
// transforms, as far as the game's scripts call them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Object {
        internal bool m_destroyed;

        public virtual string name { get; set; }

        /// <summary>Null and destroyed objects both read as null, as in Unity.</summary>
        public static implicit operator bool(Object obj) { return !IsNull(obj); }
        public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return base.Equals(other); }
        public override int GetHashCode() { return base.GetHashCode(); }
        private static bool IsNull(Object obj) { return ReferenceEquals(obj, null) || obj.m_destroyed; }

        public static T Instantiate<T>(T original) where T : Object {
            var source = original as GameObject;
            // Works only on a GameObject. A component passed here gives a null source and a
            // NullReferenceException, while Unity clones the component's whole object and returns
            // the copied component.
            return Instantiate(original, source.transform.position, source.transform.rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
            // MemberwiseClone copies each field as it stands, so a component field pointing at an
            // object inside the template still points there after cloning. Unity's Instantiate
            // redirects such references to the matching copies.
            var clone = Copy(original as GameObject, parent);
            clone.name += "(Clone)";
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (var component in clone.GetComponentsInChildren<Component>()) {
                component.m_awoken = true;
                EngineHost.Call(component, "Awake");
            }
            return clone as T;
        }

        private static GameObject Copy(GameObject source, Transform parent) {
            var copy = new GameObject(source.name) { layer = source.layer, m_activeSelf = source.m_activeSelf };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            foreach (var component in source.m_components) {
                var duplicate = (Component)component.MemberwiseClone();
                duplicate.m_awoken = duplicate.m_started = false;
                copy.Attach(duplicate);
            }
            foreach (var child in source.transform.m_children) {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }

        /// <summary>The object goes at the end of the frame.</summary>
        public static void Destroy(Object obj) { EngineHost.s_destroyed.Add(obj); }

        /// <summary>Nothing to do: there is one scene.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void Kill() { m_destroyed = true; }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class GameObject : Object {
        internal List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;

        public int layer;
        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { m_gameObject = this };
            EngineHost.s_objects.Add(this);
        }

        public bool activeInHierarchy {
            get { return m_activeSelf && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only sets the flag and runs no OnEnable or OnDisable, which Unity calls when an object's
        /// active state changes.
        /// </summary>
        public void SetActive(bool value) { m_activeSelf = value; }

        public T AddComponent<T>() where T : Component, new() {
            var component = new T();
            Attach(component);
            return component;
        }

        internal void Attach(Component component) {
            component.m_gameObject = this;
            m_components.Add(component);
            EngineHost.s_components.Add(component);
        }

        /// <summary>
        /// The Transform is never added to m_components, so GetComponent&lt;Transform&gt;() gives
        /// null here, while Unity returns the object's transform.
        /// </summary>
        public T GetComponent<T>() { return m_components.OfType<T>().FirstOrDefault(); }

        /// <summary>This object's and its descendants' components, active objects only.</summary>
        public T[] GetComponentsInChildren<T>() {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found) {
            if (activeInHierarchy) {
                found.AddRange(m_components.OfType<T>());
                foreach (var child in transform.m_children) {
                    child.gameObject.Collect(found);
                }
            }
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            bool received = false;
            foreach (var component in activeInHierarchy ? m_components.ToArray() : new Component[0]) {
                var method = EngineHost.Method(component.GetType(), methodName);
                if (method != null) {
                    method.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
                    received = true;
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name) {
            return EngineHost.s_objects.Find(each => each.name == name && each.activeInHierarchy);
        }

        internal override void Kill() {
            base.Kill();
            transform.m_destroyed = true;
            foreach (var component in m_components.ToArray()) {
                component.Kill();
            }
            foreach (var child in transform.m_children.ToArray()) {
                child.gameObject.Kill();
            }
            transform.SetParent(null, false);
            EngineHost.s_objects.Remove(this);
        }
    }

    public class Component : Object {
        internal GameObject m_gameObject;
        internal bool m_awoken;
        internal bool m_started;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }

        public void SendMessage(string methodName, object value, SendMessageOptions options) {
            m_gameObject.SendMessage(methodName, value, options);
        }

        internal override void Kill() {
            base.Kill();
            m_gameObject.m_components.Remove(this);
            EngineHost.s_components.Remove(this);
        }
    }

    public class Behaviour : Component {
        /// <summary>
        /// A plain property: changing it runs no OnEnable or OnDisable, which Unity would call.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour {
        /// <summary>Runs the routine to its first yield at once; the host resumes it frame by frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) {
            var coroutine = new Coroutine { m_owner = this, m_routine = routine };
            EngineHost.s_coroutines.Add(coroutine);
            EngineHost.Resume(coroutine);
            return coroutine;
        }

        public void Invoke(string methodName, float time) {
            EngineHost.s_invokes.Add((this, methodName, Time.time + time));
        }
    }

    public class ScriptableObject : Object {
        /// <summary>
        /// Only constructs the object; Unity's CreateInstance also runs the new object's Awake and
        /// OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
    }

    /// <summary>Position and rotation through the parent chain; there is no scale.</summary>
    public class Transform : Component {
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position {
            get { return m_parent == null ? localPosition : m_parent.position + m_parent.rotation * localPosition; }
            set { localPosition = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position); }
        }

        public Quaternion rotation {
            get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Transform parent { get { return m_parent; } }

        public void SetParent(Transform parent, bool worldPositionStays) {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent?.m_children.Add(this);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }
        public Transform FindChild(string name) { return m_children.Find(child => child.name == name); }

        public Vector3 TransformVector(Vector3 vector) { return rotation * vector; }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
    }

    public class YieldInstruction { }

    public class Coroutine : YieldInstruction {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal object m_wait;
        internal int m_frame;
        internal float m_since;
        internal bool m_done;
    }

    public class WaitForSeconds : YieldInstruction {
        internal float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    /// <summary>Resumes on the next frame.</summary>
    public class WaitForEndOfFrame : YieldInstruction { }

    public class WaitUntil : YieldInstruction {
        internal System.Func<bool> m_predicate;
        public WaitUntil(System.Func<bool> predicate) { m_predicate = predicate; }
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class SerializeField : System.Attribute { }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class HeaderAttribute : System.Attribute {
        public HeaderAttribute(string header) { }
    }
}
