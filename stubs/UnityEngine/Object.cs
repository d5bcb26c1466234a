// Stand-in for the Unity engine (UnityEngine): Object, the base of everything the engine owns, with
// Instantiate, Destroy and FindObjectOfType over the scene the host builds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;

        internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null || x.destroyed;
            bool yNull = y is null || y.destroyed;
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
            {
                return false;
            }
            return this == (Object)other;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Clone(original, parent);
        }

        // Destruction happens at once (Unity waits for the end of the frame); OnDestroy is called on
        // each MonoBehaviour of a destroyed game object and of its children.
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            if (obj is GameObject gameObject)
            {
                gameObject.DestroyHierarchy();
            }
            else if (obj is Component component)
            {
                // Destroying a Transform is silently ignored here; Unity also keeps it, but logs
                // an error.
                if (!(component is Transform))
                {
                    component.gameObject.DestroyComponent(component);
                }
            }
            else
            {
                // Other objects are only flagged as destroyed here; Unity would also call
                // OnDestroy on a ScriptableObject.
                obj.destroyed = true;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var gameObject in EngineLoop.sceneObjects.ToArray())
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (var component in gameObject.components)
                {
                    if (component is T found)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        // Clones the game object (of a component, its game object) with its components and children,
        // copying the fields Unity serializes; references to the original's own objects point at the
        // clone's.
        private static T Clone<T>(T original, Transform parent) where T : Object
        {
            // Only game objects and components can be cloned here; Unity's Instantiate also copies
            // other objects, such as ScriptableObject assets.
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                throw new NotSupportedException("The stand-in instantiates game objects and components only.");
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            // No Awake or OnEnable is sent to the clone's MonoBehaviours here, while Unity calls
            // them during Instantiate on active clones.
            var clone = CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            if (parent is null)
            {
                clone.transform.position = source.transform.position;
                clone.transform.rotation = source.transform.rotation;
            }
            else
            {
                clone.transform.SetParent(parent, false);
            }

            foreach (var pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component component && !(component is Transform))
                {
                    CopyFields(component, pair.Value, component.GetType(), typeof(Component), map);
                }
            }
            return (T)map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name);
            clone.layer = source.layer;
            clone.SetActive(source.activeSelf);
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;
            clone.transform.localScale = source.transform.localScale;

            foreach (var component in source.components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.Attach(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform.children)
            {
                CloneHierarchy(child.gameObject, map).transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        // The engine's own components copy all their fields but [NonSerialized] ones and events; the
        // scripts' types copy their public and [SerializeField] fields, as Unity does.
        private static void CopyFields(object source, object target, Type type, Type stopType, Dictionary<object, object> map)
        {
            for (; type != null && type != stopType && type != typeof(object); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (!engineType && (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))))
                    {
                        continue;
                    }
                    if (TryCopyValue(field.GetValue(source), field.FieldType, map, out var value))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        // Values, strings, engine objects (mapped), arrays, lists and [Serializable] classes are copied;
        // other types are left as the clone's constructor made them.
        private static bool TryCopyValue(object value, Type type, Dictionary<object, object> map, out object copy)
        {
            copy = value;
            // Every value type is copied here; Unity serializes custom structs only when they are
            // [Serializable].
            if (type.IsValueType || type == typeof(string))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (value != null && map.TryGetValue(value, out var mapped))
                {
                    copy = mapped;
                }
                return true;
            }

            bool isList = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            bool isPlainClass = type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericType && !type.IsArray
                && !typeof(Delegate).IsAssignableFrom(type);
            if (!type.IsArray && !isList && !isPlainClass)
            {
                return false;
            }
            // A null array, list or [Serializable] class stays null here; Unity's serializer gives
            // such a field an empty or new instance.
            if (value == null)
            {
                return true;
            }
            // Shared references inside plain classes stay shared in the clone here; Unity
            // serializes them inline, so each field gets its own copy.
            if (map.TryGetValue(value, out var done))
            {
                copy = done;
                return true;
            }

            if (type.IsArray || isList)
            {
                // Nested lists and arrays of arrays are copied here too; Unity's serializer skips
                // them.
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var source = (IList)value;
                var list = type.IsArray ? (IList)Array.CreateInstance(elementType, source.Count) : (IList)Activator.CreateInstance(type);
                map[value] = list;
                for (int i = 0; i < source.Count; i++)
                {
                    if (!TryCopyValue(source[i], elementType, map, out var element))
                    {
                        return false;
                    }
                    if (type.IsArray)
                    {
                        list[i] = element;
                    }
                    else
                    {
                        list.Add(element);
                    }
                }
                copy = list;
                return true;
            }

            var valueType = value.GetType();
            copy = valueType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(valueType, true)
                : RuntimeHelpers.GetUninitializedObject(valueType);
            map[value] = copy;
            CopyFields(value, copy, valueType, typeof(object), map);
            return true;
        }
    }
}
