/*
 * Opens a SqlConnection with at most three attempts, checking for cancellation before each one. An
 * attempt closes a broken connection and opens only a closed one, so an already open connection
 * passes straight through. Between failures it waits up to the timeout.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public class TimeoutOpenSqlConnection : IOpenConnectionOperation
	{
		private readonly SqlConnection connection;
		private readonly int timeout;

		private readonly ITraceLogger trace;
		private readonly ICancellationToken cancellationToken;

		public TimeoutOpenSqlConnection(SqlConnection connection, int timeout, ITraceLogger trace, ICancellationToken ct)
		{
			this.connection = connection;
			this.timeout = timeout;
			this.trace = trace;
			this.cancellationToken = ct;
		}

		public void Open()
		{
			Exception ex;
			// The counter starts at 3 and drops on each failure. The third failure brings it to 0
			// and is rethrown, so a connection that never opens costs three tries.
			for (int i = 3; ; )
			{
				cancellationToken.ThrowIfCancellationRequested();
				try
				{
					if (connection.State == ConnectionState.Broken)
					{
						connection.Close();

					}
					if (connection.State == ConnectionState.Closed)
					{
						connection.Open();
					}

					break;
				}
				catch (Exception opEx)
				{
					ex = opEx;
					i--;
					trace.TraceError("Open connection exception: {0}, {1}, retry {2}", ex.GetType(), ex.Message, i);
					if (ex is SqlException)
					{
						trace.TraceError("Error {0}", ((SqlException)ex).Number);
					}
					if (i <= 0)
					{
						throw;
					}

					if (timeout > 0)
					{
						// The timeout is in milliseconds, and zero or negative retries at once.
						// The wait is on the token's handle, so it can end early; the next turn's
						// cancellation check runs either way.
						this.cancellationToken.WaitHandle.WaitOne(timeout);
					}
				}
			}

		}
	}
}
