// Stand-in for the Unity engine: UnityEvent with runtime listeners and the scene's persistent calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Runtime listeners are plain delegates; persistent calls (what a scene or prefab file binds)
    /// name a target object, so that a clone of a prefab calls its own cloned target.</summary>
    public abstract class UnityEventBase
    {
        protected sealed class PersistentCall
        {
            public Object target;
            public System.Reflection.MethodInfo method;
            public bool hasArgument;
            public object argument;
        }

        protected List<PersistentCall> persistentCalls = new List<PersistentCall>();
        protected List<Delegate> listeners = new List<Delegate>();

        /// <summary>A call bound in the scene: the delegate's target must be a scene object.</summary>
        public void AddPersistentListener(Delegate call)
        {
            persistentCalls.Add(new PersistentCall { target = (Object)call.Target, method = call.Method });
        }

        /// <summary>A call bound in the scene with a fixed argument, as the inspector allows.</summary>
        public void AddPersistentListener<TArg>(UnityAction<TArg> call, TArg argument)
        {
            persistentCalls.Add(new PersistentCall { target = (Object)call.Target, method = call.Method, hasArgument = true, argument = argument });
        }

        protected void InvokeAll(object[] args)
        {
            foreach (PersistentCall call in persistentCalls.ToList())
            {
                if (call.target == null) continue;
                object[] callArgs = call.hasArgument ? new[] { call.argument } : call.method.GetParameters().Length == 0 ? null : args;
                Rethrow(() => call.method.Invoke(call.target, callArgs));
            }
            foreach (Delegate d in listeners.ToList()) Rethrow(() => d.DynamicInvoke(args));
        }

        static void Rethrow(Action invoke)
        {
            try { invoke(); }
            catch (System.Reflection.TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal UnityEventBase CloneWith(Dictionary<Object, Object> map)
        {
            UnityEventBase copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            copy.persistentCalls = persistentCalls.Select(c => new PersistentCall
            {
                target = c.target != null && map.TryGetValue(c.target, out Object t) ? t : c.target,
                method = c.method,
                hasArgument = c.hasArgument,
                argument = c.argument is Object o && map.TryGetValue(o, out Object a) ? a : c.argument
            }).ToList();
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { InvokeAll(new object[0]); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }); }
    }
}
