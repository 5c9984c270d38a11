// Stand-in for Unity's UnityEngine.Debug and ILogger (engine logging, written to standard error and to Application.logMessageReceived; not the real Unity code).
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

        static void Write(LogType type, string prefix, object message)
        {
            if (!unityLogger.logEnabled) return;
            Console.Error.WriteLine(prefix + message);
            Application.logMessageReceived?.Invoke(message?.ToString(), "", type);
        }

        public static void Log(object message) => Write(LogType.Log, "", message);
        public static void LogWarning(object message) => Write(LogType.Warning, "Warning: ", message);
        public static void LogError(object message) => Write(LogType.Error, "Error: ", message);
    }
}
