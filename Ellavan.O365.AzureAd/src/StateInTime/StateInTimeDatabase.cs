/*
 * Serves as the base for database writers that register one session and one item for each instance
 * and cache both. GetItem calls GetSession first, so the item is added under that session's id.
 * The metadata supplies the names, product, dates and the zero-session flag.
 */
using Ellavan.Common.StateInTimeUpload;

namespace Ellavan.O365.AzureAd.StateInTime
{
	public abstract class StateInTimeDatabase
	{
		private DatabaseOperator _DatabaseOperator;

		private StateInTimeMetadata _Metadata;

		private SessionEntity ctxConfRepSession;

		private ItemEntity ctxItem;

		/// <summary>
		/// Opens the connection on first access if it is not already open; GetSession and GetItem
		/// use the field directly, so they skip this check.
		/// </summary>
		public DatabaseOperator DatabaseOperator
		{
			get
			{
				if (!_DatabaseOperator.ConnectionOpened)
				{
					_DatabaseOperator.OpenConnection();
				}
				return _DatabaseOperator;
			}
		}

		protected StateInTimeDatabase(DatabaseOperator dbOperator, StateInTimeMetadata metadata)
		{
			_DatabaseOperator = dbOperator;
			_Metadata = metadata;
		}

		internal SessionEntity GetSession()
		{
			if (ctxConfRepSession == null)
			{
				// Built once per instance, so the session is added only on the first call, and
				// later calls return the cached entity with the same SessionId.
				ctxConfRepSession = new SessionEntity
				{
					CurrentSession = _Metadata.CurrentSession,
					ManagedObject = _Metadata.ManagedObjectName,
					ProductCode = _Metadata.Product,
					ManagedObjectId = _Metadata.ManagedObjectId,
					SessionId = _DatabaseOperator.AddSessionReturnId(new ConfRepSession
					{
						SessionDate = _Metadata.Session,
						ZeroSession = _Metadata.CurrentSession
					}, _Metadata.ManagedObjectName, _Metadata.Product, _Metadata.ManagedObjectId),
					SessionTime = _Metadata.Session
				};
			}
			return ctxConfRepSession;
		}

		internal ItemEntity GetItem()
		{
			if (ctxItem == null)
			{
				SessionEntity session = GetSession();
				// The item is tied to the cached session's id, and the session is created first if
				// needed.
				int id = _DatabaseOperator.AddItem(_Metadata.ItemName, session.SessionId);
				ctxItem = new ItemEntity
				{
					ItemId = id,
					ItemName = _Metadata.ItemName,
					Session = session
				};
			}
			return ctxItem;
		}
	}
}
