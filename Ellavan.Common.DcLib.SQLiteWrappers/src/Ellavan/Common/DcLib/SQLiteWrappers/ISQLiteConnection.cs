/*
 * Describes a disposable SQLite connection wrapper that builds commands, reports the last inserted
 * row id and change count, and opens transactions that callers commit or roll back through
 * ITransaction.
 */
using System;
using System.Data.SQLite;

namespace Ellavan.Common.DcLib.SQLiteWrappers
{
    public interface ISQLiteConnection : IDisposable
    {
        long LastInsertedRow { get; }
        int Changes { get; }

        SQLiteCommand GetSqlCommand(String queryText);
        SQLiteCommand GetSqlCommand();

        ITransaction BeginTransaction();
        void Cancel();
        void Close();
    }

    public interface ITransaction : IDisposable
    {
        void Commit();
        void Rollback();
    }
}
