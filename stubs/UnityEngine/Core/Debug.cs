// Stand-in for the Unity engine (UnityEngine): Debug and the logger, writing to standard output.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        ILogHandler logHandler { get; set; }
        bool logEnabled { get; set; }
        void LogFormat(LogType logType, string format, params object[] args);
        void Log(LogType logType, object message);
        void Log(object message);
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }

        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;

        public void LogFormat(LogType logType, string format, params object[] args) { LogFormat(logType, null, format, args); }

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            if (logEnabled) logHandler.LogFormat(logType, context, format, args);
        }

        public void LogException(Exception exception, Object context)
        {
            if (logEnabled) logHandler.LogException(exception, context);
        }

        public void Log(LogType logType, object message) { LogFormat(logType, null, "{0}", message); }
        public void Log(object message) { Log(LogType.Log, message); }
    }

    // Writes each log line to standard output and raises Application.logMessageReceived.
    class ConsoleLogHandler : ILogHandler
    {
        /// <summary>
        /// The context object is ignored here; Unity uses it to highlight the object when the
        /// message is clicked in the editor's Console.
        /// </summary>
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            Write(logType, message, logType == LogType.Error || logType == LogType.Exception ? Environment.StackTrace : "");
        }

        public void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static void Write(LogType logType, string message, string stackTrace)
        {
            Console.WriteLine(logType == LogType.Log ? message : logType + ": " + message);
            if (logType == LogType.Exception) Console.WriteLine(stackTrace);
            Application.RaiseLog(message, stackTrace, logType);
        }
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger(new ConsoleLogHandler());

        public static void Log(object message) { unityLogger.Log(LogType.Log, message); }
        public static void Log(object message, Object context) { unityLogger.LogFormat(LogType.Log, context, "{0}", message); }
        public static void LogFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Log, format, args); }
        public static void LogFormat(Object context, string format, params object[] args) { unityLogger.LogFormat(LogType.Log, context, format, args); }
        public static void LogWarning(object message) { unityLogger.Log(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { unityLogger.LogFormat(LogType.Warning, context, "{0}", message); }
        public static void LogWarningFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Warning, format, args); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { unityLogger.LogFormat(LogType.Warning, context, format, args); }
        public static void LogError(object message) { unityLogger.Log(LogType.Error, message); }
        public static void LogError(object message, Object context) { unityLogger.LogFormat(LogType.Error, context, "{0}", message); }
        public static void LogErrorFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Error, format, args); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { unityLogger.LogFormat(LogType.Error, context, format, args); }
        public static void LogException(Exception exception) { unityLogger.LogException(exception, null); }
        public static void LogException(Exception exception, Object context) { unityLogger.LogException(exception, context); }

        /// <summary>
        /// These checks run in every build here; Unity's Debug.Assert calls are compiled only when
        /// UNITY_ASSERTIONS is defined, so release players drop them.
        /// </summary>
        public static void Assert(bool condition) { if (!condition) unityLogger.Log(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) unityLogger.Log(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) unityLogger.LogFormat(LogType.Assert, context, "{0}", message); }

        /// <summary>
        /// These draw nothing here; Unity draws the lines in the editor's Scene view, and in the
        /// Game view when gizmos are shown.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
    }
}
