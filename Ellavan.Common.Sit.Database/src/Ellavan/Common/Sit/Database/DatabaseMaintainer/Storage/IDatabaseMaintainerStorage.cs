/*
 * Stores a time per task context and database key, and Remove takes only the key.
 */
using System;

namespace Ellavan.Common.Sit.Database.DatabaseMaintainer.Storage
{
    public interface IDatabaseMaintainerStorage
    {
        void Put(string dbTaskContext, DbKey dbKey, DateTime time);

        bool TryGet(string dbTaskContext, DbKey dbKey, out DateTime time);

        void Remove(DbKey dbKey);
    }
}
