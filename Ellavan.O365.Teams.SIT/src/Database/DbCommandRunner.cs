/*
 * Wraps one provider-neutral DbCommand and its connection, both created once from a provider
 * invariant name and reused for every call. Run sets the command text and type, builds provider
 * parameters from DbParam values, opens the connection through DbConnectionHelper, and then does
 * one of two things: for text commands it reads a scalar or fills a DataTable, and for stored
 * procedures it executes and reads back the single output parameter. All of that work runs inside
 * the impersonator's callback. Parameters and the remembered output name are cleared after every
 * Run, so the next call starts with an empty parameter list. Failures are rethrown as
 * DbCommandException carrying the command text and type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.SIT.Database
{
    public class DbCommandRunner : IDbCommandRunner, IDisposable
    {
        /// <summary>
        /// Kept so that parameters and data adapters come from the same provider as the connection.
        /// </summary>
        private readonly DbProviderFactory _factory;
        private readonly DbCommand _command;
        /// <summary>
        /// Every command's work runs inside this object's Impersonate callback.
        /// </summary>
        private readonly IImpersonator _impersonatorForDbContextCreation;
        
        /// <summary>
        /// Name of the single output parameter of the current Run; set by AddParam and cleared by
        /// Reset.
        /// </summary>
        private string _outputName;
        private bool _disposed;

        public DbCommandRunner(string provider, string connectionString, IImpersonator impersonator, TimeSpan commandTimeout)
        {
            _impersonatorForDbContextCreation = impersonator;
            _factory = DbProviderFactories.GetFactory(provider);
            var connection = _factory.CreateConnection();
            connection.ConnectionString = connectionString;
            _command = _factory.CreateCommand();
            // The TimeSpan becomes whole seconds, and Convert.ToInt32 rounds to the nearest value,
            // so 90.4 seconds becomes 90.
            _command.CommandTimeout = Convert.ToInt32(commandTimeout.TotalSeconds);
            // The connection is not opened here; Run opens it on demand, and it stays open until
            // Dispose.
            _command.Connection = connection;
        }

        /// <summary>
        /// Does not open the connection itself, so it relies on a prior Run having opened the
        /// connection; the command type is set to text.
        /// </summary>
        public void PerformOperation(string script)
        {
            try
            {
                _impersonatorForDbContextCreation.Impersonate(() =>
                {
                    _command.CommandText = script;
                    _command.CommandType = CommandType.Text;
                    _command.ExecuteNonQuery();
                });
            }
            catch (Exception e)
            {
                // Any failure, including one raised by the impersonator, is wrapped together with
                // the script text.
                throw new DbCommandException(e, script, CommandType.Text);
            }
        }

        /// <summary>
        /// useDefaultIfOutputNull only matters for stored procedures with an output parameter: it
        /// decides whether an empty output returns default(T) or throws.
        /// </summary>
        public T Run<T>(string commandText, CommandType commandType, List<DbParam> dbParams, bool useDefaultIfOutputNull = false)
        {
            try
            {
                T result = default(T);
                _impersonatorForDbContextCreation.Impersonate(() =>
                {
                    _command.CommandText = commandText;
                    _command.CommandType = commandType;
                    // Parameters are built here, inside the impersonation callback, for the reason
                    // given in AddParam.
                    dbParams.ForEach(AddParam);

                    // Open returns at once when the connection is already open, so repeated Runs
                    // reuse the live connection.
                    DbConnectionHelper.Open(_command.Connection);

                    switch (commandType)
                    {
                        case CommandType.Text:
                            // For text commands T selects the mode. DataTable fills a whole table;
                            // any other T unboxes ExecuteScalar's object directly, so T must match
                            // the provider's returned type exactly.
                            result = typeof(T) == typeof(DataTable)
                                ? (T)(object)GetReader()
                                : (T)_command.ExecuteScalar();
                            break;
                        case CommandType.StoredProcedure:
                            _command.ExecuteNonQuery();
                            // Procedures registered without an output parameter leave result as
                            // default(T); callers that only execute rely on this.
                            if (string.IsNullOrEmpty(_outputName)) break;

                            result = useDefaultIfOutputNull
                                ? GetOutputValue<T>(_outputName, true)
                                : GetOutputValue<T>(_outputName, false);
                            break;
                    }
                });
                return result;
            }
            catch (Exception e)
            {
                throw new DbCommandException(e, commandText, commandType);
            }
            finally
            {
                // Runs in finally, so a failed call cannot leave parameters or an output name
                // behind for the next call on this shared command.
                Reset();
            }
        }

        /// <summary>
        /// Only Input and Output directions are accepted. Input parameters carry their value, while
        /// an Output parameter is registered by name so Run can read it back. Any other direction
        /// throws NotSupportedException.
        /// </summary>
        private void AddParam(DbParam dbParam)
        {
            // we can not keep DbParameter declaration as class member, because we should create parameters 
            // after impersonalization (some type of provider can use legacy windows auth methods for connection)
            var param = _factory.CreateParameter();
            param.ParameterName = dbParam.Name;
            param.DbType = dbParam.Type;
            param.Direction = dbParam.Direction;

            if (dbParam.Direction == ParameterDirection.Input)
            {
                param.Value = dbParam.Value;
            }
            else if (dbParam.Direction == ParameterDirection.Output)
            {
                // The check runs before Add, so a second output parameter is never attached; the
                // finally block in Run still clears the parameters added earlier.
                if (!string.IsNullOrEmpty(_outputName)) throw new ArgumentException("Query has two output parameters");
                _outputName = dbParam.Name;
            }
            else
            {
                throw new NotSupportedException();
            }

            _command.Parameters.Add(param);
        }

        private void Reset()
        {
            _command.Parameters.Clear();
            _outputName = null;
        }

        /// <summary>
        /// Fill runs the current command text with the already-open connection and loads every
        /// returned row into a new table.
        /// </summary>
        private DataTable GetReader()
        {
            var adapter = _factory.CreateDataAdapter();
            adapter.SelectCommand = _command;
            var dt = new DataTable();
            adapter.Fill(dt);
            return dt;
        }

        /// <summary>
        /// The output value is read as text and then converted, so "42" becomes 42 for int. DBNull
        /// or whitespace gives an empty string, which returns default(T) when nullable is true and
        /// throws InvalidDataException otherwise.
        /// </summary>
        private T GetOutputValue<T>(string paramName, bool nullable)
        {
            var value = _command.Parameters[paramName].Value.ToString();
            if (string.IsNullOrWhiteSpace(value))
            {
                if (nullable)
                {
                    Logger.Debug($"GetOutputValue Method: the '{paramName}' parameter is empty, return {default(T)}");
                    return default(T);
                }

                throw new InvalidDataException("Failed to get value from param " + paramName + ": value is empty");
            }

            return (T)Convert.ChangeType(value, typeof(T));
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Closes the connection through the helper, which logs close errors instead of throwing,
        /// then disposes the command; the flag turns repeat calls into no-ops.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                DbConnectionHelper.Close(_command.Connection);
                _command.Dispose(); 
            }

            _disposed = true;
        }

        #endregion
    }
}
