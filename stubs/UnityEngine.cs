// Stand-in for the Unity engine's object model and player loop: GameObjects and their
// components, the messages Awake, OnEnable, Start, Update and OnDestroy, coroutines, and
// Engine.Frame, which the host calls once a frame where Unity would run its loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        // Disabled behaviours are found too; inactive objects are not.
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.Components.OfType<T>().Where(c => (c as Component).gameObject.activeInHierarchy).ToArray();

        // There is one scene, so nothing is ever unloaded.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;
        internal readonly List<Component> Components = new List<Component>();
        private bool Active = true;

        public GameObject(string name)
        {
            this.name = name;
            Engine.Objects.Add(this);
            transform = AddComponent<Transform>();
        }

        public bool activeSelf => Active;
        public bool activeInHierarchy => Active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            Components.Add(component);
            Engine.Components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            Active = value;
            if (!was && activeInHierarchy)
                Engine.Activated(this);
            if (was && !activeInHierarchy)
                Engine.Deactivated(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        // World values: a child does not follow its parent.
        public Vector3 position, eulerAngles;
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent) => parent = newParent;
        /// <summary>
        /// Only a direct child with exactly this name is found; Unity's Find also accepts a path
        /// such as "a/b", which here finds nothing.
        /// </summary>
        public Transform Find(string childName) => Engine.Objects.Select(o => o.transform).FirstOrDefault(t => t.parent == this && t.name == childName);
    }

    public class Behaviour : Component
    {
        private bool Enabled = true;

        public bool enabled
        {
            get { return Enabled; }
            set
            {
                bool was = Enabled;
                Enabled = value;
                // Unity sends OnDisable when a behaviour is disabled; this stub sends nothing in
                // that case and only sends OnEnable when enabling while active.
                if (value && !was && gameObject.activeInHierarchy)
                    Engine.Send(this, "OnEnable");
            }
        }
    }

    public sealed class Coroutine { }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken, Started;
        internal readonly List<Engine.Routine> Routines = new List<Engine.Routine>();

        // Runs at once up to the first yield; Engine.Frame resumes it from the next frame on.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                Routines.Add(new Engine.Routine { Body = routine, Frame = Engine.FrameCount });
            return new Coroutine();
        }
    }

    /// <summary>
    /// The stand-in's player loop: the host calls Frame once a frame, and Reset before it builds a
    /// new scene.
    /// </summary>
    public static class Engine
    {
        internal sealed class Routine
        {
            public IEnumerator Body;
            public int Frame;
        }

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static int FrameCount;
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Forgets the last run: every object is destroyed (OnDestroy), with its contacts, taps and
        /// PlayerPrefs.
        /// </summary>
        public static void Reset()
        {
            foreach (MonoBehaviour behaviour in Components.OfType<MonoBehaviour>().Where(b => b.Awoken).ToArray())
                Send(behaviour, "OnDestroy");
            Objects.Clear();
            Components.Clear();
            Physics.Pairs.Clear();
            PlayerPrefs.Ints.Clear();
            Input.BeginFrame();
            Input.EndFrame();
        }

        public static void Frame(float deltaTime)
        {
            FrameCount++;
            Time.deltaTime = deltaTime;
            Physics.Step(deltaTime);
            Input.BeginFrame();

            foreach (MonoBehaviour behaviour in Running())
            {
                if (!behaviour.Started && Due(behaviour))
                {
                    behaviour.Started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in Running())
            {
                if (behaviour.Started && Due(behaviour))
                    Send(behaviour, "Update");
            }
            foreach (MonoBehaviour behaviour in Running())
            {
                foreach (Routine routine in behaviour.Routines.ToArray())
                {
                    // A routine stopped by a deactivation this frame is gone from the list.
                    if (routine.Frame == FrameCount || !behaviour.Routines.Contains(routine))
                        continue;
                    if (routine.Body.Current is IEnumerator inner && inner.MoveNext())
                        continue;
                    if (!routine.Body.MoveNext())
                        behaviour.Routines.Remove(routine);
                }
            }
            Input.EndFrame();
        }

        private static MonoBehaviour[] Running() => Object.FindObjectsOfType<MonoBehaviour>();
        private static bool Due(MonoBehaviour behaviour) => behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        private static IEnumerable<GameObject> Subtree(GameObject root)
        {
            return Objects.Where(o =>
            {
                for (Transform t = o.transform; t != null; t = t.parent)
                    if (t == root.transform)
                        return true;
                return false;
            }).ToArray();
        }

        internal static void Activated(GameObject root)
        {
            MonoBehaviour[] woken = Subtree(root).SelectMany(o => o.Components.OfType<MonoBehaviour>()).ToArray();
            foreach (MonoBehaviour behaviour in woken)
            {
                if (!behaviour.Awoken && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.Awoken = true;
                    Send(behaviour, "Awake");
                }
            }
            // Unity sends each script's OnEnable right after its Awake; this stub first sends
            // every Awake in the subtree, then every OnEnable.
            foreach (MonoBehaviour behaviour in woken)
            {
                if (Due(behaviour))
                    Send(behaviour, "OnEnable");
            }
        }

        // Stops the coroutines and drops the contacts of everything below root, without messages.
        internal static void Deactivated(GameObject root)
        {
            foreach (GameObject o in Subtree(root))
            {
                foreach (Component component in o.Components)
                {
                    if (component is MonoBehaviour behaviour)
                        behaviour.Routines.Clear();
                    if (component is BoxCollider box)
                        Physics.Pairs.RemoveWhere(p => p.Item1 == box || p.Item2 == box);
                }
            }
        }

        // Messages are found by name, private ones included, as Unity does.
        internal static void Send(Component target, string message, params object[] args)
        {
            (Type, string) key = (target.GetType(), message);
            if (!Messages.TryGetValue(key, out MethodInfo method))
            {
                method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                Messages[key] = method;
            }
            if (method == null)
                return;
            try
            {
                method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
