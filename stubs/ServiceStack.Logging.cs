// Stand-in for ServiceStack.Logging (package ServiceStack.Interfaces), which no registry here
// serves: only the logging members that src/ calls.
using System;

namespace ServiceStack.Logging
{
    public interface ILog
    {
        bool IsDebugEnabled { get; }
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void InfoFormat(string format, params object[] args);
    }

    public static class LogManager
    {
        /// <summary>
        /// This stub types LogFactory as ConsoleLogFactory, where ServiceStack types it as
        /// ILogFactory, so only a console factory can be set here.
        /// </summary>
        public static ConsoleLogFactory LogFactory { get; set; }

        /// <summary>
        /// Without a factory the logger writes nothing.
        /// </summary>
        public static ILog GetLogger(Type type) => LogFactory?.GetLogger(type) ?? new ConsoleLogger(type, false, false);
    }

    public class ConsoleLogFactory
    {
        private readonly bool debugEnabled;

        public ConsoleLogFactory(bool debugEnabled)
        {
            this.debugEnabled = debugEnabled;
        }

        public ILog GetLogger(Type type) => new ConsoleLogger(type, debugEnabled, true);
    }

    internal class ConsoleLogger : ILog
    {
        private readonly string name;
        private readonly bool infoEnabled;

        public ConsoleLogger(Type type, bool debugEnabled, bool infoEnabled)
        {
            name = type.Name;
            IsDebugEnabled = debugEnabled;
            this.infoEnabled = infoEnabled;
        }

        public bool IsDebugEnabled { get; }

        public void Debug(object message)
        {
            if (IsDebugEnabled) Console.WriteLine("DEBUG " + name + ": " + message);
        }

        public void DebugFormat(string format, params object[] args) => Debug(string.Format(format, args));

        public void InfoFormat(string format, params object[] args)
        {
            if (infoEnabled) Console.WriteLine("INFO " + name + ": " + string.Format(format, args));
        }
    }
}
