/*
 * Base for database managers that run each database call through an optional wrapper delegate and
 * link a cancellation token to the current database operator. With the token-taking constructor, a
 * thread-pool wait fires when the token's handle is signaled and cancels whichever operator the
 * subclass has assigned by then. Subclasses run their work through InvokeHelper. Dispose closes
 * the connection and drops the wait registration.
 */
using System;
using System.Threading;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public abstract class ConfCommonManager : IDisposable
	{
		private readonly RegisteredWaitHandle cancellationRegistration;

		protected readonly ICancellationToken ct;

		protected readonly Action<Action> iicp;

		protected readonly string connectionString;

		protected readonly int connectionTimeout;

		protected readonly int operationTimeout;

		protected IDatabaseOperator dbOperator;

		public int DeadlockPriority
		{
			get
			{
				return dbOperator.DeadlockPriority;
			}
			set
			{
				dbOperator.DeadlockPriority = value;
			}
		}

		public ConfCommonManager(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace)
		{
			this.connectionString = connectionString;
			this.iicp = iicp;
			this.connectionTimeout = connectionTimeout;
			this.operationTimeout = operationTimeout;
		}

		public ConfCommonManager(string connectionString, Action<Action> iicp, int connectionTimeout, int operationTimeout, ITraceLogger trace, ICancellationToken cancellationToken)
			: this(connectionString, iicp, connectionTimeout, operationTimeout, trace)
		{
			ct = cancellationToken;
			// A timeout of -1 means the wait never times out, so the callback runs only on the
			// signal, and only once.
			cancellationRegistration = ThreadPool.RegisterWaitForSingleObject(cancellationToken.WaitHandle, OnCancellationSignaled, null, -1, executeOnlyOnce: true);
		}

		private void OnCancellationSignaled(object state, bool timedOut)
		{
			if (dbOperator != null)
			{
				dbOperator.Cancel();
			}
		}

		/// <summary>
		/// On any failure the token is checked first, so a cancellation surfaces as the token's
		/// exception rather than the database error it caused; otherwise the original exception is
		/// rethrown with its stack trace intact.
		/// </summary>
		protected void InvokeHelper(Action action)
		{
			try
			{
				if (iicp != null)
				{
					iicp(action);
				}
				else
				{
					action();
				}
			}
			catch (Exception)
			{
				if (ct != null)
				{
					ct.ThrowIfCancellationRequested();
				}
				throw;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Errors from closing are swallowed so the wait registration below is still
				// removed.
				try
				{
					dbOperator.CloseConnection();
				}
				catch (Exception)
				{
				}
			}
			if (cancellationRegistration != null)
			{
				cancellationRegistration.Unregister(null);
			}
		}
	}
	public class ConfObjectPopertyRow
	{
		public int propertyValueId;

		public string originalPropertyName;

		public string friendlyPropertyName;

		public ConfObjectPopertyRow(int id, string original, string friendly)
		{
			propertyValueId = id;
			originalPropertyName = original;
			friendlyPropertyName = friendly;
		}
	}
}
