using System;
using System.Collections.Generic;

namespace Unity.Components.Events
{
    /// <summary>
    /// Listener list shared by the events below. Listeners are held strongly and called in the
    /// order they were added, over a copy, so adding or removing during Invoke is safe.
    /// </summary>
    public abstract class WeakEventBase<TListener> where TListener : Delegate
    {
        private readonly List<TListener> _listeners = new List<TListener>();

        public void AddListener(TListener listener)
        {
            _listeners.Add(listener);
        }

        public void RemoveListener(TListener listener)
        {
            _listeners.Remove(listener);
        }

        public void Clear()
        {
            _listeners.Clear();
        }

        protected TListener[] Listeners()
        {
            return _listeners.ToArray();
        }
    }

    public class WeakEvent : WeakEventBase<Action>
    {
        public void Invoke()
        {
            foreach (var listener in Listeners())
                listener();
        }
    }

    public class WeakEvent<T> : WeakEventBase<Action<T>>
    {
        public void Invoke(T arg)
        {
            foreach (var listener in Listeners())
                listener(arg);
        }
    }

    public class WeakEvent<T1, T2> : WeakEventBase<Action<T1, T2>>
    {
        public void Invoke(T1 arg1, T2 arg2)
        {
            foreach (var listener in Listeners())
                listener(arg1, arg2);
        }
    }
}
