/*
 * Builds and runs SqlCommands on an open SqlConnection: plain queries, stored procedures with one
 * parameter, and a polled asynchronous stored-procedure call that stops on cancellation or on its
 * own timeout watch. An instance keeps the command last built by Create and disposes it in
 * Dispose, so each static helper wraps its command in a using block. CreateParameter builds every
 * parameter and turns a null value into DBNull.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;


namespace Ellavan.DataClassification.Core
{
    public class SqlCommandCreator : IDisposable
    {

        private SqlCommand _sqlCommand;


        private SqlCommand SqlCommand => _sqlCommand;
        private void SetSqlCommand(SqlCommand x)
        {
            _sqlCommand = x;
        }

        /// <summary>
        /// Each call replaces the stored command, and Dispose releases only the one stored last.
        /// </summary>
        public SqlCommand Create(SqlConnection connection, string sqlQuery, int commandTimeout)
        {
            SetSqlCommand(new SqlCommand(sqlQuery, connection) { CommandTimeout = commandTimeout });
            return SqlCommand;
        }

        public static SqlParameter CreateParameter(string parameterName, SqlDbType type, object value)
        {
            var parameter = new SqlParameter(parameterName, type);
            // A null value becomes DBNull.Value, which ADO.NET sends as SQL NULL.
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        public static void AddSqlParameter(SqlCommand sqlCommand, string parameterName, SqlDbType type, object value)
        {
            AddSqlParameter(sqlCommand, CreateParameter(parameterName, type, value));
        }

        public static void AddSqlParameter(SqlCommand sqlCommand, SqlParameter parameter)
        {
            sqlCommand.Parameters.Add(parameter);
        }

        public void Dispose()
        {
            SqlCommand?.Dispose();
        }

        #region ExecuteStoredProcedure

        public static void ExecuteSqlQuery(SqlConnection connection, string sqlQuery, int commandTimeout)
        {
            // A null or empty query returns without creating a command or reaching the server.
            if (string.IsNullOrEmpty(sqlQuery))
            {
                return;
            }
            using (var sqlCommandCreator = new SqlCommandCreator())
            {

                sqlCommandCreator.Create(connection, sqlQuery, commandTimeout).ExecuteNonQuery();
            }
        }

        public static void ExecuteStoredProcedure(SqlConnection connection, string sqlQuery, int commandTimeout, string parameterName, SqlDbType type, object value)
        {
            using (var sqlCommandCreator = new SqlCommandCreator())
            {
                var sqlCommand = sqlCommandCreator.Create(connection, sqlQuery, commandTimeout);
                // The query text is used as the procedure name here, and exactly one parameter is
                // always added, even when value is null.
                sqlCommand.CommandType = CommandType.StoredProcedure;
                AddSqlParameter(sqlCommand, parameterName, type, value);
                sqlCommand.ExecuteNonQuery();
            }
        }

        public static void AsyncExecuteStoredProcedure(SqlConnection connection, string procedureName, int commandTimeout, ICancellationSource cancellationSource, ILogWriter logWriter, SqlParameter parameter = null)
        {
            logWriter.TraceInformation("Calling stored procedure '" + procedureName + "' ...");
            // TimeDiagnostic spans the whole build-and-run, including the polling wait below.
            using (new TimeDiagnostic(logWriter, null))
            {
                using (var sqlCommandCreator = new SqlCommandCreator())
                {
                    var sqlCommand = sqlCommandCreator.Create(connection, procedureName, commandTimeout);
                    sqlCommand.CommandType = CommandType.StoredProcedure;
                    if (parameter != null)
                    {
                        AddSqlParameter(sqlCommand, parameter);
                    }
                    Excecute(sqlCommand, procedureName, cancellationSource, logWriter);
                }
            }
            // This check runs after the command and the timing scope are disposed, whether the
            // call finished or was stopped.
            CancellationSource.CheckCancellationRequest(cancellationSource);
        }

        private static void Excecute(SqlCommand sqlCommand, string proceduteName, ICancellationSource cancellationSource, ILogWriter logWriter)
        {
             // The timeout watch is built from the command's own CommandTimeout, the limit set in
             // Create.
             using (TimeoutDiagnostic timeoutDiagnostic = new TimeoutDiagnostic(sqlCommand.CommandTimeout))
            {
                AsyncExcecute(sqlCommand, proceduteName, cancellationSource, logWriter, timeoutDiagnostic);
            }
        }

        private static void AsyncExcecute(SqlCommand sqlCommand, string proceduteName,
            ICancellationSource cancellationSource, ILogWriter logWriter, TimeoutDiagnostic timeoutDiagnostic)
        {
            // BeginExecuteNonQuery returns at once. The loop below polls the result instead of
            // blocking, so cancellation can be acted on while the procedure runs.
            IAsyncResult asyncResult = sqlCommand.BeginExecuteNonQuery();
            try
            {
                while (!asyncResult.IsCompleted)
                {
                    // Either stop condition sends Cancel to the server and leaves the loop. The
                    // finally block still calls EndExecuteNonQuery on the cancelled result.
                    if (cancellationSource.IsCancellationRequested || timeoutDiagnostic.IsTimeoutElapsed)
                    {
                        logWriter.TraceInformation("Calling stored procedure '" + proceduteName + "' ...");
                        sqlCommand.Cancel();

                        return;
                    }

                    // Polling every 10 seconds means completion, cancellation or timeout is
                    // noticed up to 10 seconds late. For example, a procedure that finishes after
                    // 12 seconds is only seen at the 20-second check.
                    var sleepTime = TimeSpan.FromSeconds(10);
                    System.Threading.Thread.Sleep(sleepTime);
                }
            }
            finally
            {
                // Every BeginExecuteNonQuery is paired with this call. It waits for the command to
                // end and surfaces any error the command raised.
                sqlCommand.EndExecuteNonQuery(asyncResult);
            }
        }
        #endregion
    }
}
