// Stand-in for Unity Analytics (UnityEngine.Analytics): records every call in order and prints it; nothing leaves the machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        // Stand-in extras: the user id and the custom events sent so far (parameters copied at send time, null when none).
        public static string UserId { get; private set; }
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> Sent = new List<KeyValuePair<string, Dictionary<string, object>>>();

        public static AnalyticsResult SetUserId(string userId)
        {
            UserId = userId;
            Console.WriteLine("[Analytics] SetUserId " + userId);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var data = eventData == null ? null : new Dictionary<string, object>(eventData);
            Sent.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, data));
            var args = data == null ? "" : string.Join(", ", data.Select(p => p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            Console.WriteLine("[Analytics] " + customEventName + " {" + args + "}");
            return AnalyticsResult.Ok;
        }
    }
}
