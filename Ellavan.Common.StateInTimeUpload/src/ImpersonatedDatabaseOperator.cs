/*
 * Database operator whose connection is opened and closed under the supplied impersonator.
 * OpenConnection skips the impersonated call when ConnectionOpened already reports an open
 * connection. CloseConnection always goes through the impersonator.
 */
using Ellavan.Common.Services.Impersonation;

namespace Ellavan.Common.StateInTimeUpload
{
	public class ImpersonatedDatabaseOperator : DatabaseOperator
	{
		#region Constructors

		private IImpersonator _impersonator;

		public ImpersonatedDatabaseOperator(IImpersonator impersonator, string sProvider, string sConnectionString, int operationTimeout)
			: base(sProvider, sConnectionString, operationTimeout)
		{
			_impersonator = impersonator;
		}

		/// <summary>
		/// This overload passes no timeout, so the base class keeps its own default.
		/// </summary>
		public ImpersonatedDatabaseOperator(IImpersonator impersonator, string sProvider, string sConnectionString)
			: base(sProvider, sConnectionString)
		{
			this._impersonator = impersonator;
		}

		#endregion

		public override void OpenConnection()
		{
			if (!ConnectionOpened)
				ImpersonatorInvoker.Impersonate(base.OpenConnection, _impersonator);
		}

		public override void CloseConnection()
		{
			ImpersonatorInvoker.Impersonate(base.CloseConnection, _impersonator);
		}
	}
}
