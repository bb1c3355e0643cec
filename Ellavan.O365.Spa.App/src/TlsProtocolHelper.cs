/*
 * Enables TLS versions on the process-wide ServicePointManager, using the configured mask or, with
 * no config or a zero mask, Tls, Tls11 and Tls12.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Net;

using Ellavan.Spa.Web.SpaOnlineHost.Resources;

public sealed class TlsProtocolHelper
{
	public static void EnableTls(SslConfigElement sslConfig)
	{
		if (sslConfig == null || sslConfig.SslProtocolMask == 0)
		{
			SetSecurityProtocol((int)SecurityProtocolType.Tls);
			SetSecurityProtocol((int)SecurityProtocolType.Tls11);
			SetSecurityProtocol((int)SecurityProtocolType.Tls12);
		}
		else
		{
			SetSecurityProtocol(sslConfig.SslProtocolMask);
		}
	}

	private static void SetSecurityProtocol(int securityProtocol)
	{
		try
		{
			// OR-ing keeps already enabled protocols; an unsupported value is only traced, and the
			// TRACE define keeps that call compiled.
			ServicePointManager.SecurityProtocol |= (SecurityProtocolType)securityProtocol;
		}
		catch (NotSupportedException)
		{
			string message = string.Format(HostStrings.NotSupportedSecurityProtocolErrorMessage, securityProtocol);
			Trace.TraceInformation(message);
		}
	}
}
