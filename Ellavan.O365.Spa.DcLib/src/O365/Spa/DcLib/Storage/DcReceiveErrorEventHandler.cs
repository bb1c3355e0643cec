/*
 * Delegate for receive errors, carrying the failing URL, severity and exception.
 */
using System;
using Ellavan.Common.DcLib;

namespace Ellavan.O365.Spa.DcLib.Storage
{
	public delegate void DcReceiveErrorEventHandler(object sender, string url, SeverityLevel severity, Exception ex);
}
