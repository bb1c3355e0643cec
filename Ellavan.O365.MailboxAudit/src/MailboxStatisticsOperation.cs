/*
 * Counts enumerated mailboxes by kind. BeforeEnumerationAction swaps in a zeroed
 * MailboxStatistics, EnumerationAction bumps one of four counters per mailbox, and
 * AfterEnumerationAction hands the filled object to the result handler. Mailboxes of any other
 * type are not counted.
 */
using Ellavan.ADA.ExchangeServer;
using Ellavan.O365.MailboxAuditLog;
using System;
using System.Diagnostics;

namespace Ellavan.O365.MailboxAudit
{
	/// <summary>
	/// Counts mailboxes and returns an instance of <see cref="MailboxStatistics"/>.
	/// </summary>
	public class MailboxStatisticsOperation : EnumeratorOperation<PSMailbox>
	{
		/// <summary>
		/// May be null, in which case the finished statistics are simply dropped.
		/// </summary>
		private readonly Action<MailboxStatistics> resultHandler;

		/// <summary>
		/// Also created here, so counting works even before BeforeEnumerationAction runs.
		/// </summary>
		private MailboxStatistics mailboxStatistics = new MailboxStatistics();

		public MailboxStatisticsOperation(Action<MailboxStatistics> resultHandler)
		{
			this.resultHandler = resultHandler;
		}

		public override void BeforeEnumerationAction()
		{
			mailboxStatistics = new MailboxStatistics();
		}

		public override void EnumerationAction(PSMailbox mailbox)
		{
			try
			{
				// Compares the type string with the enum member's name, ignoring case, so
				// "usermailbox" counts as a user mailbox; a type matching none of the four names
				// falls through uncounted.
				if (String.Equals(mailbox.Type, RecipientTypeDetails.UserMailbox.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					var userMailboxCount = mailboxStatistics.UserMailboxCount;
				    mailboxStatistics.UserMailboxCount = userMailboxCount + 1;
				}
				else if (String.Equals(mailbox.Type, RecipientTypeDetails.SharedMailbox.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					var sharedMailboxCount = mailboxStatistics.SharedMailboxCount;
				    mailboxStatistics.SharedMailboxCount = sharedMailboxCount + 1;
				}
				else if (String.Equals(mailbox.Type, RecipientTypeDetails.RoomMailbox.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					var roomMailboxCount = mailboxStatistics.RoomMailboxCount;
				    mailboxStatistics.RoomMailboxCount = roomMailboxCount + 1;
				}
				else if (String.Equals(mailbox.Type, RecipientTypeDetails.EquipmentMailbox.ToString(), StringComparison.OrdinalIgnoreCase))
				{
					var equipmentMailboxCount = mailboxStatistics.EquipmentMailboxCount;
				    mailboxStatistics.EquipmentMailboxCount = equipmentMailboxCount + 1;
				}
			}
			catch (Exception ex)
            {
				// A failure is traced and that mailbox skipped; enumeration carries on with the
				// next one.
				Trace.TraceError("Cannot count mailbox, details: " + ex.ToString());
            }
		}

		public override void AfterEnumerationAction()
		{
			// The handler gets the same instance that was counted into; a later
			// BeforeEnumerationAction replaces the field, not this object.
			resultHandler?.Invoke(mailboxStatistics);
		}
	}
}
