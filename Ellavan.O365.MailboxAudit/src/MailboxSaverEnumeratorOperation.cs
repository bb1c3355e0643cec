using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;
using Ellavan.O365.MailboxAuditLog;
using Ellavan.ADA.ExchangeServer;

#pragma warning disable 0612
#pragma warning disable 0618

namespace Ellavan.O365.MailboxAudit
{
	/// <summary>
	/// Appends each enumerated mailbox to a transactional writer, skipping those the filter
	/// matches, and commits when enumeration finishes if Options.Commit is set.
	/// </summary>
	class MailboxSaverEnumeratorOperation : EnumeratorOperation<PSMailbox>
	{
		/// <summary>
		/// TRUE if the Enumerator should get ownership of the writer and dispose of it when the operation ends.
		/// </summary>
		readonly bool manageWriterOwnership;

		/// <summary>
		/// The writer that should write the assets to the SD.
		/// </summary>
		ITransactionalWriter<PSMailbox> writer;

		readonly IFilter<PSMailbox> filter;
		readonly MailboxSaverOperationOptions _options = new MailboxSaverOperationOptions();

		public MailboxSaverEnumeratorOperation(ITransactionalWriter<PSMailbox> assetWriter, bool manageWriterOwnership = true)
		{
			this.writer = assetWriter;
			this.manageWriterOwnership = manageWriterOwnership;
		}

		public MailboxSaverEnumeratorOperation(ITransactionalWriter<PSMailbox> assetWriter, IFilter<PSMailbox> assetFilter, bool manageWriterOwnership = true)
		{
			this.writer = assetWriter;
			this.manageWriterOwnership = manageWriterOwnership;
			this.filter = assetFilter;
		}

		public MailboxSaverOperationOptions Options => this._options;

		public override void BeforeEnumerationAction()
		{
		}

		public override void AfterEnumerationAction()
		{
			// An error path never commits; only a completed enumeration with Commit set does.
			if (_options.Commit)
				writer.Commit();
			DisposeWriterIfNeeded();
		}

		public override void ErrorEnumerationAction()
		{
			DisposeWriterIfNeeded();
		}

		public override void EnumerationAction(PSMailbox mailbox)
		{
			// A filter returning true excludes the mailbox; with no filter every mailbox is
			// written.
			if (filter != null && filter.Filter(mailbox))
			{
				return;
			}
			// ReSharper disable PossibleNullReferenceException
			if (!_options.IncludeSerializationData)
			{
				// The serialization data is cleared only for the duration of Append and then put
				// back, so the caller's mailbox object keeps its data after this call.
				string sd = mailbox.SerializationData;
				mailbox.SerializationData = null;
				writer.Append(mailbox);
				mailbox.SerializationData = sd;
			}
			else
			{
				writer.Append(mailbox);
			}
			// ReSharper restore PossibleNullReferenceException
		}

		void DisposeWriterIfNeeded()
		{
			// ReSharper disable ConditionIsAlwaysTrueOrFalse
			if (manageWriterOwnership && writer != null)
			// ReSharper restore ConditionIsAlwaysTrueOrFalse
			{
				writer.Dispose();
				// Nulling the writer makes a second dispose call a no-op if both error and after
				// actions run.
				writer = null;
			}
		}
	}
}
