using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace alroVel
{
    /// <summary>
    /// Event whose handlers are held weakly: a handler's target is not kept alive by the event,
    /// and a handler whose target was collected is dropped. Handlers of static methods are held
    /// as they are. The operators accept a null event, so a field starts as null.
    /// </summary>
    public class dravivioWeakEvent<T> where T : Delegate
    {
        class Handler
        {
            public WeakReference Target;
            public MethodInfo Method;
        }

        readonly List<Handler> handlers = new List<Handler>();

        public static dravivioWeakEvent<T> operator +(dravivioWeakEvent<T> ev, T handler)
        {
            ev = ev ?? new dravivioWeakEvent<T>();
            if (handler == null)
                return ev;

            lock (ev.handlers)
            {
                foreach (var d in handler.GetInvocationList())
                    ev.handlers.Add(new Handler { Target = d.Target == null ? null : new WeakReference(d.Target), Method = d.Method });
            }
            return ev;
        }

        public static dravivioWeakEvent<T> operator -(dravivioWeakEvent<T> ev, T handler)
        {
            if (ev == null || handler == null)
                return ev;

            lock (ev.handlers)
            {
                foreach (var d in handler.GetInvocationList())
                {
                    int index = ev.handlers.FindLastIndex(h => h.Method == d.Method && (h.Target == null ? d.Target == null : h.Target.Target == d.Target));
                    if (index >= 0)
                        ev.handlers.RemoveAt(index);
                }
            }
            return ev;
        }

        /// <summary>
        /// Calls every live handler in the order they were added.
        /// </summary>
        public void Call(params object[] args)
        {
            var calls = new List<KeyValuePair<object, MethodInfo>>();
            lock (handlers)
            {
                handlers.RemoveAll(h => h.Target != null && !h.Target.IsAlive);
                foreach (var h in handlers)
                {
                    object target = h.Target?.Target;
                    if (h.Target == null || target != null)
                        calls.Add(new KeyValuePair<object, MethodInfo>(target, h.Method));
                }
            }

            foreach (var call in calls)
            {
                try
                {
                    call.Value.Invoke(call.Key, args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }
}
