// Stand-in for the Unity engine (UnityEngine): AssetBundle. The stand-in reads only the header: a file
// that doesn't start with Unity's "UnityFS" signature is no asset bundle and loads as null, as in Unity.
// A bundle that opens holds no scenes the stand-in could load.
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private AssetBundle()
        {
        }

        public static AssetBundle LoadFromFile(string path)
        {
            var signature = Encoding.ASCII.GetBytes("UnityFS");
            var header = new byte[signature.Length];
            int read = 0;
            if (File.Exists(path))
            {
                using (var stream = File.OpenRead(path))
                {
                    read = stream.ReadAtLeast(header, header.Length, false);
                }
            }
            if (read < header.Length || Encoding.ASCII.GetString(header) != "UnityFS")
            {
                Debug.LogError("Unable to read header from archive file: " + path);
                return null;
            }
            return new AssetBundle { name = Path.GetFileName(path) };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            destroyed = true;
        }
    }
}
