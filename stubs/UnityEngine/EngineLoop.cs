// Stand-in for the Unity engine (UnityEngine): EngineLoop (not Unity's API), the scene's objects
// and the frame loop a host program drives. Start, Update, LateUpdate and OnDestroy are the scripts'
// own methods, found by name as the engine does. As in Unity, an exception thrown by one of them or by
// a coroutine is logged (Debug.LogException) and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();

        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();

        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // One frame: sets Time.deltaTime and adds it to Time.time; advances every playing VideoPlayer and raises its due events;
        // calls Start() once on each active, enabled MonoBehaviour not yet started; then Update() on each;
        // then resumes the coroutines that wait for a frame; then LateUpdate() on each.
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            foreach (var player in ActiveComponents<Video.VideoPlayer>())
            {
                if (player.enabled)
                {
                    player.Advance(deltaTime);
                }
            }

            var behaviours = ActiveComponents<MonoBehaviour>();
            foreach (var behaviour in behaviours)
            {
                if (!behaviour.started && IsRunning(behaviour))
                {
                    behaviour.started = true;
                    if (SendMessage(behaviour, "Start") is IEnumerator routine)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
            }
            foreach (var behaviour in behaviours)
            {
                if (behaviour.started && IsRunning(behaviour))
                {
                    SendMessage(behaviour, "Update");
                }
            }

            foreach (var coroutine in coroutines.FindAll(c => c.Due))
            {
                if (!coroutine.done)
                {
                    coroutine.Step();
                }
            }

            foreach (var behaviour in behaviours)
            {
                if (behaviour.started && IsRunning(behaviour))
                {
                    SendMessage(behaviour, "LateUpdate");
                }
            }
        }

        // Destroys every object of the scene (calling OnDestroy), drops running coroutines, prefabs and
        // registered resources, and sets the clock back to 0; for tests.
        public static void Reset()
        {
            StopCoroutines(c => true);
            foreach (var gameObject in sceneObjects.ToArray())
            {
                if (!gameObject.destroyed && gameObject.transform.parent is null)
                {
                    Object.Destroy(gameObject);
                }
            }
            sceneObjects.Clear();
            Resources.Clear();
            Time.deltaTime = 0;
            Time.time = 0;
        }

        // Takes a game object and its children out of the scene, as a prefab asset: nothing finds or
        // updates it, and Instantiate makes live copies of it. Call it once the prefab is built.
        public static void MakePrefab(GameObject gameObject)
        {
            gameObject.isPrefab = true;
            sceneObjects.RemoveAll(g => ReferenceEquals(g, gameObject));
            foreach (var child in gameObject.transform.children)
            {
                MakePrefab(child.gameObject);
            }
        }

        // The components of the active game objects of the scene, in creation order.
        internal static List<T> ActiveComponents<T>() where T : Component
        {
            var found = new List<T>();
            foreach (var gameObject in sceneObjects)
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (var component in gameObject.components)
                {
                    if (component is T match)
                    {
                        found.Add(match);
                    }
                }
            }
            return found;
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var coroutine in coroutines.FindAll(match))
            {
                coroutine.Stop();
            }
        }

        // Calls the behaviour's own parameterless method of that name (any access, in its class or a
        // base class), if it has one.
        internal static object SendMessage(MonoBehaviour behaviour, string name)
        {
            var method = FindMessage(behaviour.GetType(), name);
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var method))
            {
                return method;
            }
            for (var current = type; current != null && current != typeof(MonoBehaviour); current = current.BaseType)
            {
                method = current.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    break;
                }
            }
            messages[(type, name)] = method;
            return method;
        }

        private static bool IsRunning(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }
    }
}
