// Stand-in for the Unity engine (UnityEngine): only the members that Lockout Three calls, with plain behaviour.
// There is no renderer and no physics engine: the host's part moves the objects and delivers the engine's messages.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 right => new(1, 0, 0);
        public static Vector3 forward => new(0, 0, 1);
        public float magnitude => MathF.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude > 0 ? this / magnitude : zero;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => a * -1;
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => a * (1 / f);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public record struct Quaternion(float x, float y, float z, float w)
    {
        static Quaternion Axis(float degrees, Vector3 axis)
        {
            var half = degrees * MathF.PI / 360;
            var v = axis * MathF.Sin(half);
            return new(v.x, v.y, v.z, MathF.Cos(half));
        }

        // Unity's order: around z, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => Axis(y, Vector3.up) * Axis(x, Vector3.right) * Axis(z, Vector3.forward);
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);

        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            return Euler(-MathF.Asin(f.y) * 180 / MathF.PI, MathF.Atan2(f.x, f.z) * 180 / MathF.PI, 0);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public record struct Color(float r, float g, float b, float a = 1)
    {
        public static Color white => new(1, 1, 1);
    }

    public static class Mathf
    {
        public static float Sin(float f) => MathF.Sin(f);
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Sign(float f) => f >= 0 ? 1 : -1;
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Clamp01(float f) => Math.Clamp(f, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Time
    {
        /// <summary>
        /// Both steps are fixed at 0.02 s, and time moves only when code adds to it; Unity measures
        /// deltaTime and advances time itself each frame.
        /// </summary>
        public static float time, deltaTime = 0.02f, fixedDeltaTime = 0.02f;
    }

    public enum KeyCode { Space, A, D, S, W }

    public static class Input
    {
        // Set by the host's part: the keys held, and the keys pressed this frame.
        public static readonly HashSet<KeyCode> Held = new(), Pressed = new();
        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }

    public static class LayerMask
    {
        static readonly string[] Names = { "Default", "Dynamic", "Default_NoGraph", "Default_BlockGraph", "EnemyDamagable", "EnemyDead", "ProjectileBlocker", "PlayerMover", "PlayerSynced" };
        public static int NameToLayer(string name) => Array.IndexOf(Names, name);
        /// <summary>
        /// Sums the bits, so a repeated name counts twice and an unknown name shifts by -1; Unity
        /// ORs the bits and skips unknown names.
        /// </summary>
        public static int GetMask(params string[] names) => names.Sum(n => 1 << NameToLayer(n));
    }

    public static class Physics
    {
        // The level's ground is the flat plane y = 0.
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            origin.y >= 0 && origin.y + direction.normalized.y * maxDistance <= 0;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public class Object
    {
        public IntPtr Pointer;
        public Object(IntPtr pointer) => Pointer = pointer;

        /// <summary>
        /// Copies only the name, layer, local placement and children, with no components; Unity's
        /// Instantiate clones every component too.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { layer = original.layer };
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localEulerAngles = original.transform.localEulerAngles;
            foreach (var child in original.transform.children.ToArray())
                Instantiate(child.gameObject, copy.transform);
            return copy;
        }

        public static void Destroy(GameObject obj)
        {
            // Only this object leaves All, and at once; Unity destroys its children with it, at
            // the end of the frame.
            GameObject.All.Remove(obj);
            obj.SetActive(false);
        }

        public static T[] FindObjectsOfType<T>() => GameObject.All.Where(g => g.activeSelf).SelectMany(g => g.components).OfType<T>().ToArray();
        public static T FindObjectOfType<T>() => FindObjectsOfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        // The live objects, in the order they were made.
        public static readonly List<GameObject> All = new();
        public string name;
        public int layer;
        public bool activeSelf = true;
        public readonly Transform transform;
        internal readonly List<Component> components = new();

        public GameObject(string name) : base(IntPtr.Zero)
        {
            this.name = name;
            transform = new Transform(IntPtr.Zero) { gameObject = this };
            All.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// No Awake or OnEnable runs here, unlike Unity, which calls Awake as the component is
        /// added.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, IntPtr.Zero);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// The Transform is not among the components, so GetComponent&lt;Transform&gt;() gives null
        /// here, unlike Unity.
        /// </summary>
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Inactive children are searched too; Unity's default leaves them out.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();
        public T GetComponentInParent<T>() where T : class => GetComponent<T>() ?? transform.parent?.gameObject.GetComponentInParent<T>();

        // Calls the named method on each component that has it, as the engine delivers Start, Update and the like.
        public void SendMessage(string methodName, object value = null)
        {
            // A component without the method is passed over silently, whereas Unity's default logs
            // an error when nothing receives the message.
            foreach (var c in components.ToArray())
                c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(c, value == null ? null : new[] { value });
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Component(IntPtr pointer) : base(pointer) { }
        public Transform transform => gameObject.transform;
        public string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() where T : class => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public Behaviour(IntPtr pointer) : base(pointer) { }
    }

    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour(IntPtr pointer) : base(pointer) { }

        // Runs the coroutine through at once; its waits move the clock on.
        public void StartCoroutine(IEnumerator routine)
        {
            // The whole coroutine runs before this returns, unlike Unity, which runs it to its
            // first yield and resumes it in later frames.
            while (routine.MoveNext())
                Time.time += routine.Current is WaitForSeconds wait ? wait.seconds : Time.deltaTime;
        }
    }

    public class WaitForSeconds
    {
        public readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform : Component
    {
        public Vector3 localPosition, localEulerAngles, localScale = Vector3.one;
        internal readonly List<Transform> children = new();
        Transform m_Parent;
        public Transform(IntPtr pointer) : base(pointer) { }

        public Transform parent
        {
            get => m_Parent;
            set
            {
                var (pos, euler) = (position, eulerAngles);
                m_Parent?.children.Remove(this);
                m_Parent = value;
                value?.children.Add(this);
                (position, eulerAngles) = (pos, euler);
            }
        }

        public Vector3 position
        {
            get => m_Parent == null ? localPosition : m_Parent.position + m_Parent.rotation * localPosition;
            set => localPosition = m_Parent == null ? value : Inverse(m_Parent.rotation) * (value - m_Parent.position);
        }

        // Angles add up along the parents, which holds for the turns about one axis that the levels use.
        public Vector3 eulerAngles
        {
            get => m_Parent == null ? localEulerAngles : m_Parent.eulerAngles + localEulerAngles;
            set => localEulerAngles = m_Parent == null ? value : value - m_Parent.eulerAngles;
        }

        public Quaternion rotation => Quaternion.Euler(eulerAngles);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
    }

    public enum ForceMode { Force, Acceleration, Impulse }

    // A body of mass 1: forces change its velocity; the host's part moves it.
    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity, centerOfMass;
        public float angularDrag;
        public Rigidbody(IntPtr pointer) : base(pointer) { }

        static Vector3 Change(Vector3 force, ForceMode mode) =>
            mode is ForceMode.Force or ForceMode.Acceleration ? force * Time.fixedDeltaTime : force;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += Change(force, mode);
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => angularVelocity += Change(torque, mode);

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            var away = transform.position - (explosionPosition - Vector3.up * upwardsModifier);
            var distance = (transform.position - explosionPosition).magnitude;
            if (distance <= explosionRadius)
                AddForce(away.normalized * explosionForce * (1 - distance / explosionRadius));
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public Collider(IntPtr pointer) : base(pointer) { }
    }

    public class BoxCollider : Collider
    {
        public BoxCollider(IntPtr pointer) : base(pointer) { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Renderer(IntPtr pointer) : base(pointer) { }
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
    }

    public class Collision
    {
        public ContactPoint[] contacts;
    }

    public class RuntimeAnimatorController { }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public Animator(IntPtr pointer) : base(pointer) { }
        /// <summary>
        /// Does nothing here; Unity switches the animator to the named state.
        /// </summary>
        public void Play(string stateName) { }
    }
}
