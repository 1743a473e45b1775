// Stand-in for Unity's engine (UnityEngine and its Events, SceneManagement, UI and Rendering namespaces):
// objects, components and their messages, a frame loop, transforms, vector math, box colliders and ray tests.
// Rendering, sound and a physics simulation are not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// Only null converts to false here; in Unity a destroyed object does too.
        /// </summary>
        public static implicit operator bool(Object o) => o != null;

        public static T FindObjectOfType<T>() where T : Object => Engine.Components<T>().FirstOrDefault();

        public override string ToString() => name + " (" + GetType().Name + ")";
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        private bool active = true;
        public int layer;

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        internal bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            Engine.objects.Add(this);
            AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { name = name, gameObject = this };
            if (component is Transform added)
            {
                components.Remove(transform);
                transform = added;
            }
            components.Add(component);
            (component as Behaviour)?.Refresh();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            active = value;
            foreach (Behaviour behaviour in Engine.all.OfType<Behaviour>().ToArray())
            {
                behaviour.Refresh();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        private bool awoken;
        private bool live;
        internal bool hasStarted;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                Refresh();
            }
        }

        internal bool isActiveAndEnabled => isEnabled && gameObject.activeInHierarchy;

        internal void Refresh()
        {
            if (!awoken && gameObject.activeInHierarchy)
            {
                awoken = true;
                Call("Awake");
            }
            if (live != isActiveAndEnabled)
            {
                live = isActiveAndEnabled;
                Call(live ? "OnEnable" : "OnDisable");
            }
        }

        internal void Call(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null)
            {
                Engine.Safely(() => method.Invoke(this, null));
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<IEnumerator> coroutines = new();

        public static void print(object message) => Console.Error.WriteLine(message);

        /// <summary>
        /// The yielded value is ignored and each running routine resumes once per frame, while
        /// Unity waits out yield instructions such as WaitForSeconds; this also returns nothing
        /// where Unity returns a Coroutine.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                coroutines.Add(routine);
            }
        }

        public void StopCoroutine(IEnumerator routine) => coroutines.Remove(routine);
    }

    // The host's part: Unity's player loop, run one frame a call, and a fresh scene for each build.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();

        internal static IEnumerable<Component> all => objects.SelectMany(o => o.components);

        internal static IEnumerable<T> Components<T>() => all.Where(c => c.gameObject.activeInHierarchy).OfType<T>();

        internal static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.GetBaseException());
            }
        }

        public static void Reset()
        {
            objects.Clear();
            Time.frameCount = 0;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Application.hasQuit = false;
            SceneManager.requestedScene = -1;
            InputSystem.InputSystem.Reset();
        }

        /// <summary>
        /// One call is one frame with exactly one FixedUpdate, where Unity runs FixedUpdate zero or
        /// more times a frame by elapsed time.
        /// </summary>
        public static void Frame()
        {
            Time.frameCount++;
            foreach (MonoBehaviour behaviour in Components<MonoBehaviour>().ToArray())
            {
                if (behaviour.isActiveAndEnabled && !behaviour.hasStarted)
                {
                    behaviour.hasStarted = true;
                    behaviour.Call("Start");
                }
            }
            Send("FixedUpdate");
            Send("Update");
            foreach (MonoBehaviour behaviour in Components<MonoBehaviour>().ToArray())
            {
                foreach (IEnumerator routine in behaviour.coroutines.ToArray())
                {
                    if (behaviour.coroutines.Contains(routine))
                    {
                        Safely(() =>
                        {
                            if (!routine.MoveNext())
                            {
                                behaviour.coroutines.Remove(routine);
                            }
                        });
                    }
                }
            }
            Send("LateUpdate");
        }

        private static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in Components<MonoBehaviour>().ToArray())
            {
                if (behaviour.isActiveAndEnabled)
                {
                    behaviour.Call(message);
                }
            }
        }
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            // Parent scale is ignored both ways here, unlike Unity, where a parent's scale also
            // scales its children's positions.
            get => parent ? parent.position + parent.rotation * localPosition : localPosition;
            set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
        }

        public Quaternion rotation
        {
            get => parent ? parent.rotation * localRotation : localRotation;
            set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
        }

        public Vector3 localEulerAngles
        {
            set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent = newParent;
            position = worldPosition;
            rotation = worldRotation;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        /// <summary>
        /// Width and height come from sizeDelta alone and there is no position; in Unity rect also
        /// depends on the anchors and pivot.
        /// </summary>
        public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };
    }

    public struct Rect
    {
        public float width;
        public float height;
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => Vector3.Lerp(a, b, t);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public override string ToString() => $"({x:F1}, {y:F1})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z = 0)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// A zero vector gives NaN components here; Unity returns the zero vector when the
        /// magnitude is tiny.
        /// </summary>
        public Vector3 normalized => this / magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        /// <summary>
        /// Exact comparison here; Unity's == treats vectors closer than about 1e-5 as equal.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Math.Clamp(t, 0, 1));
        public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

        public override bool Equals(object other) => other is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        private Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);

        private static Quaternion Axis(float x, float y, float z, float degrees)
        {
            float half = degrees * Mathf.Deg2Rad / 2;
            float sin = MathF.Sin(half);
            return new Quaternion(x * sin, y * sin, z * sin, MathF.Cos(half));
        }

        public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float sign = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -1 : 1;
            Quaternion q = new Quaternion(a.x + (sign * b.x - a.x) * t, a.y + (sign * b.y - a.y) * t, a.z + (sign * b.z - a.z) * t, a.w + (sign * b.w - a.w) * t);
            float length = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = 180 / MathF.PI;
        public const float Deg2Rad = MathF.PI / 180;
        public const float Infinity = float.PositiveInfinity;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
        public static float InverseLerp(float a, float b, float value) => a == b ? 0 : Math.Clamp((value - a) / (b - a), 0, 1);
        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Tan(float f) => MathF.Tan(f);
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        private readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public float Evaluate(float time)
        {
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time < keys[i].time)
                {
                    Keyframe a = keys[i - 1];
                    Keyframe b = keys[i];
                    float span = b.time - a.time;
                    float s = (time - a.time) / span;
                    return (2 * s * s * s - 3 * s * s + 1) * a.value + (s * s * s - 2 * s * s + s) * span * a.outTangent
                        + (3 * s * s - 2 * s * s * s) * b.value + (s * s * s - s * s) * span * b.inTangent;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public struct Color
    {
    }

    public struct LayerMask
    {
        public int value;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new();

        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Renderer : Component
    {
        private Material[] shared = new Material[0];

        public Material[] materials
        {
            // Returns a copy of the array holding the same Material objects, so a change to one
            // reaches every holder; Unity's materials gives the renderer its own instances
            // instead.
            get => (Material[])shared.Clone();
            set => shared = (Material[])value.Clone();
        }
    }

    public class Camera : Component
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;

        public float aspect => (float)Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            Vector3 direction = transform.rotation * new Vector3((position.x / Screen.width * 2 - 1) * tan * aspect, (position.y / Screen.height * 2 - 1) * tan, 1);
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
        public float distance;

        /// <summary>
        /// Only a Rigidbody on the collider's own object counts; in Unity it is the collider's
        /// attached body, which can be on a parent.
        /// </summary>
        public Rigidbody rigidbody => collider ? collider.GetComponent<Rigidbody>() : null;
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            Vector3 r = worldPoint - transform.position;
            Vector3 w = angularVelocity;
            return velocity + new Vector3(w.y * r.z - w.z * r.y, w.z * r.x - w.x * r.z, w.x * r.y - w.y * r.x);
        }
    }

    // Casts test the box colliders of active objects whose layer is in the mask, as axis-aligned boxes;
    // a collider that holds the cast's start is passed over, as Unity does.
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, Vector3.zero, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        /// <summary>
        /// Targets are grown by the axis-aligned bounds of the rotated box rather than swept
        /// against the box itself, so a rotated box can report a hit earlier than Unity does.
        /// </summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance, int layerMask)
        {
            Vector3 a = orientation * new Vector3(halfExtents.x, 0, 0);
            Vector3 b = orientation * new Vector3(0, halfExtents.y, 0);
            Vector3 c = orientation * new Vector3(0, 0, halfExtents.z);
            Vector3 bounds = new Vector3(Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x), Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y), Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z));
            return Cast(center, bounds, direction, out hitInfo, maxDistance, layerMask);
        }

        private static bool Cast(Vector3 origin, Vector3 inflate, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            direction = direction.normalized;
            hitInfo = new RaycastHit { distance = maxDistance };
            foreach (BoxCollider box in Engine.Components<BoxCollider>())
            {
                if ((layerMask & (1 << box.gameObject.layer)) == 0)
                {
                    continue;
                }
                Vector3 half = box.size / 2 + inflate;
                float enter = float.NegativeInfinity;
                float exit = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float near = (box.transform.position[i] - half[i] - origin[i]) / direction[i];
                    float far = (box.transform.position[i] + half[i] - origin[i]) / direction[i];
                    enter = Math.Max(enter, Math.Min(near, far));
                    exit = Math.Min(exit, Math.Max(near, far));
                }
                if (enter >= 0 && enter <= exit && enter <= hitInfo.distance)
                {
                    hitInfo = new RaycastHit { collider = box, point = origin + direction * enter, distance = enter };
                }
            }
            return hitInfo.collider;
        }
    }

    public static class Time
    {
        /// <summary>
        /// These stay at 0.02 seconds unless set; Unity measures deltaTime and unscaledDeltaTime
        /// each frame.
        /// </summary>
        public static float deltaTime = 0.02f;
        public static float unscaledDeltaTime = 0.02f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount;
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Application
    {
        public static bool hasQuit;

        /// <summary>
        /// Only raises the flag that Program's read loop checks; Unity closes the player.
        /// </summary>
        public static void Quit() => hasQuit = true;
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height) { }
    }

    public class HideInInspector : Attribute { }

    public class SerializeField : Attribute { }

    public class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr) { }
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        private readonly List<Action> listeners = new();

        public void AddListener(Action call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (Action listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static int requestedScene = -1;

        /// <summary>
        /// Only records the index and logs it; Unity loads the scene.
        /// </summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            requestedScene = sceneBuildIndex;
            Console.Error.WriteLine("LOADING SCENE " + sceneBuildIndex);
        }
    }
}

namespace UnityEngine.UI
{
    // The scripts import this namespace and use none of its types; across assemblies a namespace exists only where it holds a type.
    internal class Placeholder { }
}

namespace UnityEngine.Rendering
{
    // The scripts import this namespace and use none of its types; across assemblies a namespace exists only where it holds a type.
    internal class Placeholder { }
}
