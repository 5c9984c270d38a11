// Stand-in for Unity's UnityEngine.Debug and ILogger (engine logging, written to standard error; not the real Unity code).
using System;

namespace UnityEngine
{
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public static class Debug
    {
        class ConsoleLogger : ILogger
        {
            public bool logEnabled { get; set; } = true;
        }

        public static ILogger unityLogger { get; } = new ConsoleLogger();

        static void Write(string prefix, object message)
        {
            if (unityLogger.logEnabled) Console.Error.WriteLine(prefix + message);
        }

        public static void Log(object message) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
    }
}
