/*
 * Session record: 64-bit id, date and zero-session flag, all settable.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
	public interface IConfRepSession
	{
		Int64 SessionId { get; set; }
		DateTime SessionDate { get; set; }
		Boolean ZeroSession { get; set; }
	}
}
