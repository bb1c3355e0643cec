/*
 * Declares the surface shared by pool handles and wrapped connections: LastInsertedRow, Changes,
 * command creation, transactions, Cancel and Close. ISQLiteConnection adds disposal.
 */
using System;
using System.Data.SQLite;

namespace Ellavan.Common.DcLib.SQLiteWrappers
{
    public interface IDbConnectionWrapper
    {
        long LastInsertedRow { get; }
        int Changes { get; }
        SQLiteCommand GetSqlCommand(string s_Stmt);
        SQLiteCommand GetSqlCommand();
        ITransaction BeginTransaction();
        void Cancel();
        void Close();
    }

    public interface ISQLiteConnection : IDbConnectionWrapper, IDisposable
    {
    }
}
