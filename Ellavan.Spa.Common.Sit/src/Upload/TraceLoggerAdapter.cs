/*
 * Adapts the Deprecated.Common trace logger to the SitLib Utils ITraceLogger interface. Each of
 * the eight methods passes its arguments unchanged to the method of the same name on the wrapped
 * logger.
 */
using Ellavan.Spa.Common.Sit.Deprecated.Common;

namespace Ellavan.Spa.Common.Sit.Upload
{
	internal class TraceLoggerAdapter : Ellavan.Common.SitLib.Utils.ITraceLogger
	{
		private ITraceLogger logger;

		public TraceLoggerAdapter(ITraceLogger logger)
		{
			this.logger = logger;
		}

		public void TraceError(string message)
		{
			logger.TraceError(message);
		}

		/// <summary>
		/// The format and args are passed through as given, so any formatting is left to the
		/// wrapped logger.
		/// </summary>
		public void TraceError(string format, params object[] args)
		{
			logger.TraceError(format, args);
		}

		public void TraceInformation(string message)
		{
			logger.TraceInformation(message);
		}

		public void TraceInformation(string format, params object[] args)
		{
			logger.TraceInformation(format, args);
		}

		public void TraceVerbose(string message)
		{
			logger.TraceVerbose(message);
		}

		public void TraceVerbose(string format, params object[] args)
		{
			logger.TraceVerbose(format, args);
		}

		public void TraceWarning(string message)
		{
			logger.TraceWarning(message);
		}

		public void TraceWarning(string format, params object[] args)
		{
			logger.TraceWarning(format, args);
		}
	}
}
