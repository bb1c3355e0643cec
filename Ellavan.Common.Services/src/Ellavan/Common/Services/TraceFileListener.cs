using System;
using System.Diagnostics;
using System.IO;

namespace Ellavan.Common.Services
{
    /// <summary>
    /// Writes trace output to one file and closes and reopens it every reopen interval, so the file
    /// can be moved or removed while the process runs. Events above the trace level are dropped.
    /// </summary>
    public class TraceFileListener : TraceListener
    {
        private readonly string m_fileName;
        private readonly object m_sync = new object();
        private StreamWriter m_writer;
        private DateTime m_openedAt;
        private int m_reopenMilliseconds = 60000;
        private RichTraceLevel m_level = RichTraceLevel.Debug;

        public TraceFileListener(string fileName)
        {
            m_fileName = fileName;
        }

        public void UpdateTraceInterval(int reopenMilliseconds, RichTraceLevel level)
        {
            lock (m_sync)
            {
                m_reopenMilliseconds = reopenMilliseconds;
                m_level = level;
            }
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            if (IsEnabled(eventType))
                base.TraceEvent(eventCache, source, eventType, id, format, args);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            if (IsEnabled(eventType))
                base.TraceEvent(eventCache, source, eventType, id, message);
        }

        public override void Write(string message)
        {
            lock (m_sync)
            {
                GetWriter().Write(message);
            }
        }

        public override void WriteLine(string message)
        {
            lock (m_sync)
            {
                GetWriter().WriteLine(message);
            }
        }

        public override void Flush()
        {
            lock (m_sync)
            {
                m_writer?.Flush();
            }
        }

        public override void Close()
        {
            lock (m_sync)
            {
                m_writer?.Dispose();
                m_writer = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        private bool IsEnabled(TraceEventType eventType)
        {
            RichTraceLevel needed;
            switch (eventType)
            {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    needed = RichTraceLevel.Error;
                    break;
                case TraceEventType.Warning:
                    needed = RichTraceLevel.Warning;
                    break;
                case TraceEventType.Information:
                    needed = RichTraceLevel.Info;
                    break;
                default:
                    needed = RichTraceLevel.Verbose;
                    break;
            }
            return m_level >= needed;
        }

        private StreamWriter GetWriter()
        {
            if (m_writer != null && (DateTime.Now - m_openedAt).TotalMilliseconds >= m_reopenMilliseconds)
            {
                m_writer.Dispose();
                m_writer = null;
            }
            if (m_writer == null)
            {
                m_writer = new StreamWriter(new FileStream(m_fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete));
                m_writer.AutoFlush = true;
                m_openedAt = DateTime.Now;
            }
            return m_writer;
        }
    }
}
