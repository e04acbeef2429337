using System;

namespace Unity.Components.Events
{
    public static class EventHelper
    {
        /// <summary>
        /// Calls the action when there is one.
        /// </summary>
        public static void Invoke<T>(Action<T> action, T arg)
        {
            if (action != null)
                action(arg);
        }
    }
}
