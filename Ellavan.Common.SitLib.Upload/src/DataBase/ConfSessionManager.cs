/*
 * Session-level operations for one managed object, identified by a name, a GUID and a product
 * code. These values are fixed at construction and passed to every database call. Each public
 * method runs one operator call through InvokeHelper and carries any result out through a captured
 * local. An exception type records an ID value, its maximum and the parameter it belongs to.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using Ellavan.Common.SitLib.Utils;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public class ConfSessionManager : ConfCommonManager
	{
		private readonly string normalMoName;

		private readonly Guid moId;

		private readonly int productCode;

		public ConfSessionManager(string connectionString, string normalMoName, Guid moId, Action<Action> iicp, int connectionTimeout, int operationTimeout, int productCode, ITraceLogger trace, DeadlockRetryConfiguration retryConfig, ICancellationToken cancellationToken, ICreationPolicy<IDatabaseOperator> dbOperatorCreationPolicy)
			: base(connectionString, iicp, connectionTimeout, operationTimeout, trace, cancellationToken)
		{
			this.normalMoName = normalMoName;
			this.moId = moId;
			this.productCode = productCode;
			dbOperator = dbOperatorCreationPolicy.Create();
			// The base constructor registers the cancellation wait before this operator exists, so
			// a token that was already signaled may have found no operator to cancel; this check
			// covers that case.
			if (cancellationToken.IsCancellationRequested)
			{
				dbOperator.Cancel();
			}
		}

		public DateTime GetZeroSessionDateTime()
		{
			DateTime result = DateTime.MinValue;
			InvokeHelper(delegate
			{
				result = dbOperator.GetZeroSessionDateTime(normalMoName, productCode, moId);
			});
			return result;
		}

		public IEnumerable<IConfRepSession> GetAvailableSessionCollection()
		{
			IEnumerable<IConfRepSession> result = null;
			InvokeHelper(delegate
			{
				result = dbOperator.GetAvailableSessions(normalMoName, productCode, moId);
			});
			return result;
		}

		public void DeleteZeroSession()
		{
			InvokeHelper(DeleteZeroSessionCore);
		}

		private void DeleteZeroSessionCore()
		{
			dbOperator.DeleteZeroSession(normalMoName, productCode, moId);
		}

		public void DeleteSession(IConfRepSession session)
		{
			InvokeHelper(delegate
			{
				// Passes includeMsoChangedObject as false, so this manager never asks the operator
				// to include those objects.
				dbOperator.DeleteSession(session, includeMsoChangedObject: false, normalMoName, productCode, moId);
			});
		}

		public void UpdateSessionNames()
		{
			InvokeHelper(delegate
			{
				dbOperator.UpdateSessionsNames(normalMoName, moId);
			});
		}
	}
	[Serializable]
	public class DatabaseIdExceededException : Exception
	{
		private readonly int idValue;

		private readonly int maxIdValue;

		private readonly string parameterName;

		public int IdValue => idValue;

		public int MaxIdValue => maxIdValue;

		public string ParameterName => parameterName;

		public DatabaseIdExceededException(int idValue, int maxIdValue, string parameterName)
			: base((string)null)
		{
			this.idValue = idValue;
			this.maxIdValue = maxIdValue;
			this.parameterName = parameterName;
		}

		public override string ToString()
		{
			// Combines formatted labels with IdValue, maxIdValue, parameterName and the base
			// exception's own ToString output.
			return string.Format(p.ft(-1164620470), p.ft(-1164620446), IdValue, p.ft(-1164620432), maxIdValue, p.ft(-1164620541), parameterName, base.ToString());
		}
	}
}
