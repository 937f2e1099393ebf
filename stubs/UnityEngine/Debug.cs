// Stand-in of Unity's Debug: log lines go to whoever listens (the host prints them with --log).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static event Action<string> Logged;
        static void Write(string kind, object message) { Logged?.Invoke(kind + (message == null ? "Null" : message.ToString())); }
        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Engine.LastException = exception; Write("Exception: ", exception); }
        /// <summary>
        /// Unity pauses the editor here; this stub only passes the text Debug.Break to the
        /// listeners, and play goes on.
        /// </summary>
        public static void Break() { Write("", "Debug.Break"); }
    }
}
