/*
 * Builds and runs SqlCommands against an open connection. The static helpers create a throwaway
 * creator per call, so the command is disposed when the call ends. Stored procedures run through a
 * two-step path: the public DoAsyncExecute builds the command and adds parameters, then a callback
 * starts the Begin/End pair and polls it until it completes or the token source asks for
 * cancellation. DoAsyncExecuteReader captures the reader from the End step and hands it to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Threading;

using Ellavan.ADA.Common.Tracing;

namespace Ellavan.ADA.AicIntegration
{
    public class SqlCommandCreator : IDisposable
    {
        /// <summary>
        /// Holds only the command from the latest Create call, so Dispose releases that one and no
        /// earlier command.
        /// </summary>
        private SqlCommand sqlCommand;

        private SqlCommand SqlCommand
        {
            get => sqlCommand;

            set => sqlCommand = value;
        }

        /// <summary>
        /// The command keeps the default text type unless the caller changes it; commandTimeout is
        /// in seconds, as SqlCommand defines it.
        /// </summary>
        public SqlCommand Create(SqlConnection connection, string sqlQuery, int commandTimeout)
        {
            var command = new SqlCommand(sqlQuery, connection)
            {
                CommandTimeout = commandTimeout
            };

            SqlCommand = command;

            return SqlCommand;
        }

        public static SqlParameter CreateParameter(
            string parameterName,
            SqlDbType type,
            object value)
        {
            // Null becomes DBNull.Value so the parameter is sent as SQL NULL; a plain null value
            // would leave it counted as not supplied.
            var result = new SqlParameter(parameterName, type) { Value = value ?? DBNull.Value };

            return result;
        }

        public static void AddSqlParameter(
            SqlCommand sqlCommand,
            string parameterName,
            SqlDbType type,
            object value)
        {
            AddSqlParameter(sqlCommand, CreateParameter(parameterName, type, value));
        }

        public static void AddSqlParameter(SqlCommand sqlCommand, SqlParameter parameter)
        {
            // Add returns the parameter just added, which is not needed here.
            _ = sqlCommand.Parameters.Add(parameter);
        }

        public void Dispose()
        {
            SqlCommand?.Dispose();
        }

        public static void ExecuteSqlQuery(
            SqlConnection connection,
            string sqlQuery,
            int commandTimeout)
        {
            // A null or empty query sends nothing to the server.
            if (string.IsNullOrEmpty(sqlQuery))
            {
                return;
            }

            using (var creator = new SqlCommandCreator())
            {
                creator.Create(connection, sqlQuery, commandTimeout).ExecuteNonQuery();
            }
        }

        public static void ExecuteStoredProcedure(
            SqlConnection connection,
            string sqlQuery,
            int commandTimeout,
            string parameterName,
            SqlDbType type,
            object value)
        {
            using (var creator = new SqlCommandCreator())
            {
                var command = creator.Create(connection, sqlQuery, commandTimeout);

                // Here the query text is the procedure name, and exactly one parameter is passed.
                command.CommandType = CommandType.StoredProcedure;

                AddSqlParameter(command, parameterName, type, value);

                command.ExecuteNonQuery();
            }
        }

        public static void DoAsyncExecuteNonQuery(
            SqlConnection connection,
            string procedureName,
            int commandTimeout,
            CancellationTokenSource cancellationSource,
            IEnumerable<SqlParameter> parameters = null)
        {
            // Passes false for closeCommandIfFinish, so the command is cancelled only through the
            // token source.
            DoAsyncExecute(
                connection,
                procedureName,
                commandTimeout,
                cancellationSource,
                command =>
                {
                    DoAsyncExecute(
                        command,
                        procedureName,
                        cancellationSource,
                        false,
                        command.BeginExecuteNonQuery,
                        result => command.EndExecuteNonQuery(result));
                },
                parameters);
        }

        public static SqlDataReader DoAsyncExecuteReader(
            SqlConnection connection,
            string procedureName,
            int commandTimeout,
            CancellationTokenSource cancellationSource,
            IEnumerable<SqlParameter> parameters = null)
        {
            // Set inside the End callback; it stays null if that callback never runs. The caller
            // owns the returned reader and must close it.
            SqlDataReader reader = null;

            DoAsyncExecute(
                connection,
                procedureName,
                commandTimeout,
                cancellationSource,
                command =>
                {
                    DoAsyncExecute(
                        command,
                        procedureName,
                        cancellationSource,
                        false,
                        () => command.BeginExecuteReader(),
                        source => reader = command.EndExecuteReader(source));

                },
                parameters);

            return reader;
        }

        public static void DoAsyncExecute(
            SqlConnection connection,
            string procedureName,
            int commandTimeout,
            CancellationTokenSource cancellationSource,
            Action<SqlCommand> doAsyncExecuteFunc,
            IEnumerable<SqlParameter> parameters = null)
        {
            // Traced before the timing scope starts, so the start line always appears even if the
            // command fails.
            Trace.TraceInformation("BEGIN: " + procedureName);

            using (new TimeDiagnostic())
            {
                using (var creator = new SqlCommandCreator())
                {
                    SqlCommand command = creator.Create(connection, procedureName, commandTimeout);

                    command.CommandType = CommandType.StoredProcedure;

                    if (parameters != null)
                    {
                        foreach (SqlParameter item in parameters)
                        {
                            AddSqlParameter(command, item);
                        }
                    }

                    // The callback runs inside both using blocks, so the command is still alive
                    // while it polls and ends; it is disposed only after the callback returns.
                    doAsyncExecuteFunc(command);
                }
            }
        }

        private static void DoAsyncExecute(
            SqlCommand command,
            string procedureName,
            CancellationTokenSource cancellationSource,
            bool closeCommandIfFinish,
            Func<IAsyncResult> invokeAsyncFunc,
            Action<IAsyncResult> endInvokeFunc)
        {
            // Begin starts the call. The loop then checks IsCompleted every 10 seconds, so a call
            // that finishes after 1 second is seen done only at the check after the first sleep,
            // about 10 seconds in. A cancellation is noticed just as late.
            IAsyncResult result = invokeAsyncFunc();

            try
            {
                while (!result.IsCompleted)
                {
                    // With closeCommandIfFinish set to true, a call still running at the first
                    // check is cancelled at once, without waiting.
                    if (cancellationSource.IsCancellationRequested | closeCommandIfFinish)
                    {
                        string status = "CANCEL the " + procedureName;

                        Trace.TraceInformation(status);

                        command.Cancel();

                        return;
                    }

                    TimeSpan timeout = TimeSpan.FromSeconds(10);
                    Thread.Sleep(timeout);
                }
            }
            finally
            {
                // Runs on every path, including after Cancel and on exceptions. End waits for the
                // operation to finish and rethrows any server error; for a reader it stores the
                // result.
                endInvokeFunc(result);
            }
        }

        /// <summary>
        /// Polls a command that already exists with the NonQuery Begin/End pair, leaving the choice
        /// of closeCommandIfFinish to the caller.
        /// </summary>
        private static void DoAsyncExecuteNonQuery(
            SqlCommand command,
            string procedureName,
            CancellationTokenSource cancellationSource,
            bool closeCommandIfFinish)
        {
            DoAsyncExecute(
                command,
                procedureName,
                cancellationSource,
                closeCommandIfFinish,
                command.BeginExecuteNonQuery,
                result => command.EndExecuteNonQuery(result));
        }
    }
}
