// Stand-in for the Unity engine's objects, transforms and frame loop (not the real engine).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        /// <summary>
        /// The new component gets no Awake or OnEnable until the next Engine.Frame, whereas Unity
        /// sends Awake during AddComponent on an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Component.all.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value) => activeSelf = value;
    }

    public class Component
    {
        // Every component, in creation order.
        internal static readonly List<Component> all = new List<Component>();

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>()
        {
            var results = new List<T>();
            GetComponentsInChildren(results);
            return results.FirstOrDefault();
        }

        // Clears the list, then fills it from this object and all below it.
        public void GetComponentsInChildren<T>(List<T> results)
        {
            // Components on inactive objects are gathered too, unlike Unity's default, which skips
            // them.
            results.Clear();
            Gather(transform, results);
        }

        static void Gather<T>(Transform node, List<T> results)
        {
            results.AddRange(node.gameObject.components.OfType<T>());
            foreach (var child in node.children) Gather(child, results);
        }
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Transform parent { get; private set; }
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 localEulerAngles => localRotation.eulerAngles;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        // Both turn in local space.
        public void Rotate(Vector3 eulers) => localRotation *= Quaternion.Euler(eulers);
        public void Rotate(Vector3 axis, float angle) => localRotation *= Quaternion.AngleAxis(angle, axis);

        // Keeps the world position and rotation.
        public void SetParent(Transform newParent)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            position = worldPosition;
            rotation = worldRotation;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    // The engine's part: the host builds a scene, then calls Frame once a frame.
    public static class Engine
    {
        static readonly HashSet<MonoBehaviour> awake = new HashSet<MonoBehaviour>();

        // Awake and OnEnable once, then FixedUpdate, Update and LateUpdate on active objects.
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            var behaviours = Component.all.OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(awake.Add))
            {
                Send(behaviour, "Awake");
                Send(behaviour, "OnEnable");
            }
            foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate" })
            {
                foreach (var behaviour in behaviours.Where(b => b.gameObject.activeSelf)) Send(behaviour, message);
            }
            Input.last = new Dictionary<string, float>(Input.now);
        }

        // Unloads the scene: forgets every object, input value, control and enabled action.
        public static void Reset()
        {
            Component.all.Clear();
            awake.Clear();
            Input.now.Clear();
            Input.last.Clear();
            InputSystem.InputAction.enabled.Clear();
            InputSystem.InputAction.controls.Clear();
        }

        static void Send(MonoBehaviour behaviour, string message) =>
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
}
