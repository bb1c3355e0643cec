namespace Ellavan.Auditing.Services
{
	using System.Diagnostics;
	using Ellavan.Common.Services;

	/// <summary> Creates default tracing settings values. </summary>
	public class TracingSettingsFactory
	{
		/// <summary> Gets default tracing settings. </summary>
		/// <returns> Returns tracing settings with default values. </returns>
		public static TracingSettings CreateDefaultTracingSettings()
		{
			// Traced so logs show that defaults were used instead of a settings file.
			Trace.TraceInformation("Using default tracing settings");
			return new TracingSettings
			{
				LogSize = TracingSettingsDefaultValues.LogSize,
				FilesCount = TracingSettingsDefaultValues.FilesCount,
				Level = TracingSettingsDefaultValues.Level,
				ReopenTimeMsec = TracingSettingsDefaultValues.ReopenTimeMsec
			};
		}
	}
}
