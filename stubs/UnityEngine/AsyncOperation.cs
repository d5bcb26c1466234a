// Stand-in for the Unity engine (UnityEngine): AsyncOperation. The stand-in's operations (scene loads,
// unloading assets) have nothing to wait for, so they are done when they are returned.
namespace UnityEngine
{
    public class AsyncOperation
    {
        internal AsyncOperation(bool isDone)
        {
            this.isDone = isDone;
        }

        public bool isDone { get; }
    }
}
