// Stand-in for Unity's engine (UnityEngine): a plain replacement with only what src/, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static GameObject Instantiate(GameObject original) =>
            Instantiate(original, original.transform.position, original.transform.rotation);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copies = new Dictionary<object, object>();
            GameObject copy = Copy(original, null, copies);
            foreach (Component component in copies.Values.OfType<Component>())
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(component) is object value && copies.TryGetValue(value, out object mapped))
                            field.SetValue(component, mapped);
            // The copy is always activated here; Unity's Instantiate keeps the original's active
            // state, so an inactive prefab gives an inactive copy.
            copy.SetActive(true);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent, Dictionary<object, object> copies)
        {
            var copy = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            copy.transform.SetParent(parent);
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.localScale = original.transform.localScale;
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (Component component in original.components.Skip(1))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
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
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();
        public string name;
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; private set; } = true;
        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            all.Add(this);
        }

        /// <summary>
        /// Only sets a flag here; Unity also calls OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            all.Where(o => o.tag == tag && o.activeInHierarchy).ToArray();

        internal static List<T> Active<T>() =>
            all.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToList();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        internal bool started;
    }

    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour { }

    public class Transform : Component
    {
        internal Transform parent;
        internal readonly List<Transform> children = new();
        Vector3 localPosition;
        public Quaternion rotation;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            // World position is the parent's position plus the local offset, ignoring parent
            // rotation and scale, which Unity's Transform applies.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Vector3 forward
        {
            get
            {
                Vector3 angles = rotation.eulerAngles * (MathF.PI / 180);
                return new Vector3(MathF.Cos(angles.x) * MathF.Sin(angles.y), -MathF.Sin(angles.x), MathF.Cos(angles.x) * MathF.Cos(angles.y));
            }
        }

        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            position = world;
        }

        public Transform GetChild(int index) => children[index];

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
    }

    public enum ForceMode { Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity;
        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>
        /// The mode is ignored and velocity changes at once, even on a kinematic body; Unity
        /// divides an Impulse by mass, applies it in the physics step and ignores forces on
        /// kinematic bodies.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) => velocity += force;
    }

    /// <summary>
    /// Unity's Collider is abstract; here it acts as an axis-aligned box the size of its
    /// transform's scale.
    /// </summary>
    public class Collider : Component
    {
        internal Vector3 min => transform.position - transform.localScale / 2;
        internal Vector3 max => transform.position + transform.localScale / 2;
    }

    public class Animator : Behaviour
    {
        Dictionary<string, bool> bools;

        public void SetBool(string name, bool value) => (bools ??= new())[name] = value;
        public bool GetBool(string name) => bools != null && bools.TryGetValue(name, out bool value) && value;
        /// <summary>
        /// Play does nothing in this stub; Unity's Animator switches to the named state.
        /// </summary>
        public void Play(string stateName) { }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static Vector3 ClampMagnitude(Vector3 vector, float maxLength) =>
            vector.magnitude > maxLength ? vector.normalized * maxLength : vector;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) =>
            Distance(current, target) <= maxDistanceDelta ? target : current + (target - current).normalized * maxDistanceDelta;

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public Vector3 eulerAngles;

        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };

        public static Quaternion LookRotation(Vector3 forward) =>
            Euler(-MathF.Asin(forward.normalized.y) * 180 / MathF.PI, MathF.Atan2(forward.x, forward.z) * 180 / MathF.PI, 0);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 here; Unity's deltaTime is each frame's measured duration.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float fixedDeltaTime = 0.02f;
    }

    public enum CursorLockMode { Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public enum KeyCode { F, Space }

    public struct LayerMask
    {
        public int value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public Rigidbody rigidbody;
    }

    public static class Physics
    {
        static IEnumerable<Collider> Colliders(LayerMask mask) =>
            GameObject.Active<Collider>().Where(c => (mask.value & (1 << c.gameObject.layer)) != 0);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float nearest = maxDistance;
            foreach (Collider collider in Colliders(layerMask))
            {
                float enter = float.NegativeInfinity, exit = nearest;
                int axis = 0;
                for (int i = 0; i < 3; i++)
                {
                    float t1 = (collider.min[i] - origin[i]) / d[i], t2 = (collider.max[i] - origin[i]) / d[i];
                    if (Math.Min(t1, t2) > enter) (enter, axis) = (Math.Min(t1, t2), i);
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                if (enter < 0 || enter > exit) continue;
                nearest = enter;
                float side = -Math.Sign(d[axis]);
                hitInfo = new RaycastHit
                {
                    point = origin + d * enter,
                    normal = new Vector3(axis == 0 ? side : 0, axis == 1 ? side : 0, axis == 2 ? side : 0),
                    rigidbody = collider.GetComponent<Rigidbody>()
                };
            }
            return nearest < maxDistance;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, LayerMask layerMask) =>
            Colliders(layerMask).Where(c => Vector3.Distance(position, new Vector3(
                Math.Clamp(position.x, c.min.x, c.max.x), Math.Clamp(position.y, c.min.y, c.max.y),
                Math.Clamp(position.z, c.min.z, c.max.z))) <= radius).ToArray();
    }

    public static class Input
    {
        static HashSet<string> held = new(), previous = new();

        internal static void Hold(IEnumerable<string> names) => (previous, held) = (held, new HashSet<string>(names));

        static bool Down(string name) => held.Contains(name) && !previous.Contains(name);
        static bool Up(string name) => !held.Contains(name) && previous.Contains(name);

        public static bool GetKeyDown(KeyCode key) => Down(key.ToString());
        public static bool GetButtonDown(string buttonName) => Down(buttonName);
        public static bool GetButtonUp(string buttonName) => Up(buttonName);
        public static bool GetButton(string buttonName) => held.Contains(buttonName);
        public static bool GetMouseButtonDown(int button) => Down("Mouse" + button);
        public static bool GetMouseButtonUp(int button) => Up("Mouse" + button);
        public static bool GetMouseButton(int button) => held.Contains("Mouse" + button);
    }

    // The engine's player loop: the host calls Frame once a frame, with the keys and buttons held in it.
    public static class Engine
    {
        public static void NewScene()
        {
            GameObject.all.Clear();
            Input.Hold(new string[0]);
            Input.Hold(new string[0]);
        }

        public static void Frame(IEnumerable<string> held)
        {
            Input.Hold(held);
            // Awake and OnEnable are never called in this stub, unlike Unity.
            foreach (MonoBehaviour behaviour in GameObject.Active<MonoBehaviour>())
            {
                if (!behaviour.started && behaviour.enabled)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            // Exactly one FixedUpdate runs per frame here; Unity may run it zero or several times
            // in a frame.
            Call("FixedUpdate");
            // Bodies move by velocity with no gravity or collision response, both of which Unity's
            // physics applies.
            foreach (Rigidbody body in GameObject.Active<Rigidbody>().Where(b => !b.isKinematic))
                body.position += body.velocity * Time.fixedDeltaTime;
            Call("Update");
            Call("LateUpdate");
        }

        static void Call(string method)
        {
            foreach (MonoBehaviour behaviour in GameObject.Active<MonoBehaviour>())
                if (behaviour.started && behaviour.enabled) Call(behaviour, method);
        }

        static void Call(MonoBehaviour behaviour, string method) =>
            behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(behaviour, null);
    }
}
