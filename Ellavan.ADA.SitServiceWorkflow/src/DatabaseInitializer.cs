/*
 * Writes initial rows into a SQLite database inside one transaction. Three commands taken from
 * LocalizedMessages run around an INSERT or REPLACE into AU_DSC, which is built from the scheme's
 * aliases. All four are then committed together.
 */
using Ellavan.ADA.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using Ellavan.ADA.SitServiceWorkflow;

sealed class DatabaseInitializer
{
    private readonly SQLiteConnection mSqLiteConnection;
    private readonly SchemeDefinition mDbScheme;

    public DatabaseInitializer(SQLiteConnection sqlDb, SchemeDefinition dbScheme)
    {
        mSqLiteConnection = sqlDb;
        mDbScheme = dbScheme;
    }

    public void Initialize()
    {
        UpdateUsingTransaction();
    }

    private void UpdateUsingTransaction()
    {
        // The four commands share one transaction, so an exception from any of them leaves the
        // block before Commit is reached.
        using (DatabaseTransaction transaction = new DatabaseTransaction(mSqLiteConnection, IsolationLevel.Unspecified, 1))
        {
            transaction.BeginInnerTransaction();
            using (SQLiteCommand command = mSqLiteConnection.CreateCommand())
            {
                command.CommandText = LocalizedMessages.GetLocalizedText7();
                command.ExecuteNonQuery();

                command.CommandText = GetTableAuDscString();
                command.ExecuteNonQuery();

                command.CommandText = LocalizedMessages.GetLocalizedText8();
                command.ExecuteNonQuery();

                command.CommandText = LocalizedMessages.GetLocalizedText1();
                command.ExecuteNonQuery();
            }
            transaction.Commit();
        }
    }

    private string GetTableAuDscString()
    {
        // Each alias adds its key and its value as two quoted literals, so SQLite accepts the
        // statement only when exactly five aliases fill the ten listed columns. The trailing comma
        // is trimmed before ");" is added: one alias a→b gives VALUES ('a', 'b');.
        StringBuilder stringBuilder = new StringBuilder("INSERT or REPLACE INTO AU_DSC(IDA_NAME, IDA_SID, IDA_FOREST, IDA_CONFIG_DSA, IDA_ROOT, IDA_SCHEMA, IDA_NAMING_CONTEXT_NC, IDA_NAMING_CONTEXT_SCHEMA, IDA_NAMING_CONTEXT_CONFIG, IDA_NAMING_CONTEXT_OTHER) VALUES (");
        foreach (KeyValuePair<string, string> pair in mDbScheme.GetAliases())
        {
            stringBuilder.Append("'" + EscapeSqlLiteral(pair.Key) + "', '" + EscapeSqlLiteral(pair.Value) + "',");
        }
        return stringBuilder.ToString().TrimEnd(new char[2]
        {
            ',',
            ' '
        }) + ");";
    }

    private static string EscapeSqlLiteral(string value)
    {
        // Doubling each single quote keeps it inside the literal, so it's becomes it''s. A null
        // value ends up as an empty pair of quotes after concatenation.
        return value == null ? null : value.Replace("'", "''");
    }
}
