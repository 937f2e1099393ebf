// Stand-in of Fabric (Answers, Crashlytics): each event and its attributes appended as a line to analytics.log under persistentDataPath; Crash throws.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Fabric.Answers
{
	public static class Answers
	{
		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
		{
			var items = new List<string>();
			if (customAttributes != null)
				foreach (var pair in customAttributes) items.Add(pair.Key + "=" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
			FabricLog.Append("event " + eventName + " {" + string.Join(", ", items) + "}");
		}

		public static void LogPurchase(decimal? price = null, string currency = null, bool? success = null, string itemName = null, string itemType = null, string itemId = null, Dictionary<string, object> customAttributes = null)
		{
			// customAttributes are left out of the line here, while the SDK sends them with the
			// purchase; every event goes to a local file, not to Fabric's servers.
			FabricLog.Append("purchase " + itemName + " {price=" + (price.HasValue ? price.Value.ToString(CultureInfo.InvariantCulture) : "") + ", currency=" + currency
				+ ", success=" + success + ", itemType=" + itemType + ", itemId=" + itemId + "}");
		}
	}
}

namespace Fabric.Crashlytics
{
	public static class Crashlytics
	{
		// a forced crash, as the SDK's test crash
		public static void Crash()
		{
			FabricLog.Append("crash");
			throw new InvalidOperationException("Crashlytics.Crash: forced crash");
		}
	}
}

namespace Fabric
{
	static class FabricLog
	{
		internal static void Append(string line)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.AppendAllText(Path.Combine(Application.persistentDataPath, "analytics.log"),
				DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + " fabric " + line + "\n");
		}
	}
}
