// Stand-in for UnityEngine's Debug: the log goes to standard output (the engine cannot be had here).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static readonly object gate = new object();

        public static void Log(object message) => Write(null, message, null);

        public static void Log(object message, Object context) => Write(null, message, context);

        public static void LogWarning(object message) => Write("Warning: ", message, null);

        public static void LogWarning(object message, Object context) => Write("Warning: ", message, context);

        public static void LogError(object message) => Write("Error: ", message, null);

        public static void LogError(object message, Object context) => Write("Error: ", message, context);

        public static void LogException(Exception exception) => Write("Exception: ", exception, null);

        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception, context);

        /// <summary>
        /// The context is ignored here, whereas Unity links the entry to its context object; each
        /// entry is one prefixed line on standard output.
        /// </summary>
        private static void Write(string prefix, object message, Object context)
        {
            lock (gate)
            {
                Console.Out.WriteLine(prefix + (message?.ToString() ?? "Null"));
                Console.Out.Flush();
            }
        }
    }
}
