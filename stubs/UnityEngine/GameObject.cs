// Stand-in for the Unity engine (UnityEngine): GameObject, an object of the scene with its components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        internal bool isPrefab;

        private bool active = true;

        // A new game object is in the scene at once.
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            EngineLoop.sceneObjects.Add(this);
        }

        public Transform transform { get; }

        public int layer { get; set; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy); }
        }

        public T AddComponent<T>() where T : Component
        {
            // No Awake or OnEnable is sent here; Unity calls them as soon as a MonoBehaviour is
            // added to an active object.
            var component = (T)Activator.CreateInstance(typeof(T), true);
            Attach(component);
            return component;
        }

        /// <summary>
        /// A type that is neither a component nor an interface gives default here; Unity throws an
        /// ArgumentException.
        /// </summary>
        public T GetComponent<T>()
        {
            foreach (var component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return default;
        }

        // As in Unity, deactivating stops the coroutines of the MonoBehaviours that become inactive.
        public void SetActive(bool value)
        {
            active = value;
            // No OnDisable or OnEnable is sent here, unlike Unity.
            if (!value)
            {
                EngineLoop.StopCoroutines(c => !c.owner.gameObject.activeInHierarchy);
            }
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.StopCoroutines(c => ReferenceEquals(c.owner, behaviour));
                if (!isPrefab)
                {
                    EngineLoop.SendMessage(behaviour, "OnDestroy");
                }
            }
            components.RemoveAll(c => ReferenceEquals(c, component));
            component.destroyed = true;
        }

        internal void DestroyHierarchy()
        {
            transform.SetParent(null, false);
            foreach (var child in transform.children.ToArray())
            {
                child.gameObject.DestroyHierarchy();
            }
            foreach (var component in components.ToArray())
            {
                DestroyComponent(component);
            }
            EngineLoop.sceneObjects.RemoveAll(g => ReferenceEquals(g, this));
            destroyed = true;
        }
    }
}
