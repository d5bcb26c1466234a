// Stand-in for the Unity engine (UnityEngine): Coroutine, an IEnumerator stepped by the frame loop.
// `yield return null` waits a frame; a Coroutine, a nested IEnumerator or an AsyncOperation is waited
// for until it ends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Steps an iterator until a yield must wait, recording a frame wait or unfinished
    /// AsyncOperation for Due to check, or joining an unfinished inner coroutine's waiters; on
    /// ending or throwing (logged), Finish removes it from EngineLoop.coroutines and steps its
    /// unfinished waiters at once.
    /// </summary>
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;

        private readonly IEnumerator routine;

        private readonly List<Coroutine> waiters = new List<Coroutine>();

        private AsyncOperation operation;

        private bool waitingForFrame;

        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Due
        {
            get { return !done && (waitingForFrame || (operation != null && operation.isDone)); }
        }

        // Runs to the next yield that has to wait.
        internal void Step()
        {
            waitingForFrame = false;
            operation = null;
            while (true)
            {
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    more = false;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    Finish();
                    return;
                }

                var current = routine.Current;
                if (current is IEnumerator nested)
                {
                    current = owner.StartCoroutine(nested);
                }
                if (current is Coroutine inner)
                {
                    if (inner.done)
                    {
                        continue;
                    }
                    inner.waiters.Add(this);
                    return;
                }
                if (current is AsyncOperation asyncOperation)
                {
                    if (asyncOperation.isDone)
                    {
                        continue;
                    }
                    operation = asyncOperation;
                    return;
                }
                waitingForFrame = true;
                return;
            }
        }

        internal void Stop()
        {
            done = true;
            EngineLoop.coroutines.Remove(this);
        }

        // The coroutines waiting for this one go on at once.
        private void Finish()
        {
            Stop();
            foreach (var waiter in waiters.ToArray())
            {
                if (!waiter.done)
                {
                    waiter.Step();
                }
            }
            waiters.Clear();
        }
    }
}
