/*
 * Retries bulk audit writes: PutRecordsBulk runs the subject's call through Execute. Execute logs
 * each exception, asks TimeoutGetter for a delay from the attempt number and the exception, waits
 * through the wait policy and tries again. It rethrows the caught exception when the getter is
 * unset or returns a negative delay. Creating a bulk container goes straight to the subject with
 * no retry.
 */
using System;
using System.Globalization;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Threading;

namespace Ellavan.Spa.Common.Core.AuditArchive
{
	public partial class AuditArchiveWriterProxy : IAuditArchiveGenericWriter, IAuditArchiveWriter, IAuditArchiveBulkContainerFactory, IAuditArchiveBulkWriter
	{
		private Func<int, Exception, int> timeoutGetter;

		private readonly IAuditArchiveGenericWriter subject;

		private static readonly ILog Log;

		private readonly IWaitPolicy waitPolicy;

		public Func<int, Exception, int> TimeoutGetter
		{
			get
			{
				return timeoutGetter;
			}
			set
			{
				timeoutGetter = value;
			}
		}

		public AuditArchiveWriterProxy(IAuditArchiveGenericWriter subject, IWaitPolicy waitPolicy)
		{
			if (subject == null)
			{
				throw new ArgumentNullException(global::e.ek(662712501));
			}
			if (waitPolicy == null)
			{
				throw new ArgumentNullException(global::e.ek(662712482));
			}
			this.subject = subject;
			this.waitPolicy = waitPolicy;
		}

		public void PutRecordsBulk(IACNode containerNode)
		{
			Execute(() => ((IAuditArchiveBulkWriter)subject).PutRecordsBulk(containerNode));
		}

		private TResult Execute<TResult>(Func<TResult> func)
		{
			TResult result = default(TResult);
			Execute(() => { result = func(); });
			return result;
		}

		/// <summary>
		/// timeout starts at -1, so a first success ends the loop at once. After a wait, continue
		/// reaches the while test with a non-negative delay and loops again. Example: a getter that
		/// returns 500 for attempts 1 and 2 and -1 for attempt 3 gives three tries and two waits of
		/// 500, then the third exception is rethrown.
		/// </summary>
		private void Execute(Action action)
		{
			int timeout = -1;
			int attempt = 0;
			do
			{
				attempt++;
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Log.Error(global::e.ek(662712495), ex);
					if (TimeoutGetter == null)
					{
						throw;
					}
					timeout = TimeoutGetter(attempt, ex);
					if (timeout < 0)
					{
						throw;
					}
					Log.InfoFormat(CultureInfo.InvariantCulture, global::e.ek(662712689), attempt, timeout);
					waitPolicy.Wait(timeout);
					continue;
				}
				break;
			}
			while (timeout >= 0);
		}

		IACNode IAuditArchiveBulkContainerFactory.MakeRecordsBulkContainer()
		{
			return ((IAuditArchiveBulkContainerFactory)subject).MakeRecordsBulkContainer();
		}

		static AuditArchiveWriterProxy()
		{
			Log = LogManager.GetCurrentClassLogger();
		}
	}
}
