// Stand-in for the game engine: its log, written to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// This stub has only Log, LogWarning and LogError taking a single message, unlike Unity's
    /// Debug, which also has LogFormat, LogException and overloads that take a context object.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(Text(message));
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + Text(message));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + Text(message));
        }

        private static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }
    }
}
