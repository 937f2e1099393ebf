// Stand-in of Firebase Analytics (Firebase.Analytics): each event and its parameters appended as a line to analytics.log under persistentDataPath.
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Analytics
{
	public class Parameter
	{
		public string Name { get; private set; }
		public object Value { get; private set; }

		public Parameter(string parameterName, string parameterValue)
		{
			Name = parameterName;
			Value = parameterValue;
		}

		public Parameter(string parameterName, double parameterValue)
		{
			Name = parameterName;
			Value = parameterValue;
		}

		public override string ToString()
		{
			return Name + "=" + Convert.ToString(Value, CultureInfo.InvariantCulture);
		}
	}

	public static class FirebaseAnalytics
	{
		public const string EventLogin = "login";
		public const string EventEcommercePurchase = "ecommerce_purchase";
		public const string ParameterValue = "value";
		public const string ParameterCurrency = "currency";

		static bool collectionEnabled = true;

		public static void SetAnalyticsCollectionEnabled(bool enabled)
		{
			collectionEnabled = enabled;
		}

		public static void SetUserId(string id)
		{
			Append("user id " + id);
		}

		public static void LogEvent(string name)
		{
			LogEvent(name, new Parameter[0]);
		}

		public static void LogEvent(string name, params Parameter[] parameters)
		{
			// Names are not checked here, whereas Firebase rejects invalid event names; lines go
			// to a local file at once instead of being uploaded.
			var items = new List<string>();
			if (parameters != null)
				foreach (var p in parameters) items.Add(p.ToString());
			Append("event " + name + " {" + string.Join(", ", items) + "}");
		}

		static void Append(string line)
		{
			if (!collectionEnabled) return;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.AppendAllText(Path.Combine(Application.persistentDataPath, "analytics.log"),
				DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + " firebase " + line + "\n");
		}
	}
}
