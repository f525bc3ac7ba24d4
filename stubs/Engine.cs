// Stand-in for the Unity engine, which is the host and is not on these machines: objects,
// components, the scripts' messages, Instantiate, Destroy, coroutines and the frame loop that the
// host drives. No physics and no renderer.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, this Object does not overload ==, so a destroyed object or component still
    /// compares non-null; only the internal destroyed flag marks it.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public static GameObject Instantiate(GameObject original) => Engine.Copy(original, original.transform.position, original.transform.rotation);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Engine.Copy(original, position, rotation);
        public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add((obj, Engine.time + t));
        public static T[] FindObjectsOfType<T>() => Engine.scene.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        public int layer;
        internal readonly List<Component> components = new List<Component>();
        readonly bool inScene;

        public GameObject(string name) : this(name, true)
        {
        }

        GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            transform = AddComponent<Transform>();
            if (inScene)
                Engine.scene.Add(this);
        }

        // The stand-in's own: an object kept out of the scene, for Instantiate to copy.
        public static GameObject Prefab(string name) => new GameObject(name, false);

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        /// <summary>
        /// Only sets the flag here; Unity also sends OnEnable or OnDisable, and runs Awake when an
        /// object is first activated.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public bool CompareTag(string tag) => this.tag == tag;
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Attach(typeof(T));
            if (inScene && activeSelf)
                Engine.Send(component, "Awake", null);
            return component;
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// A message that no component handles is dropped silently here, while Unity's SendMessage
        /// logs an error by default.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var component in components.ToArray())
                Engine.Send(component, methodName, value);
        }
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
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            var running = new Engine.Routine { owner = this, body = routine };
            Engine.routines.Add(running);
            Engine.Resume(running);
        }
    }

    // The stand-in's own frame loop, driven by the host: the example and the tests.
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public float resume;
        }

        // Runs the scripts' await continuations in the next frame, as Unity's context does.
        sealed class FrameContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback call, object state)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                posted.Enqueue((d, state));
            }
        }

        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<(Object obj, float due)> destroys = new List<(Object, float)>();
        internal static readonly List<Routine> routines = new List<Routine>();
        internal static float time;
        static FrameContext context = new FrameContext();

        // Empties the scene; continuations of the old one are dropped.
        public static void Clear()
        {
            scene.Clear();
            destroys.Clear();
            routines.Clear();
            time = 0;
            Input.mousePosition = default;
            Input.mouseHeld = false;
            context = new FrameContext();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        // One frame: Start of new scripts, Update, coroutines, posted continuations, destroys.
        public static void Frame(float deltaTime)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.deltaTime = deltaTime;
            time += deltaTime;
            Input.NextFrame();
            var waiting = routines.ToList();
            var scripts = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var script in scripts.Where(s => !s.started && s.enabled))
            {
                script.started = true;
                Send(script, "Start", null);
            }
            foreach (var script in scripts.Where(s => s.started && s.enabled && s.gameObject.activeSelf))
                Send(script, "Update", null);
            foreach (var routine in waiting.Where(r => time >= r.resume))
                Resume(routine);
            for (int n = context.posted.Count; n > 0 && context.posted.TryDequeue(out var post); n--)
                post.call(post.state);
            var due = destroys.Where(d => d.due <= time).ToList();
            destroys.RemoveAll(d => d.due <= time);
            foreach (var (obj, _) in due)
                Remove(obj);
        }

        static void Remove(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                scene.Remove(gameObject);
                foreach (var component in gameObject.components)
                    component.destroyed = true;
            }
            else if (obj is Component component)
                component.gameObject.components.Remove(component);
        }

        internal static void Resume(Routine routine)
        {
            if (!routine.owner.destroyed && routine.body.MoveNext())
                routine.resume = time + (routine.body.Current is WaitForSeconds wait ? wait.seconds : 0);
            else
                routines.Remove(routine);
        }

        // Calls a script's message method, private ones too, if it has one.
        internal static void Send(Component target, string methodName, object value)
        {
            var method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : new[] { value }, null);
        }

        // A scene object with a copy of each component. Only what Unity serializes is copied;
        // references to the original or its components point at the copy's.
        internal static GameObject Copy(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag, layer = original.layer };
            copy.SetActive(original.activeSelf);
            var map = new Dictionary<object, object> { [original] = copy };
            foreach (var component in original.components)
                map[component] = component is Transform ? copy.transform : copy.Attach(component.GetType());
            foreach (var component in original.components)
                foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                    if (Serialized(field.FieldType))
                        field.SetValue(map[component], Remap(field.GetValue(component), field.FieldType, map));
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            if (copy.activeSelf)
                foreach (var component in copy.components.ToArray())
                    Send(component, "Awake", null);
            return copy;
        }

        static bool Serialized(Type type)
        {
            if (type.IsArray)
                return Serialized(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Serialized(type.GetGenericArguments()[0]);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type.Namespace == "UnityEngine" || type.IsSubclassOf(typeof(Object));
        }

        // Arrays and lists are copied element by element; as in Unity, a missing one is empty.
        static object Remap(object value, Type type, Dictionary<object, object> map)
        {
            if (type.IsArray || type.IsGenericType)
            {
                var from = (IList)value ?? Array.Empty<object>();
                var to = type.IsArray ? Array.CreateInstance(type.GetElementType(), from.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < from.Count; i++)
                    if (type.IsArray)
                        to[i] = Remap(from[i], typeof(object), map);
                    else
                        to.Add(Remap(from[i], typeof(object), map));
                return to;
            }
            return value != null && map.TryGetValue(value, out var mapped) ? mapped : value;
        }
    }
}
