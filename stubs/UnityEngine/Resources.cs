// Stand-in for the Unity engine (UnityEngine): Resources, the assets built into the program. Only what
// the host registers is there; any other path loads as null, as a missing asset does in Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // Host side, not Unity API: puts an asset under a path. A game object becomes a prefab (see
        // EngineLoop.MakePrefab).
        public static void Register(string path, Object asset)
        {
            if (asset is GameObject gameObject)
            {
                EngineLoop.MakePrefab(gameObject);
            }
            assets[path] = asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            return assets.TryGetValue(path, out var asset) ? asset as T : null;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            return new AsyncOperation(true);
        }

        internal static void Clear()
        {
            assets.Clear();
        }
    }
}
