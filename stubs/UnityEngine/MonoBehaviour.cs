// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, the base of the scripts. Its Start, Update,
// LateUpdate and OnDestroy are the scripts' own, found by name (see EngineLoop).
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized]
        internal bool started;

        // Runs the coroutine up to its first yield at once, as Unity does.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }
}
