/*
 * Normalises a record in place by stripping a [Warning] or [Error] marker from its message and
 * setting its status to match.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
	public class LegacyMessageParser
	{
		public bool TryParseRecord(ServiceRecord record)
		{
			string text; 
			Status state;
			const string warningPrefix = "[Warning]";
			const string errorPrefix = "[Error]";

			// remember previous values
			string prevLocation = record.Location;

			text = string.Empty;
			state = record.Status;
			try
			{
				// Warning is checked first, so a message with both markers becomes Warning and
				// keeps its [Error] text. Replace removes every occurrence, so " [Error] disk full
				// " becomes "disk full" with Status Error.
				if (record.Message.Contains(warningPrefix))
				{
					text = record.Message.Replace(warningPrefix, string.Empty).Trim();
					state = Status.Warning;
				}
				else if (record.Message.Contains(errorPrefix))
				{
					text = record.Message.Replace(errorPrefix, string.Empty).Trim();
					state = Status.Error;
				}
				else
				{
					text = record.Message.Trim();
				}
			}
			catch (Exception ex)
			{
				// A null Message throws and lands here; the record is left unchanged and false is
				// returned.
				Trace.TraceError(ex.ToString());
				return false;
			}

			// return back the previous values
			record.Message = text;
			record.Status = state;
			record.Location = prevLocation;

			return true;
		}
	}
}
