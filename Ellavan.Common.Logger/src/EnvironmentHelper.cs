using System;
using System.Diagnostics;
using System.Text;

/// <summary>
/// Written for the build: the text of a log file header (DefaultHeaderMessageProvider). Says which
/// process on which machine and system writes the file, ending with a line break since headers are
/// written as they are.
/// </summary>
internal static class EnvironmentHelper
{
	public static string GetEnvironmentInfoMessage()
	{
		using (Process process = Process.GetCurrentProcess())
		{
			var builder = new StringBuilder();
			builder.AppendLine(string.Format("Process: {0} (PID {1}), started {2:u}", process.ProcessName, process.Id, process.StartTime.ToUniversalTime()));
			builder.AppendLine(string.Format("Machine: {0}, user: {1}\\{2}", Environment.MachineName, Environment.UserDomainName, Environment.UserName));
			builder.AppendLine(string.Format("OS: {0}, 64-bit process: {1}, CLR: {2}", Environment.OSVersion, Environment.Is64BitProcess, Environment.Version));
			return builder.ToString();
		}
	}
}
