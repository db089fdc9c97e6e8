// Stand-in for the game engine: engine objects, game objects and their behaviours.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        /// <summary>
        /// Destroys at once: a game object with all its components, a component (its coroutines
        /// stop), or any other engine object (it then tests false).
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
                EngineLoop.Destroy(gameObject);
            else if (obj is Component component)
                component.DestroyComponent();
            else
                obj.destroyed = true;
        }

        /// <summary>There are no scene loads in the stand-in, so every object already survives them.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static implicit operator bool(Object exists)
        {
            return exists != null && !exists.destroyed;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            EngineLoop.Add(this);
        }

        /// <summary>Creates the component; a behaviour gets its Awake call at once.</summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.owner = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
                EngineLoop.Call(behaviour, "Awake");
            return component;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        internal void DestroyComponent()
        {
            destroyed = true;
            owner?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
    }

    /// <summary>
    /// Awake, Start, Update, OnApplicationPause(bool) and OnApplicationQuit are found by name
    /// (any access) and called by EngineLoop.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        /// <summary>
        /// Runs the routine up to its first yield now, then once a frame in EngineLoop.RunFrame.
        /// Returns null (and logs) when the behaviour has been destroyed.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!this)
            {
                Debug.LogError("Coroutine couldn't be started because the behaviour is destroyed");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            if (coroutine.Step())
                EngineLoop.Add(coroutine);
            return coroutine;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
