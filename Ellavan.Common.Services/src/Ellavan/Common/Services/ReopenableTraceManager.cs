/*
 * Sets up process-wide file tracing: picks a log name from the running assembly, adds a
 * TraceFileListener to Trace.Listeners with AutoFlush on, then writes an environment banner. The
 * listener is kept in a static field, so InitTracing must run before UpdateTraceParams, which
 * changes that listener's reopen interval and the global trace level. Each InitTracing call adds
 * another listener and replaces the stored one.
 */
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System;

namespace Ellavan.Common.Services
{
	public class ReopenableTraceManager
	{
		static TraceFileListener traceListener;  

		static Assembly GetCurAssembly()
		{
			// The entry assembly is null when the process was not started from a managed
			// executable, so a fallback is needed.
			Assembly curAsm = Assembly.GetEntryAssembly();
            if (curAsm == null)
                curAsm = Assembly.GetCallingAssembly() ?? Assembly.GetExecutingAssembly();
			return curAsm;
		}

		public static void InitTracing()
		{
			// Goes through the two-string overload, so the log is named after the assembly and
			// sits in its folder.
			InitTracing(null, null);
		}

		public static void InitTracing(string folderPath)
		{
			InitTracingInternal(folderPath, null, GetCurAssembly());
		}

        public static void InitTracing(string folderPath, string fileNameSuffix)
        {
            InitTracingInternal(folderPath, fileNameSuffix, GetCurAssembly());
        }

		static void InitTracingInternal(string folderPath, string fileNameSuffix, Assembly curAsm)
		{
			string traceName;
			if (string.IsNullOrEmpty(fileNameSuffix))
			{
				traceName = Path.GetFileNameWithoutExtension(curAsm.Location);
			}
			else
			{
				// E.g. assembly "Svc.exe" with suffix "worker" gives "Svc.worker", then
				// "Svc.worker.log".
				traceName = Path.GetFileNameWithoutExtension(curAsm.Location) + "." + fileNameSuffix;
			}

		    if (string.IsNullOrEmpty(folderPath))
		        folderPath = Path.GetDirectoryName(curAsm.Location);
			
		    string logPath = folderPath;
			// Failure to create the folder is swallowed; the listener is still created on that
			// path.
			try
			{
				if (!Directory.Exists(logPath))
				{
					Directory.CreateDirectory(logPath);
				}
			}
			catch (Exception)
			{

			}

			traceListener = new TraceFileListener(Path.Combine(logPath, traceName + @".log"));
			AddTraceListener(traceListener);
			TraceEnvironmentInformation(curAsm);
		}

		public static void UpdateTraceParams(TracingSettings settings)
		{
			UpdateTraceParams(settings.ReopenTimeMsec, settings.Level);
		}

		public static void UpdateTraceParams(int ReopenTimeMilliseconds, RichTraceLevel traceLevel)
		{
			Trace.TraceInformation("Updating trace parameters: reopen time:{0} level:{1}", ReopenTimeMilliseconds, traceLevel);
			// Updates the listener's reopen timing and level, then the level TraceHelper filters
			// by.
			traceListener.UpdateTraceInterval(ReopenTimeMilliseconds, traceLevel);
			TraceHelper.TraceLevel = traceLevel;
		}

		private static void AddTraceListener(TraceListener listener)
		{
			try
			{
				Trace.Listeners.Add(listener);
			    // With AutoFlush on, each trace write is flushed to the file at once.
			    Trace.AutoFlush = true;
			}
			catch (Exception ex)
			{
				string msg = "Error while initializing tracing. Ex=" + ex.ToString();
				Trace.TraceError(msg);
			}
		}

		static void TraceEnvironmentInformation(Assembly curAsm)
		{
			try
			{
				// A 200-character line of '=' brackets the heading so the banner stands out in the
				// log.
				string separator = new string('=', 200);
				Trace.TraceInformation(separator);
				const string traceInformation = "[Environment Information]";
				Trace.TraceInformation(traceInformation);
				Trace.TraceInformation(separator);
				EnvironmentTraceHelper.TraceEnvironmentInformation(curAsm);
			}
			catch (Exception ex)
			{
				Trace.TraceError("Trace environment information failed: " + ex.ToString());
			}
		}
	}
}
