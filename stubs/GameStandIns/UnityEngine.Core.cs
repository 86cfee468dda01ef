// Stand-in for UnityEngine (the engine, which cannot be had here): objects, components, the
// frame loop (Awake, Start, Update, LateUpdate, OnGUI, coroutines, Destroy, OnDestroy), time,
// input and screen. Plain: only what the mod and the host call. EngineLoop is the host's handle
// on the loop that Unity's player runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        private int id = ++nextId;
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => id;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => id;

        internal Object CloneObject()
        {
            var copy = (Object)MemberwiseClone();
            copy.id = ++nextId;
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // The original is cast to GameObject, so passing a component throws
            // InvalidCastException here, unlike Unity, which clones the component's GameObject and
            // returns the matching component.
            var copy = ((GameObject)(Object)original).Clone(null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            if (copy.activeInHierarchy) copy.AwakeAll();
            return (T)(Object)copy;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!(obj is null)) EngineLoop.pendingDestroy.Add((obj, Time.time + t));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// Inactive GameObjects are searched too, unlike Unity, whose default GetComponentInParent
        /// finds components only on active GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            if (coroutine.Advance()) EngineLoop.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;

        internal bool Advance()
        {
            if (!routine.MoveNext()) return false;
            resumeAt = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component
    {
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Each transform keeps its own world position with no local position, so moving a parent
        /// leaves its children where they are, unlike Unity.
        /// </summary>
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 eulerAngles => rotation.eulerAngles;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            // With worldPositionStays false the child is put exactly on the parent's position, as
            // if its local position were zero; Unity keeps the child's local position instead.
            if (!worldPositionStays && newParent != null) position = newParent.position;
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parent)
                if (ReferenceEquals(t, other)) return true;
            return false;
        }
    }

    public enum PrimitiveType { Capsule }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public Transform transform { get; private set; }
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            EngineLoop.objects.Add(this);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<Collider>();
            go.AddComponent<MeshRenderer>();
            return go;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            if (component is ParticleSystem) AddComponent<ParticleSystemRenderer>();
            if (activeInHierarchy && component is MonoBehaviour behaviour) EngineLoop.Awake(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return new T[0];
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }

        /// <summary>
        /// Only the flag changes, and activating runs Awake; OnEnable and OnDisable are never
        /// called here, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            if (activeInHierarchy) AwakeAll();
        }

        internal void AwakeAll()
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList()) EngineLoop.Awake(behaviour);
            foreach (var child in transform.children.ToList())
                if (child.gameObject.activeInHierarchy) child.gameObject.AwakeAll();
        }

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(parent == null ? name + "(Clone)" : name) { active = active };
            copy.transform.rotation = transform.rotation;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            copy.transform.SetParent(parent, true);
            foreach (var component in components.Where(c => !(c is Transform)))
            {
                // MemberwiseClone copies fields as they are, so a reference to an object in the
                // original hierarchy still points there, unlike Unity's Instantiate, which remaps
                // such references to the copies.
                var clone = (Component)component.CloneObject();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour) behaviour.awoken = behaviour.started = false;
                copy.components.Add(clone);
            }
            foreach (var child in transform.children) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    /// <summary>The host's handle on the engine's frame loop (Unity's player runs it in the game).</summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object target, float at)> pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds of game time.</summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (var b in live.Where(b => !b.started)) { b.started = true; Send(b, "Start"); }
            foreach (var b in live) Send(b, "Update");
            foreach (var c in coroutines.ToList())
            {
                // A coroutine stops only when its owner is destroyed; Unity also stops it when the
                // owner's GameObject is deactivated.
                if (c.owner == null) coroutines.Remove(c);
                else if (Time.time >= c.resumeAt && !c.Advance()) coroutines.Remove(c);
            }
            foreach (var b in live) Send(b, "LateUpdate");
            GUI.BeginFrame();
            // OnGUI is sent once per frame, unlike Unity, which calls it at least twice a frame,
            // for layout and for repaint.
            foreach (var b in live) Send(b, "OnGUI");
            GUI.EndFrame();
            Input.Clear();
            foreach (var entry in pendingDestroy.Where(e => e.at <= Time.time).ToList())
            {
                pendingDestroy.Remove(entry);
                DestroyNow(entry.target);
            }
        }

        /// <summary>Destroys every object (OnDestroy runs) and sets game time back to zero.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) DestroyNow(go);
            coroutines.Clear();
            pendingDestroy.Clear();
            AssetBundle.loaded.Clear();
            Time.time = 0f;
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            if (behaviour.awoken) return;
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        private static void DestroyNow(Object target)
        {
            if (target.destroyed) return;
            if (target is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var component in go.components.ToList()) DestroyNow(component);
                objects.Remove(go);
            }
            else if (target is Component component)
            {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour behaviour && behaviour.awoken) Send(behaviour, "OnDestroy");
            }
            target.destroyed = true;
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            if (behaviour.destroyed || !behaviour.enabled) return;
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = behaviour.GetType(); method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            try { method?.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { System.Console.WriteLine("[Error  : Unity Log] " + e.InnerException); }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// The numeric values differ from Unity's KeyCode (there Backspace is 8 and A is 97); only the
    /// names match.
    /// </summary>
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, LeftControl, LeftAlt
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly HashSet<int> buttons = new HashSet<int>();

        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
        /// <summary>
        /// A held button counts only in the frame it was pressed, so GetMouseButton is the same as
        /// GetMouseButtonDown here, unlike Unity, where it stays true while the button is held.
        /// </summary>
        public static bool GetMouseButton(int button) => buttons.Contains(button);
        public static bool GetMouseButtonDown(int button) => buttons.Contains(button);

        /// <summary>Host: the key is down (pressed) during the next frame.</summary>
        public static void PressKey(KeyCode key) => keys.Add(key);

        /// <summary>Host: the mouse button is pressed during the next frame.</summary>
        public static void PressMouseButton(int button) => buttons.Add(button);

        internal static void Clear() { keys.Clear(); buttons.Clear(); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 × 1080, unlike Unity, where these give the current window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked }

    public static class Debug
    {
        public static void LogWarning(object message) => System.Console.WriteLine("[Warning: Unity Log] " + message);
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed repeats the same sequence on every run, and normalising a point taken
        /// from a cube does not spread directions evenly, unlike Unity's uniform sphere samples.
        /// </summary>
        private static readonly System.Random random = new System.Random(1);

        public static Vector3 insideUnitSphere => onUnitSphere * (float)random.NextDouble();

        public static Vector3 onUnitSphere
        {
            get
            {
                var v = new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f);
                return v.sqrMagnitude > 1e-6f ? v.normalized : Vector3.up;
            }
        }
    }
}
