/*
 * Adds the SQLite-specific layer on top of DbOperatorBase's shared connection, reader/writer lock
 * and cancel token. BeginGroupOperation takes one reader or writer lock and, for writes, opens a
 * transaction, then keeps the resulting GroupTransaction in groupTran. While groupTran is set, the
 * protected lock helpers take no new lock, and disposing the group releases the lock and clears
 * the field. The temp-table helpers create, fill and drop short-lived tables, and the Unix-time
 * helpers convert between DateTime and whole seconds.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;

using Ellavan.Common.DcLib.SQLiteWrappers;
using Ellavan.Common.DcLib.Utils;

namespace Ellavan.Common.DcLib.Storage
{
	/// <summary>
	/// Class added intentionally to move all SQlite-specific code from DbOperatorBase,
	/// to make it easier to add another RDBMS suppport.
	/// </summary>
	public class CommonDbOperator : DbOperatorBase
	{
		/// <summary>
		/// Non-null while a group operation holds the lock, and only one group may be open at a
		/// time.
		/// </summary>
		private GroupTransaction groupTran;

		public CommonDbOperator(ISQLiteConnection conn, AsyncRwLock rwLock) : base(conn, rwLock)
		{
		}

		public ITransaction BeginGroupOperation(bool readOnly)
		{
			this.CheckDisposedOrCancelled();

			if (this.groupTran != null)
				throw new InvalidOperationException();

			var currentLock = readOnly ? this.rwLock.AcquireReaderLock(this.cancelToken) : this.rwLock.AcquireWriterLock(this.cancelToken);
			ITransaction tran;
			try
			{
				// A read-only group gets no transaction, so its Commit and Rollback do nothing.
				tran = readOnly ? null : this.conn.BeginTransaction();
			}
			catch
			{
				// Without this release, a failed BeginTransaction would leave the lock held with
				// no group object to free it.
				this.rwLock.ReleaseLock(currentLock);
				throw;
			}
			return this.groupTran = new GroupTransaction(currentLock, tran, this);
		}

		protected static void AddParameter(DbCommand c, string name, object value)
		{
			c.Parameters.Add(new SQLiteParameter(name, value));
		}

		protected static void AddParameter(DbCommand c, object value)
		{
			c.Parameters.Add(new SQLiteParameter { Value = value });
		}

		/// <summary>
		/// Inside a group the group's lock already covers this call, so the method returns null and
		/// takes no second lock. A reader group cannot serve a write, so that case throws instead.
		/// </summary>
		protected ILockInfo AcquireWriterLock()
		{
            if (this.groupTran == null)
                return this.rwLock.AcquireWriterLock(cancelToken);

            if (this.groupTran.GetLockInfo().LockType != LockType.Writer)
                throw new InvalidOperationException();

            return null;
		}

		protected ILockInfo AcquireReaderLock()
		{
			// Any open group, reader or writer, already holds a lock, so null is returned and no
			// second lock is taken.
			return this.groupTran != null ? null : this.rwLock.AcquireReaderLock(this.cancelToken);
        }

		#region GroupTransaction
		sealed class GroupTransaction : ITransaction
		{
			public GroupTransaction(ILockInfo cl, ITransaction t, CommonDbOperator dop)
			{
				this._t = t;
				this._cl = cl;
				this.dop = dop;
			}

			public ILockInfo GetLockInfo()
			{
				return this._cl;
			}

			public void Commit()
			{
				if (this._t != null)
					this._t.Commit();
			}

			public void Rollback()
			{
				if (this._t != null)
					this._t.Rollback();
			}

			private bool isDisposed;

			/// <summary>
			/// The lock release and the clearing of groupTran run whether or not disposing is true.
			/// The isDisposed flag keeps a second call from releasing the lock twice.
			/// </summary>
			void ReleaseResources(bool disposing)
			{
				if (isDisposed)
					return;

				if (disposing && this._t != null)
					this._t.Dispose();

				this.dop.rwLock.ReleaseLock(this.GetLockInfo());
				dop.groupTran = null;

				isDisposed = true;
			}

			public void Dispose()
			{
				this.ReleaseResources(true);

				GC.SuppressFinalize(this);
			}

			private readonly ILockInfo _cl;
			private readonly ITransaction _t;
			private readonly CommonDbOperator dop;
		}
		#endregion GroupTransaction

		#region Temporary tables
		public static int ToUnixTime(DateTime dt)
		{
			// Fractional seconds are truncated by the int cast. For example, 1970-01-02 00:00:30.9
			// UTC gives 86430.
			return (int)(dt - unixEpoch).TotalSeconds;
		}

		public static DateTime FromUnixTime(int ut)
		{
			return unixEpoch + TimeSpan.FromSeconds(ut);
		}

		private static readonly DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Generic method allows to create temporary table for key type usage
		/// for example <code> MakeTempTable&lt;MyTempTable&gt;(() => new MyTempTable(args...)) </code>
		/// </summary>
		/// <typeparam name="T"> Temporary table using for creation</typeparam>
		/// <param name="create"> Func - function using to create table</param>
		/// <returns> Temporary Table </returns>
		public static T MakeTempTable<T>(Func<T> create)
			where T : TempTable
		{
			// ret is assigned only after Insert succeeds. On any exception the partly built table
			// is disposed, which drops it if it was created, and the exception is rethrown. The
			// string Insert returns is ignored.
			T ret = null;
			T tt = null;

			try
			{
				tt = create();
				tt.Insert();
				ret = tt;
			}
			catch (Exception)
			{
				if (tt != null)
					tt.Dispose();
				throw;
			}

			return ret;
		}

		public void DropTempTable(string tblName)
		{
			using (SQLiteCommand c = this.conn.GetSqlCommand())
			{
				c.CommandText = TextJoiner.PrefixText(tblName);
				c.ExecuteNonQuery();
			}
		}
        #endregion Temporary tables

        public abstract class TempTable : IDisposable
        {
            public abstract string Insert();

            protected readonly CommonDbOperator database;
            protected ISQLiteConnection Conn
            {
                get { return this.database.conn; }
            }

            string tbln;
            public string TableName
            {
                get { return this.tbln; }
                protected set { this.tbln = value; }
            }

            int count;
            public int Count
            {
                get { return this.count; }
                protected set { this.count = value; }
            }

            /// <summary>
            /// Subclasses set this once the table exists, so that Dispose knows whether to drop it.
            /// </summary>
            protected bool tempTableCreated;

            public TempTable(CommonDbOperator bdm)
            {
                this.database = bdm;
            }

            public static string GenerateTempTableName()
            {
                // The "N" format gives 32 hex digits with no hyphens, so the name is "tmp_"
                // followed by 32 hex characters.
                return "tmp_" + Guid.NewGuid().ToString("N");
            }

            private bool isDisposed;

            protected virtual void Dispose(bool disposing)
            {
                if (this.isDisposed)
                    return;

                // Errors from the drop are swallowed, so Dispose does not throw. The object is
                // marked disposed even when the drop fails.
                try
                {
                    if (this.tempTableCreated)
                        this.database.DropTempTable(this.TableName);
                }
                catch (Exception)
                { }

                this.isDisposed = true;
            }

            public void Dispose()
            {
                this.Dispose(true);
            }
        }
    }
}
