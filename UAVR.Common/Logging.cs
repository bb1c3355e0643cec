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
        // Used by 175: the message is a format, filled with the arguments.
        void Debug(string format, params object[] args);
        void Info(string format, params object[] args);
        void Fatal(string message, params object[] args);
        /// <summary>The message, then the exception with its inner exceptions.</summary>
        void ErrorInner(string message, Exception exception);
        void FatalInner(string message, Exception exception);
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

        public void Debug(string format, params object[] args) => Write("DEBUG", format, args);

        public void Info(string format, params object[] args) => Write("INFO", format, args);

        public void Fatal(string message, params object[] args) => Write("FATAL", message, args);

        public void ErrorInner(string message, Exception exception) => Write("ERROR", message, new object[] { exception });

        public void FatalInner(string message, Exception exception) => Write("FATAL", message, new object[] { exception });

        /// <summary>A message with placeholders ({0}) is filled with the arguments; otherwise they follow it.</summary>
        void Write(string level, string message, object[] args)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} [{name}] ";
            if (args != null && args.Length > 0 && message != null && message.Contains("{0"))
            {
                try
                {
                    line += string.Format(message, args);
                }
                catch (FormatException)
                {
                    line += message + " " + string.Join(" ", args);
                }
            }
            else
            {
                line += message;
                if (args != null && args.Length > 0)
                    line += " " + string.Join(" ", args);
            }
            Trace.WriteLine(line);
        }
    }

    /// <summary>Sets up where a program's trace goes.</summary>
    public abstract class LogConfigurator
    {
        public abstract void Configure();
    }

    /// <summary>Sends the server's trace to UAVRServer.log beside the program.</summary>
    public class ServerLogConfigurator : LogConfigurator
    {
        public const string LogFileName = "UAVRServer.log";

        public override void Configure()
        {
            Trace.Listeners.Add(new TextWriterTraceListener(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LogFileName)));
            Trace.AutoFlush = true;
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
