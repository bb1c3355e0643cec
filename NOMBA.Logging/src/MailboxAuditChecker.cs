/*
 * Checks the mailboxes on one service host over a remote PowerShell connection and turns on
 * auditing for each mailbox whose audit settings differ from the expected admin and delegate
 * action lists, appending ServiceRecord entries to the caller's list. AuditService opens the
 * connection and hands it to AuditMailboxes. AuditMailboxes loads settings, enumerates mailboxes,
 * and for each one checks its log age limit and configuration before running the enable command.
 * Failures are caught at three levels (connection, enumeration, single mailbox), and each level
 * adds an Error record and a trace entry instead of rethrowing. The expected action lists are
 * static and set once by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Common.Services.Security;
using Ellavan.Powershell;
using Ellavan.Powershell.Exchange;
using Ellavan.Common.Services.Threading;
using NOMBA.Logging;
using NOMBA.Powershell.Settings;
using NOMBA.PowershellHelpers;

internal sealed class MailboxAuditChecker
{
	/// <summary>
	/// Filled by the static constructor and compared against each mailbox's AuditAdmin list in
	/// IsAuditConfigured.
	/// </summary>
	private static string[] expectedAdminActions;

	private static string[] expectedDelegateActions;

	static MailboxAuditChecker()
	{
		// Split on commas with no trimming, so any spaces around an entry stay part of that name.
		MailboxAuditChecker.expectedAdminActions = StringResolver.Resolve(2138891090).Split(new char[] { ',' });
		MailboxAuditChecker.expectedDelegateActions = StringResolver.Resolve(2138891040).Split(new char[] { ',' });
	}

	public static void AuditService(CommandLineArguments arguments, IList<ServiceRecord> records)
	{
		try
		{
			WatchDogSignal watchDogSignal = new WatchDogSignal();
			// The using block disposes the connection after every mailbox is processed, even if
			// AuditMailboxes throws.
			using (PowershellConnection powershellConnection = MailboxAuditChecker.OpenConnection(arguments.GetServiceHost(), arguments.GetUserName(), arguments.GetPassword()))
			{
				MailboxAuditChecker.AuditMailboxes(powershellConnection, arguments, watchDogSignal, records);
			}
		}
		catch (Exception ex)
		{
			// AuditMailboxes catches its own exceptions, so this handler mostly sees failures from
			// OpenConnection, reported as one Error record for the whole host.
			string text = string.Format(LocalizedStrings.GetLocalizedStringTwo(), arguments.GetServiceHost(), ex.Message);
			records.Add(new ServiceRecord
			{
				Message = text,
				Location = arguments.GetServiceHost(),
				Status = Status.Error
			});
			Trace.TraceError(StringResolver.Resolve(2138891399), new object[] { ex.ToString() });
		}
	}

	private static void AuditMailboxes(PowershellConnection connection, CommandLineArguments arguments, WatchDogSignal watchDogSignal, IList<ServiceRecord> records)
	{
		try
		{
			// Settings are reloaded on every audit run, and their mailbox types go to the
			// enumerator along with the timeout.
			NombaSettingsXml nombaSettings = new NombaSettingsManager(ConfigurationService.GetArchivePath()).Load();
			List<string> supportedMailboxTypes = nombaSettings.SupportedMailboxTypes;
			MailboxEnumerator mailboxEnumerator = new MailboxEnumerator(arguments.GetTimeout(), supportedMailboxTypes);
			foreach (PSMailbox psmailbox in mailboxEnumerator.GetMailboxes(connection, arguments.GetServiceHost(), arguments.GetServiceUser()))
			{
				// The per-mailbox try means a failing mailbox adds one Error record and the loop
				// moves on to the next mailbox.
				try
				{
					// Runs before the configuration check and whatever its result, so one mailbox
					// can get a Warning and still be enabled.
					MailboxAuditChecker.CheckAuditLogAgeLimit(psmailbox, arguments.GetServiceHost(), records);
					if (!MailboxAuditChecker.IsAuditConfigured(psmailbox))
					{
						// Signalled once for each mailbox that needs an enable command, just
						// before that command runs.
						watchDogSignal.Signal();
						MailboxAuditChecker.EnableMailboxAudit(connection, psmailbox, records);
					}
					else
					{
						Trace.TraceInformation(StringResolver.Resolve(2138891352) + psmailbox.DisplayName + StringResolver.Resolve(2138891337));
					}
				}
				catch (Exception ex)
				{
					string text = string.Format(LocalizedStrings.GetLocalizedStringOne(), psmailbox.ToString(), ex.Message);
					records.Add(new ServiceRecord
					{
						Message = text,
						Location = arguments.GetServiceHost(),
						Status = Status.Error
					});
					Trace.TraceError(StringResolver.Resolve(2138891374), new object[] { psmailbox.ToString(), ex.ToString() });
				}
			}
		}
		catch (Exception ex2)
		{
			// Reached when loading settings or enumerating fails, which stops the remaining
			// mailboxes; records added so far are kept.
			string failureMessage = string.Format(LocalizedStrings.GetLocalizedStringThree(), arguments.GetServiceHost(), ex2.Message);
			records.Add(new ServiceRecord
			{
				Message = failureMessage,
				Location = arguments.GetServiceHost(),
				Status = Status.Error
			});
			Trace.TraceError(StringResolver.Resolve(2138891305), new object[] { ex2.ToString() });
		}
	}

	private static void CheckAuditLogAgeLimit(PSMailbox mailbox, string location, IList<ServiceRecord> records)
	{
		// With a limit of 5 the mailbox gets a trace warning and a Warning record; 7 or more adds
		// nothing.
		if (mailbox.AuditLogAgeLimit < 7)
		{
			string format = StringResolver.Resolve(2138891747);
			object[] args = new object[]
			{
				mailbox.ToString(),
				mailbox.AuditLogAgeLimit.ToString()
			};
			Trace.TraceWarning(format, args);
			string text = string.Format(LocalizedStrings.GetLocalizedStringFour(), mailbox.Identity, mailbox.AuditLogAgeLimit.ToString());
			records.Add(new ServiceRecord
			{
				Message = text,
				Location = location,
				Status = Status.Warning
			});
		}
	}

	private static void EnableMailboxAudit(PowershellConnection connection, PSMailbox mailbox, IList<ServiceRecord> records)
	{
		// The mailbox's distinguished name is escaped and put into a resolved command template,
		// then the result runs on a command object that is disposed afterwards.
		string text = string.Format(StringResolver.Resolve(2138891699), MailboxAuditChecker.EscapeIdentity(mailbox.DistinguishedName));
		using (IPowershellCommand powershellCommand = connection.CreateCommand())
		{
			powershellCommand.Execute(text);
			string format = StringResolver.Resolve(2138891920);
			object[] args = new object[] { mailbox };
			Trace.TraceInformation(format, args);
		}
	}

	private static string EscapeIdentity(string identity)
	{
		// Every occurrence of one resolved string is replaced with another before the identity
		// goes into command text.
		return identity.Replace(StringResolver.Resolve(2138891966), StringResolver.Resolve(2138891942));
	}

	private static PowershellConnection OpenConnection(string computerName, string userName, string password)
	{
		Exchange2010ConnectionStringBuilder exchange2010ConnectionStringBuilder = new Exchange2010ConnectionStringBuilder(true)
		{
			ComputerName = computerName,
			UserName = userName,
			Password = password
		};
		string text = StringResolver.Resolve(2138891949);
		object[] array = new object[] { computerName };
		Trace.TraceInformation(text, array);
		int attemptLimit = IntervalDefaults.GetAttemptLimit();
		int minuteInterval = IntervalDefaults.GetMinuteInterval();
		// The password becomes a SecureString, and the retry settings (attempt limit and the two
		// intervals) are passed into the connection.
		PowershellConnection powershellConnection = new PowershellConnection(exchange2010ConnectionStringBuilder.ConnectionString, userName, SecureStringServices.StringToSecureString(password), attemptLimit, minuteInterval, IntervalDefaults.GetHalfMinuteInterval());
		// If Open throws, the exception reaches AuditService's handler and no connection is
		// returned.
		powershellConnection.Open(StringResolver.Resolve(2138891891));
		Trace.TraceInformation(StringResolver.Resolve(2138891777), new object[] { computerName });
		return powershellConnection;
	}

	/// <summary>
	/// A mailbox counts as configured only if auditing is enabled and both action lists match; any
	/// single mismatch leads to an enable.
	/// </summary>
	private static bool IsAuditConfigured(PSMailbox mailbox)
	{
		if (!mailbox.AuditEnabled)
		{
			return false;
		}
		if (!MailboxAuditChecker.ActionsMatch(mailbox.AuditAdmin, MailboxAuditChecker.expectedAdminActions))
		{
			return false;
		}
		if (!MailboxAuditChecker.ActionsMatch(mailbox.AuditDelegate, MailboxAuditChecker.expectedDelegateActions))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Compares like a set, ignoring order: two nulls match, one null does not, the lengths must be
	/// equal, and every actual entry must be found in expected, ignoring case. Because duplicates
	/// are not checked, actual {A, A} against expected {A, B} returns true.
	/// </summary>
	private static bool ActionsMatch(string[] actual, string[] expected)
	{
		if ((actual == null && expected != null) || (actual != null && expected == null))
		{
			return false;
		}
		if (actual == null && expected == null)
		{
			return true;
		}
		if (actual.Length != expected.Length)
		{
			return false;
		}
		foreach (string text in actual)
		{
			if (!expected.Contains(text, new MailboxAuditChecker.CaseInsensitiveComparer()))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Equals ignores case; GetHashCode lowercases its input so strings that are equal ignoring
	/// case hash the same, and it throws on null.
	/// </summary>
	internal sealed class CaseInsensitiveComparer : IEqualityComparer<string>
	{
		public bool Equals(string x, string y)
		{
			return string.Compare(x, y, true) == 0;
		}

		public int GetHashCode(string value)
		{
			return value.ToLower().GetHashCode();
		}
	}
}
