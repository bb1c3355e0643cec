// Part of UAVR.Common, missing from the tree and written from its callers (158, 174, 175).
using System;
using System.Diagnostics;
using System.IO;

namespace UAVR.Common
{
    /// <summary>A named logger; the arguments (exceptions, values) are written after the message.</summary>
    public interface ILogger
    {
        void Error(string message, params object[] args);
        void Warning(string message, params object[] args);
    }

    /// <summary>Writes through System.Diagnostics.Trace, each line headed by time, level and logger name.</summary>
    public class CommonLogger : ILogger
    {
        readonly string name;

        public CommonLogger(string name)
        {
            this.name = name;
        }

        public void Error(string message, params object[] args) => Write("ERROR", message, args);

        public void Warning(string message, params object[] args) => Write("WARN", message, args);

        void Write(string level, string message, object[] args)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} [{name}] {message}";
            if (args != null && args.Length > 0)
                line += " " + string.Join(" ", args);
            Trace.WriteLine(line);
        }
    }

    /// <summary>Sends the agent's trace to UAVRAgent.log beside the program.</summary>
    public class AgentLogConfigurator
    {
        public const string LogFileName = "UAVRAgent.log";

        public void Configure()
        {
            Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LogFileName)));
            Trace.AutoFlush = true;
        }
    }
}
