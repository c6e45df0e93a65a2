// Stand-in for Unity Analytics (UnityEngine.Analytics, not served): sends nothing; logs each event
// with its values and keeps the last ones in LastEvents (name, values) for tests to read.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		const int Kept = 100;

		public static readonly List<KeyValuePair<string, Dictionary<string, object>>> LastEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

		// ------------------------------------------------------
		public static void CustomEvent(string customEventName)
		{
			// Nothing is returned here, where Unity's CustomEvent and Transaction return an
			// AnalyticsResult; the event is only logged and kept.
			Record(customEventName, new Dictionary<string, object>());
		}

		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			Record(customEventName, eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData));
		}

		public static void Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			Record("Transaction", new Dictionary<string, object>
			{
				{ "productId", productId }, { "amount", amount }, { "currency", currency },
				{ "receipt", receiptPurchaseData }, { "signature", signature }
			});
		}

		// ------------------------------------------------------
		static void Record(string name, Dictionary<string, object> values)
		{
			Debug.Log("Analytics event: " + name + " {" + string.Join(", ", values.Select(p => p.Key + "=" + System.Convert.ToString(p.Value, CultureInfo.InvariantCulture))) + "}");
			LastEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(name, values));
			if (LastEvents.Count > Kept)
			{
				LastEvents.RemoveAt(0);
			}
		}
	}
}
