/*
 * Fallback tracing values: Warning level, size 300, 10 files and a 5000 ms reopen time.
 */
namespace Ellavan.Auditing.Services
{
	using Ellavan.Common.Services;

	public class TracingSettingsDefaultValues
	{
		public static readonly RichTraceLevel Level = RichTraceLevel.Warning;
		public const int LogSize = 300;
		public const int FilesCount = 10;
		public const int ReopenTimeMsec = 5000;
	}
}
