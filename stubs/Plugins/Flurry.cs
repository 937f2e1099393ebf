// Stand-in of the Flurry Unity plugin (namespace Analytics, Flurry : MonoSingleton<Flurry>): each event and its parameters appended as a line to analytics.log under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Analytics
{
	public enum LogLevel
	{
		CriticalOnly
	}

	public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
	{
		static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						var go = new GameObject(typeof(T).Name);
						DontDestroyOnLoad(go);
						instance = go.AddComponent<T>();
					}
				}
				return instance;
			}
		}
	}

	public sealed class Flurry : MonoSingleton<Flurry>
	{
		readonly List<string> timedEvents = new List<string>();

		/// <summary>
		/// The level is ignored here; the plugin sets how much Flurry logs to the console.
		/// </summary>
		public void SetLogLevel(LogLevel level)
		{
		}

		public void StartSession(string iOSApiKey, string androidApiKey)
		{
			Append("session start key=" + androidApiKey);
		}

		public void LogUserID(string id)
		{
			Append("user id " + id);
		}

		public void LogEvent(string eventName)
		{
			Append("event " + eventName);
		}

		public void LogEvent(string eventName, Dictionary<string, string> parameters)
		{
			Append("event " + eventName + Format(parameters));
		}

		public void BeginLogEvent(string eventName)
		{
			timedEvents.Add(eventName);
			Append("begin " + eventName);
		}

		public void BeginLogEvent(string eventName, Dictionary<string, string> parameters)
		{
			timedEvents.Add(eventName);
			Append("begin " + eventName + Format(parameters));
		}

		public void EndLogEvent(string eventName)
		{
			if (!timedEvents.Remove(eventName)) return;
			Append("end " + eventName);
		}

		public void LogError(string errorID, string message)
		{
			Append("error " + errorID + ": " + message);
		}

		static string Format(Dictionary<string, string> parameters)
		{
			var items = new List<string>();
			if (parameters != null)
				foreach (var pair in parameters) items.Add(pair.Key + "=" + pair.Value);
			return " {" + string.Join(", ", items) + "}";
		}

		void Append(string line)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			// Lines stay in a local file here instead of being sent to Flurry's servers.
			File.AppendAllText(Path.Combine(Application.persistentDataPath, "analytics.log"),
				DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) + " flurry " + line + "\n");
		}
	}
}
