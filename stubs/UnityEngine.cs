// Stand-in for the Unity engine, which cannot run here: only the members that the plug-in calls, plus the few
// that the example host and the tests use to drive and observe it (marked "stand-in only"). Objects live in one
// list, frames are stepped by hand, colliders are plain boxes and capsules; no renderer, no mixer, no physics engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    /// <summary>
    /// Only these keys exist, numbered in order, whereas Unity numbers them otherwise (Space is 32
    /// there). A key written as a number in the settings therefore means a different key here.
    /// </summary>
    public enum KeyCode
    {
        Space, LeftControl,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        internal bool destroyed;

        static bool Alive(Object o) => o is not null && !o.destroyed;
        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Without a delay the object goes at once, while Unity waits until the end of the current
        /// frame. A destroyed component gets no OnDestroy call here, unlike in Unity; only the
        /// GameObject branch calls it.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (t > 0f) StandIn.destroys.Add((obj, Time.time + t));
            else if (obj is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else if (obj is GameObject g)
            {
                // Children go with their parent.
                foreach (GameObject x in GameObject.all.Where(x => x.transform.IsChildOf(g.transform)).ToList())
                {
                    x.destroyed = x.transform.destroyed = true;
                    x.components.ForEach(k => k.destroyed = true);
                    GameObject.all.Remove(x);
                    x.components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Call("OnDestroy"));
                }
            }
        }

        public static T[] FindObjectsOfType<T>() where T : Object
            => GameObject.all.ToList().SelectMany(g => g.components.OfType<T>()).ToArray();

        // There are no scenes to unload here.
        public static void DontDestroyOnLoad(Object obj) { }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new();
        internal readonly List<Component> components = new();

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        /// <summary>
        /// Awake runs at once, as in Unity, but this stub never calls OnEnable or Start.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            (c as MonoBehaviour)?.Call("Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing, whereas Unity hands back a Coroutine that can be stopped.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => StandIn.Start(this, routine);

        internal void Call(string method)
            => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    /// <summary>
    /// Has no scale, unlike Unity's, so TransformPoint only rotates and offsets.
    /// </summary>
    public class Transform : Component
    {
        Vector3 localPosition;
        Quaternion localRotation = Quaternion.identity;

        public Transform parent { get; private set; }

        // Kept relative to the parent, so children follow it.
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point) => position + rotation * point;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parent = newParent;
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        public bool IsChildOf(Transform t)
        {
            for (Transform x = this; x != null; x = x.parent)
                if (x == t) return true;
            return false;
        }
    }

    public class Camera : Behaviour { }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);
        public static Vector3 right => new(1f, 0f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        /// <summary>
        /// A zero normal divides by zero and gives NaN here, where Unity returns the vector
        /// unchanged.
        /// </summary>
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 normal) => v - normal * (Dot(v, normal) / normal.sqrMagnitude);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new(0f, 0f, 0f, 1f);

        static Quaternion AngleAxis(float radians, Vector3 axis)
        {
            Vector3 v = axis * MathF.Sin(radians / 2f);
            return new Quaternion(v.x, v.y, v.z, MathF.Cos(radians / 2f));
        }

        // Turns +z to the given direction: a yaw about up after a pitch about right; y stays up.
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            return AngleAxis(MathF.Atan2(f.x, f.z), Vector3.up) * AngleAxis(-MathF.Asin(Mathf.Clamp(f.y, -1f, 1f)), Vector3.right);
        }

        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Sqrt(float v) => MathF.Sqrt(v);
        public static float Exp(float v) => MathF.Exp(v);
        public static float Sin(float v) => MathF.Sin(v);
        public static float Cos(float v) => MathF.Cos(v);
    }

    public static class Random
    {
        static System.Random rng = new();

        public static void InitState(int seed) => rng = new System.Random(seed);
        public static float value => (float)rng.NextDouble();
        /// <summary>
        /// Never returns max itself, while Unity's float form includes it.
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * value;
        // The int form leaves out its max, as the callers expect.
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 v;
                do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (v.sqrMagnitude > 1f);
                return v;
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 seconds and cannot be set, unlike Unity, where 0.02 is only the default.
        /// </summary>
        public static float fixedDeltaTime => 0.02f;
        public static float timeScale { get; set; } = 1f;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new();
        public static bool GetKey(KeyCode key) => StandIn.Keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public enum LightType { Point }
    public enum LightShadows { None }

    public class Light : Behaviour
    {
        public LightType type;
        public float range, intensity;
        public Color color;
        public LightShadows shadows;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader, even for a name that no shader has, where Unity returns
        /// null.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { }
    }

    public class LineRenderer : Component
    {
        public Material material;
        public bool loop, useWorldSpace, receiveShadows;
        public int positionCount;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public Color startColor, endColor;
        public float widthMultiplier;
        public Vector3[] points = Array.Empty<Vector3>();

        public void SetPositions(Vector3[] positions) => points = (Vector3[])positions.Clone();
    }

    public enum QueryTriggerInteraction { Ignore, Collide }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public enum ForceMode { VelocityChange }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // The point itself when it is inside.
        public abstract Vector3 ClosestPoint(Vector3 point);
    }

    // Axis-aligned: the transform's rotation is not applied.
    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = transform.position + center, h = size / 2f;
            return new Vector3(Mathf.Clamp(p.x, c.x - h.x, c.x + h.x), Mathf.Clamp(p.y, c.y - h.y, c.y + h.y), Mathf.Clamp(p.z, c.z - h.z, c.z + h.z));
        }
    }

    // An upright capsule.
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float height = 2f, radius = 0.5f;

        Vector3 Top => transform.TransformPoint(center) + Vector3.up * Mathf.Max(0f, height / 2f - radius);
        Vector3 Bottom => transform.TransformPoint(center) - Vector3.up * Mathf.Max(0f, height / 2f - radius);

        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 a = Bottom, ab = Top - a;
            Vector3 q = a + ab * (ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f);
            Vector3 d = p - q;
            return d.magnitude <= radius ? p : q + d.normalized * radius;
        }

        bool Overlaps(Collider c) => Physics.Distance(c, Top, Bottom) < radius - 1e-3f;

        // Moves one axis at a time as far as it goes, so it slides along what it meets. Colliders that it already
        // overlaps, triggers and ignored ones do not stop it.
        public CollisionFlags Move(Vector3 motion)
        {
            // There is no step offset, slope limit or skin width here, so a ledge of any height
            // stops the capsule, where Unity's controller climbs ones below stepOffset.
            Vector3 mid = transform.TransformPoint(center);
            float reach = height / 2f + motion.magnitude + 0.01f;
            List<Collider> solid = Physics.Near(QueryTriggerInteraction.Ignore, mid, reach)
                .Where(c => c != this && !Physics.Ignored(this, c) && !Overlaps(c)).ToList();
            CollisionFlags flags = CollisionFlags.None;
            Vector3[] steps = { new(motion.x, 0f, 0f), new(0f, 0f, motion.z), new(0f, motion.y, 0f) };
            foreach (Vector3 step in steps)
            {
                if (step == Vector3.zero) continue;
                Vector3 start = transform.position;
                transform.position = start + step;
                if (!solid.Any(Overlaps)) continue;
                float lo = 0f, hi = 1f;
                for (int i = 0; i < 20; i++)
                {
                    float m = (lo + hi) / 2f;
                    transform.position = start + step * m;
                    if (solid.Any(Overlaps)) hi = m; else lo = m;
                }
                transform.position = start + step * lo;
                flags |= step.y < 0f ? CollisionFlags.Below : step.y > 0f ? CollisionFlags.Above : CollisionFlags.Sides;
            }
            return flags;
        }
    }

    // Holds velocities; nothing integrates them.
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 velocity, angularVelocity;

        /// <summary>
        /// Position and mode are ignored: the force is added to velocity as it is, with no spin and
        /// even when isKinematic is set. Unity also turns the body about its centre of mass and
        /// leaves kinematic bodies unmoved.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) => velocity += force;
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque;
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> ignored = new();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            // The plug-in only ever turns collisions off.
            if (!ignore) return;
            ignored.Add((a, b));
            ignored.Add((b, a));
        }

        internal static bool Ignored(Collider a, Collider b) => ignored.Contains((a, b));

        // Colliders within reach of a point, as a cheap first cut.
        internal static IEnumerable<Collider> Near(QueryTriggerInteraction q, Vector3 p, float reach)
            => GameObject.all.ToList().SelectMany(g => g.components.OfType<Collider>())
                .Where(c => (!c.isTrigger || q == QueryTriggerInteraction.Collide) && (c.ClosestPoint(p) - p).magnitude <= reach);

        // Smallest value of a convex function on [0, hi], by ternary search.
        static float Least(Func<float, float> f, float hi, out float at)
        {
            float lo = 0f;
            for (int i = 0; i < 30; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (f(m1) <= f(m2)) hi = m2; else lo = m1;
            }
            at = (lo + hi) / 2f;
            return f(at);
        }

        // Distance from the segment a-b to the collider (both convex).
        internal static float Distance(Collider c, Vector3 a, Vector3 b) => Distance(c, a, b, out _);

        static float Distance(Collider c, Vector3 a, Vector3 b, out Vector3 on)
        {
            Least(t => (Vector3.Lerp(a, b, t) - c.ClosestPoint(Vector3.Lerp(a, b, t))).magnitude, 1f, out float at);
            Vector3 p = Vector3.Lerp(a, b, at);
            on = c.ClosestPoint(p);
            return (p - on).magnitude;
        }

        static int Fill(IEnumerable<Collider> found, Collider[] results)
        {
            int n = 0;
            foreach (Collider c in found.Take(results.Length)) results[n++] = c;
            return n;
        }

        /// <summary>
        /// The layer mask is ignored here and in the two queries below, so every layer is searched,
        /// whereas Unity tests only the layers in the mask.
        /// </summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction q)
            => Fill(Near(q, position, radius), results);

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results, int layerMask, QueryTriggerInteraction q)
            => Fill(Near(q, (point0 + point1) / 2f, radius + (point1 - point0).magnitude / 2f).Where(c => Distance(c, point0, point1) <= radius), results);

        // A collider already overlapping at the start reports a zero point.
        public static int CapsuleCastNonAlloc(Vector3 point1, Vector3 point2, float radius, Vector3 direction, RaycastHit[] results,
                                              float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            int n = 0;
            Vector3 mid = (point1 + point2) / 2f + direction * (maxDistance / 2f);
            foreach (Collider c in Near(q, mid, radius + (point1 - point2).magnitude / 2f + maxDistance / 2f))
            {
                if (n == results.Length) break;
                if (Distance(c, point1, point2) <= radius)
                {
                    results[n++] = new RaycastHit { collider = c };
                    continue;
                }
                if (Least(s => Distance(c, point1 + direction * s, point2 + direction * s), maxDistance, out float closest) > radius) continue;
                // The gap shrinks until the closest spot, so the first touch lies before it.
                float lo = 0f, hi = closest;
                for (int i = 0; i < 20; i++)
                {
                    float m = (lo + hi) / 2f;
                    if (Distance(c, point1 + direction * m, point2 + direction * m) <= radius) hi = m; else lo = m;
                }
                Distance(c, point1 + direction * hi, point2 + direction * hi, out Vector3 on);
                results[n++] = new RaycastHit { collider = c, point = on };
            }
            return n;
        }
    }

    public enum AudioType { UNKNOWN, MPEG, OGGVORBIS, WAV }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        /// <summary>
        /// spatialBlend starts at 1 (fully 3D) here, while a new Unity AudioSource starts at 0
        /// (fully 2D). Pitch does not change how long a clip plays here, though in Unity it does.
        /// </summary>
        public float volume = 1f, pitch = 1f, spatialBlend = 1f;
        public bool loop, playOnAwake = true;
        float until;
        bool looping;

        // Until its clip runs out in real time, or for good while looping.
        public bool isPlaying => looping || Time.unscaledTime < until;

        /// <summary>
        /// A null clip throws here, while Unity plays nothing.
        /// </summary>
        public void Play()
        {
            looping = loop;
            until = Time.unscaledTime + clip.length;
            StandIn.Played.Add((clip, volume));
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            until = Mathf.Max(until, Time.unscaledTime + oneShot.length);
            StandIn.Played.Add((oneShot, volumeScale));
        }
    }

    // Stand-in only: what the example host and the tests use to drive and observe the engine.
    public static class StandIn
    {
        // Keys held this frame; one that was not held the frame before is pressed.
        public static readonly HashSet<KeyCode> Keys = new();
        // Every clip played, with its volume.
        public static readonly List<(AudioClip clip, float volume)> Played = new();

        internal static readonly List<(Object obj, float at)> destroys = new();
        static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new();
        static readonly Dictionary<IEnumerator, float> wake = new();
        static HashSet<KeyCode> last = new();
        static float fixedTime;

        internal static void Start(MonoBehaviour owner, IEnumerator routine)
        {
            routines.Add((owner, routine));
            Step(owner, routine);
        }

        // Runs a coroutine to its next yield; a routine whose owner is gone stops.
        static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            if (wake.TryGetValue(routine, out float at) && Time.time < at) return;
            wake.Remove(routine);
            if (!owner || !routine.MoveNext()) routines.Remove((owner, routine));
            else if (routine.Current is WaitForSeconds w) wake[routine] = Time.time + w.seconds;
        }

        static void Each(string method)
        {
            foreach (MonoBehaviour b in GameObject.all.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()))
                if (b) b.Call(method);
        }

        // One frame: time, the physics steps that fit, Update, coroutines, then delayed destroys.
        public static void Frame(float seconds = 1f / 60f)
        {
            Input.down = Keys.Except(last).ToHashSet();
            last = Keys.ToHashSet();
            Time.unscaledDeltaTime = seconds;
            Time.unscaledTime += seconds;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            for (; fixedTime + Time.fixedDeltaTime <= Time.time; fixedTime += Time.fixedDeltaTime) Each("FixedUpdate");
            Each("Update");
            foreach (var (owner, routine) in routines.ToList()) Step(owner, routine);
            foreach (var d in destroys.Where(d => d.at <= Time.time).ToList())
            {
                destroys.Remove(d);
                Object.Destroy(d.obj);
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { Success, ConnectionError, DataProcessingError }

        internal string url;
        internal AudioType type;
        internal AudioClip clip;
        public Result result { get; private set; }
        public string error { get; private set; }

        // Reads the file at the file:// address at once; a WAV's length comes from its header.
        public UnityWebRequest SendWebRequest()
        {
            byte[] data;
            try
            {
                data = File.ReadAllBytes(url.Substring("file://".Length));
            }
            catch (IOException e)
            {
                result = Result.ConnectionError;
                error = e.Message;
                return this;
            }
            // Only WAV files get a length. Any other type yields a clip of length 0, where Unity
            // decodes MPEG and Ogg Vorbis as well.
            float length = 0f;
            if (type == AudioType.WAV && !WavLength(data, out length))
            {
                result = Result.DataProcessingError;
                error = "not a WAV file";
                return this;
            }
            clip = new AudioClip { length = length };
            result = Result.Success;
            return this;
        }

        // Length in seconds: the data chunk's size over the format chunk's bytes per second.
        static bool WavLength(byte[] d, out float length)
        {
            length = 0f;
            if (d.Length < 12 || System.Text.Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(d, 8, 4) != "WAVE") return false;
            int byteRate = 0, dataSize = -1;
            for (int pos = 12; pos + 8 <= d.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(d, pos, 4);
                int size = BitConverter.ToInt32(d, pos + 4);
                if (id == "fmt " && pos + 20 <= d.Length) byteRate = BitConverter.ToInt32(d, pos + 16);
                if (id == "data") dataSize = size;
                pos += 8 + size + (size & 1);
            }
            if (byteRate <= 0 || dataSize < 0) return false;
            length = (float)dataSize / byteRate;
            return true;
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new() { url = uri, type = audioType };
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.clip;
    }
}
