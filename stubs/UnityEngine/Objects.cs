// A plain stand-in for the Unity engine, not the engine: objects, components and behaviours of the
// scene, with only the members that the game's scripts and the example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>Makes an active copy (name and tag) at that place.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.transform.position = position;
            return copy;
        }

        /// <summary>Removes the object from the scene after that much game time.</summary>
        public static void Destroy(Object obj, float t) => Engine.Destroy((GameObject)obj, t);
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.Objects.Add(this);
        }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Once a behaviour has started, it gets OnDisable or OnEnable at once; an inactive
        /// object's coroutines stop.</summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (!value) Engine.Stop(this);
            foreach (var b in components.OfType<MonoBehaviour>().Where(b => b.started).ToList())
            {
                b.Send(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject FindWithTag(string tag) => Engine.Objects.FirstOrDefault(o => o.activeInHierarchy && o.tag == tag);

        public static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.activeInHierarchy && o.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Transform : Component
    {
        internal Transform parent;
        public Vector3 localPosition;

        /// <summary>The world position: a child's is its parent's plus its localPosition.</summary>
        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent)
        {
            var world = position;
            parent = newParent;
            position = world;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>Runs the routine to its first yield at once; the rest runs in later frames.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);

        internal void Send(string message, params object[] args) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public class CreateAssetMenuAttribute : Attribute { }

    public class HideInInspectorAttribute : Attribute { }
}
