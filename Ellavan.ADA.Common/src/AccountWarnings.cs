/*
 * Turns an account warning reason into a message, writes a warning trace and then always throws,
 * so ThrowAccountWarning never returns normally to its caller.
 */
using System;
using System.Diagnostics;
using Ellavan.ADA.Common.Validation;

internal static class AccountWarnings
{
	public static void ThrowAccountWarning(AccountWarningReason reason, string details)
	{
		string message = AccountWarnings.GetWarningMessage(reason, details);
		// The trace shows the caller's details when they are given, and the built message when
		// they are empty.
		Trace.TraceWarning(string.Format(ResourceStrings.GetString(-1403155631), string.IsNullOrEmpty(details) ? message : details, reason));
		// Only LocalAdminIssue raises AccountWarningException; every other reason raises a plain
		// Exception, including unknown reasons that GetWarningMessage maps to an empty message.
		if (reason.Equals(AccountWarningReason.LocalAdminIssue))
		{
			throw new AccountWarningException(message);
		}
		throw new Exception(message);
	}

	private static string GetWarningMessage(AccountWarningReason reason, string details)
	{
		switch (reason)
		{
		case AccountWarningReason.DomainConnectionIssue:
		case AccountWarningReason.AccountGeneralIssue:
		case AccountWarningReason.ParseAccountIssue:
			return ResourceStrings.GetString(-1403155651) + details;
		case AccountWarningReason.LogonAsBatchJobIssue:
			return ResourceStrings.GetString(-1403157294) + details;
		case AccountWarningReason.LocalAdminIssue:
			return ResourceStrings.GetString(-1403157428);
		default:
			return string.Empty;
		}
	}
}
