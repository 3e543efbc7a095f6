// Stand-in for Unity's object model (UnityEngine): game objects holding components, and the frame loop.
// No scene hierarchy: a game object's components are all its own, so "InParent" and "InChildren" look at itself.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public readonly Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        /// <summary>Adds the component and calls its Awake, as Unity does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            Component.live.Add(component);
            Frame.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() => GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => components.OfType<T>().ToArray();
    }

    public class Component : Object
    {
        internal static readonly List<Component> live = new List<Component>();
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 lossyScale => localScale;
    }

    public static class Time
    {
        public static float time;
        public static float fixedDeltaTime = 0.02f;
    }

    /// <summary>Stand-in only: runs one frame as Unity's player loop would.</summary>
    public static class Frame
    {
        public static void Run(float seconds)
        {
            Time.time += seconds;
            Time.fixedDeltaTime = seconds;
            foreach (Component c in Component.live.ToArray()) Call(c, "Update");
            foreach (Component c in Component.live.ToArray()) Call(c, "FixedUpdate");
            foreach (Rigidbody body in Component.live.OfType<Rigidbody>()) body.Step(seconds);
        }

        /// <summary>Calls the message method of that name, public or not, declared by the component's class or a base.</summary>
        internal static void Call(Component component, string message)
        {
            for (System.Type t = component.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null);
                if (m != null)
                {
                    m.Invoke(component, null);
                    return;
                }
            }
        }
    }
}
