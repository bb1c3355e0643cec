/*
 * Holds a single flag that records whether the initial summary report was sent, and ToString
 * formats that flag for trace output.
 */
using System;

namespace Ellavan.O365.AzureAd
{
	public class InitialDataCollectionSettings
	{
		private bool _initialReportSent;

		public bool InitialSummaryReportSent
		{
			get { return _initialReportSent; }
			set { _initialReportSent = value; }
		}

		public override string ToString()
		{
			return String.Format("Initial summary report was sent : [{0}].", this.InitialSummaryReportSent);
		}
	}
}
