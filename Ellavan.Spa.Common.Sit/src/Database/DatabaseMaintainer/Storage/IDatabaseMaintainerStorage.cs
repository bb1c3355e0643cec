/*
 * Declares storage of one timestamp per action name and database scope key, with lookup through a
 * try pattern and removal by scope key alone.
 */
namespace Ellavan.Spa.Common.Sit.Database.DatabaseMaintainer.Storage
{
    using System;

    internal interface IDatabaseMaintainerStorage
    {
        void Put(string actionName, DbKey scopeKey, DateTime dateTime);

        bool TryGet(string actionName, DbKey scopeKey, out DateTime result);

        void Remove(DbKey scopeKey);
    }
}
