// Stand-in for the analytics services (GameAnalytics SDK, Unity Analytics): each event is recorded in Recorded and logged; nothing is sent.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static List<string> Recorded = new List<string>();

        public static void NewDesignEvent(string eventName)
        {
            Record("design " + eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Record("design " + eventName + " = " + eventValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Record("business " + amount + " " + currency + " " + itemType + ":" + itemId + " (" + cartType + ")");
        }

        private static void Record(string _event)
        {
            Recorded.Add(_event);
            UnityEngine.Debug.Log("GameAnalytics: " + _event);
        }
    }
}

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static List<string> Recorded = new List<string>();

        /// <summary>
        /// Unity's CustomEvent returns an AnalyticsResult, but this one returns nothing.
        /// </summary>
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            string _data = eventData == null ? string.Empty : string.Join(", ", eventData.Select(p => p.Key + "=" + System.Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            Record("custom " + customEventName + " {" + _data + "}");
        }

        public static void Transaction(string productId, decimal amount, string currency)
        {
            // Unity's Transaction returns an AnalyticsResult, but this one returns nothing.
            Record("transaction " + productId + " " + amount.ToString(CultureInfo.InvariantCulture) + " " + currency);
        }

        private static void Record(string _event)
        {
            Recorded.Add(_event);
            Debug.Log("Analytics: " + _event);
        }
    }
}
