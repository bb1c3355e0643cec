/*
 * Holds two switches for the mailbox saver: commit the writer when enumeration ends (default on)
 * and keep serialization data (default off).
 */
namespace Ellavan.O365.MailboxAudit
{
	internal class MailboxSaverOperationOptions
	{
		private bool _includeSerializationData = false;
		private bool _commit = true;

		public bool Commit { get { return _commit; } set { _commit = value; } }

		public bool IncludeSerializationData
		{
			get { return _includeSerializationData; }
			set { _includeSerializationData = value; }
		}
	}
}
