/*
 * Checks that an Exchange PowerShell session to a server can be opened and that admin audit
 * logging is on there. It also reports whether the warning formatter finds anything to flag in the
 * audit config.
 */
using System.Security;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Exchange2010;
using Ellavan.Common.Services;

internal static class ExchangeAuditChecker
{
	private static AALDataCollectionDataFormatter warningFormatter = new AALDataCollectionDataFormatter(new AALAutoAuditWarningBuilder());

	public static bool TestExchangeConnection(string server, string userName, SecureString password, out bool noWarnings)
	{
		ThrowHelper.ThrowIfNull(server, ResourceStrings.GetString(-1403061391));
		// A failed session leaves noWarnings true and returns false, since the config is never
		// read.
		noWarnings = true;
		bool isValid = true;
		EcrPowerShell ecrPowerShell = new EcrPowerShell(server, userName, password);
		try
		{
			ecrPowerShell.CheckSession();
		}
		catch
		{
			isValid = false;
		}
		if (isValid)
		{
			EcrPowerShell.AdminAuditLogConfig adminAuditLogConfig = ecrPowerShell.GetAdminAuditLogConfig(string.Empty);
			isValid &= IsAdminAuditEnabled(adminAuditLogConfig, server);
			// Warnings are counted even when audit logging is off, so the two results are reported
			// independently.
			noWarnings = warningFormatter.FormatWarnings(adminAuditLogConfig, server).Count == 0;
		}
		return isValid;
	}

	public static bool IsAdminAuditEnabled(EcrPowerShell.AdminAuditLogConfig config, string server)
	{
		return config.AdminAuditLogEnabled;
	}
}
