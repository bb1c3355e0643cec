/*
 * Base for storages that buffer one entity type as DataTable rows. Attach adds an entity's rows
 * through AttachCore unless the entity is already marked attached. Clear empties every table that
 * GetData returns.
 */
using System.Collections.Generic;
using System.Data;




namespace Ellavan.O365.AzureAd.StateInTime
{
	public abstract class EntityStorage<T>
	where T : DatabaseEntity
	{
		private readonly StateInTimeDatabase database;

		protected StateInTimeDatabase Database
		{
			get
			{
				return this.database;
			}
		}

		protected EntityStorage(StateInTimeDatabase database)
		{
			this.database = database;
		}

		public void Attach(T entity)
		{
			if (entity.Attached)
			{
				return;
			}
			this.AttachCore(entity);
			// Set only after AttachCore succeeds, so an entity whose attach throws is left
			// unmarked and can be attached again.
			entity.Attached = true;
		}

		protected abstract void AttachCore(T entity);

		public void Clear()
		{
			this.ClearCore();
		}

		protected virtual void ClearCore()
		{
			foreach (DataTable datum in this.GetData())
			{
				datum.Rows.Clear();
			}
		}

		public abstract ICollection<DataTable> GetData();
	}
}
