// Stand-in for the Unity engine (UnityEngine): Component, what a game object is made of.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        // A component is named after its game object.
        internal override string GetName()
        {
            return gameObject is null ? base.GetName() : gameObject.name;
        }

        internal override void SetName(string value)
        {
            if (gameObject is null)
            {
                base.SetName(value);
            }
            else
            {
                gameObject.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            AddComponents(gameObject, found);
            return found.ToArray();
        }

        // This game object and its children, active ones only.
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            AddComponentsInChildren(transform, found);
            return found.ToArray();
        }

        // This game object and its parents, active ones only.
        public T GetComponentInParent<T>()
        {
            for (var current = transform; !(current is null); current = current.parent)
            {
                if (current.gameObject.activeInHierarchy && current.gameObject.GetComponent<T>() is T found)
                {
                    return found;
                }
            }
            return default;
        }

        private static void AddComponentsInChildren<T>(Transform current, List<T> found)
        {
            if (!current.gameObject.activeInHierarchy)
            {
                return;
            }
            AddComponents(current.gameObject, found);
            foreach (var child in current.children)
            {
                AddComponentsInChildren(child, found);
            }
        }

        private static void AddComponents<T>(GameObject gameObject, List<T> found)
        {
            foreach (var component in gameObject.components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }
        }
    }
}
