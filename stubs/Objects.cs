// Stand-in for Unity (not Unity): objects, components, the transform hierarchy and the frame loop,
// with only the members that the project's scripts and the start call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// There is no == overload, so a destroyed object still differs from null, whereas Unity's
    /// Object compares equal to null once destroyed.
    /// </summary>
    public class Object
    {
        public virtual string name { get; set; }

        // Removed with its children at the end of the frame.
        public static void Destroy(Object obj)
        {
            // Only GameObjects are queued, so a component passed here stays, while Unity would
            // remove that component.
            if (obj is GameObject gameObject) Host.destroyed.Add(gameObject);
        }

        // Copies the object, its components' field values and its children into the scene; a field
        // that points inside the copied tree points at the copy's counterpart.
        public static T Instantiate<T>(T original) where T : Object
        {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = Copy((GameObject)(Object)original, null, copies);
            foreach (Component component in copies.Values.OfType<Component>())
                for (Type type = component.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(component) is Object value && copies.TryGetValue(value, out Object counterpart))
                            field.SetValue(component, counterpart);
            return (T)(Object)copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (Component component in original.components.Where(c => c is not Transform))
            {
                // Every field is cloned shallowly, private unserialized ones too, while Unity's
                // Instantiate copies only serialized fields.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                // Awake waits for the next Host.Frame, while Unity calls Awake on an active copy
                // during Instantiate itself.
                if (clone is Behaviour behaviour) behaviour.awoken = behaviour.started = false;
                copy.components.Add(clone);
                copies[component] = clone;
            }
            foreach (Transform child in original.transform.children)
                Copy(child.gameObject, copy.transform, copies);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.scene.Add(this);
        }

        public Transform transform { get; }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        internal IEnumerable<GameObject> Tree() =>
            new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.Tree()));

        /// <summary>
        /// The whole name is matched; Unity's Find also accepts a path with / separators.
        /// </summary>
        public static GameObject Find(string name) => Host.Live().FirstOrDefault(g => g.name == name);

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();

        /// <summary>
        /// An undefined tag gives an empty array here, where Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Host.Live().Where(g => g.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        /// <summary>
        /// Inactive children are searched too, whereas Unity's overloads without includeInactive
        /// skip inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => gameObject.Tree().SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public class Behaviour : Component
    {
        internal bool awoken, started;
        public virtual bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs to the first yield now; `yield return null` resumes it on the next frame.
        public void StartCoroutine(IEnumerator routine)
        {
            // Any yielded value resumes it on the next frame, unlike Unity, where a yield
            // instruction such as WaitForSeconds sets the wait.
            if (routine.MoveNext()) Host.coroutines.Add((this, routine));
        }
    }

    // Children follow their parent's position and rotation (no scale).
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        // Re-links the child, keeping its local position and rotation.
        public Transform parent
        {
            get => _parent;
            // Unity's parent setter keeps the world position and rotation instead of the local
            // ones.
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : _parent.rotation.Inverse() * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : _parent.rotation.Inverse() * value;
        }

        public Vector3 forward
        {
            get => rotation * new Vector3(0f, 0f, 1f);
            set { if (value.magnitude > 0f) rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);
        public Vector3 up => rotation * Vector3.up;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
    }

    // Unity's own part, which the start calls: the scene, the frame loop and the local player.
    public static class Host
    {
        public static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly HashSet<GameObject> destroyed = new HashSet<GameObject>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> coroutines = new List<(MonoBehaviour, IEnumerator)>();

        // This machine's player: NetworkBehaviour.isLocalPlayer is true on it alone.
        public static GameObject localPlayer;

        public static void Clear()
        {
            scene.Clear();
            destroyed.Clear();
            coroutines.Clear();
            localPlayer = null;
        }

        // Takes an object and its children out of the scene, to be copied by Instantiate.
        public static void Prefab(GameObject prefab)
        {
            foreach (GameObject g in prefab.Tree()) scene.Remove(g);
        }

        internal static IEnumerable<GameObject> Live() => scene.Where(g => g.activeInHierarchy);

        internal static IEnumerable<T> LiveComponents<T>() => Live().SelectMany(g => g.components).OfType<T>();

        // One frame: Awake, Start, triggers, Update, coroutines, LateUpdate, then what was destroyed goes.
        public static void Frame()
        {
            List<Behaviour> behaviours = LiveComponents<Behaviour>().ToList();
            foreach (Behaviour b in behaviours.Where(b => !b.awoken))
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            foreach (Behaviour b in behaviours.Where(b => b.enabled && !b.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            Physics.Triggers();
            Run(behaviours, "Update");
            foreach (var (owner, routine) in coroutines.ToList())
                if (!scene.Contains(owner.gameObject) || !owner.gameObject.activeInHierarchy || !routine.MoveNext())
                    coroutines.Remove((owner, routine));
            Run(behaviours, "LateUpdate");
            foreach (GameObject g in destroyed)
            {
                foreach (GameObject part in g.Tree().ToList()) scene.Remove(part);
                g.transform.parent = null;
            }
            destroyed.Clear();
            Input.EndFrame();
        }

        static void Run(List<Behaviour> behaviours, string message)
        {
            foreach (Behaviour b in behaviours)
                if (b.enabled && b.started && b.gameObject.activeInHierarchy)
                    Send(b, message);
        }

        // Messages are found by name, private ones too; an exception is logged and the frame goes on.
        internal static void Send(Behaviour behaviour, string message, params object[] args)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
    }
}
