/*
 * Wraps one ADO.NET connection and one reusable command, both created from a provider factory, and
 * gives the upload code one method per stored procedure or SQL text it runs against the repository
 * database. Most methods follow the same path: call OpenConnection, overwrite the shared command's
 * text and type, build parameters through the factory, execute, read any output parameter as text
 * and convert it, then clear the parameters. All methods reuse the single command and its
 * parameter collection, so calls on one instance must not overlap, and a method that does not
 * clear the collection first relies on the previous call having cleared it. Most methods trace
 * failures and rethrow them, while the bulk-operation, table-creation and table-read helpers trace
 * and swallow them, returning nothing or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Principal;
using Ellavan.Common.StateInTime;

namespace Ellavan.Common.StateInTimeUpload
{
    /// <summary>
    /// IDisposable is used only to close the connection; the factory, connection and command are
    /// created once in the constructor and reused for the life of the instance.
    /// </summary>
    public class DatabaseOperator : IDisposable
    {
        /// <summary>
        /// Provider factory chosen by invariant name. Every parameter and data adapter in this
        /// class comes from it, except the single SqlParameter in UpdateDoubledProperty, so
        /// parameter objects match the provider's command type.
        /// </summary>
        protected DbProviderFactory dbFactory;
        /// <summary>
        /// The one connection shared by every call. BulkSave requires it to be a SqlConnection; all
        /// other methods use only the general DbConnection members.
        /// </summary>
        protected DbConnection dbConnection;
        /// <summary>
        /// The one command reused by every method. Its CommandText, CommandType and Parameters are
        /// overwritten on each call, so after a call its state reflects only the last operation.
        /// </summary>
        protected DbCommand dbCommand;
        /// <summary>
        /// Copy of the connection string passed to the constructor; the connection receives the
        /// same value there.
        /// </summary>
        protected string connectionString = String.Empty;
        
        /// <summary>
        /// Chains to the two-argument constructor first, so the 1800-second default set there is
        /// then replaced by operationTimeout. Example: passing 60 leaves dbCommand.CommandTimeout
        /// at 60 for every later call.
        /// </summary>
        public DatabaseOperator(string sProvider, string sConnectionString, int operationTimeout): this(sProvider, sConnectionString)
        {
            OperationTimeout = operationTimeout;
        }

        #region SP Names

        /// <summary>
        /// Risk-assessment procedures run by the methods in the SID history + stale data region;
        /// each is read through ExecuteScalar and turned into a count.
        /// </summary>
        readonly protected string spSensitiveFilesAccessibleBy = "Risk_Assessment_Sensitive_Files_Accessible_By";
        readonly protected string spUsersWithPermissionsToSensitiveStaleFiles = "Risk_Assessment_Users_With_Permissions_To_Sensitive_Stale_Files";
        readonly protected string spInactiveUsersWithPermissionsToSensitiveFiles = "Risk_Assessment_Inactive_Users_With_Permissions_To_Sensitive_Files";
        readonly protected string spUsersWithPermissionsToSensitiveFiles = "Risk_Assessment_Users_With_Permissions_To_Sensitive_Files";
        readonly protected string spSensitiveStaleFiles = "Risk_Assessment_Sensitive_Stale_Files";
        readonly protected string spOverallSensitiveFiles = "Risk_Assessment_Overall_Sensitive_Files";
        readonly protected string spOverallUsers = "Risk_Assessment_Overall_Users";

        /// <summary>
        /// Parameterless procedures run by the Init/End bulk methods through
        /// iExecuteSingleSpCommand; the plain and Azure pairs are separate procedures.
        /// </summary>
        readonly protected string spInitBulkOperation = "InitBulkOperation";
        readonly protected string spEndBulkOperation = "EndBulkOperation";
        readonly protected string spInitAzureBulkOperation = "InitAzureBulkOperation";
        readonly protected string spEndAzureBulkOperation = "EndAzureBulkOperation";

        readonly protected string spAddItem = "AddItem";
        readonly protected string spGetItem = "GetItem";

        /// <summary>
        /// Repository procedure names. The fields are readonly and initialized here, so a derived
        /// class can read them but cannot assign them.
        /// </summary>
        readonly protected string spRemoveObject = "CONF_REP_DeletObject";
        readonly protected string spDeleteSession = "CONF_REP_DeleteSession";
        readonly protected string spUpdateOrganizationUnitPaths = "CONF_REP_UpdateOrganizationUnits";
        readonly protected string spUpdatePath = "CONF_REP_UpdatePaths";
        readonly protected string spUpdateMembersPaths = "CONF_REP_UpdateMembersPaths";
        readonly protected string spAddObjectPropertyReturnId = "CONF_REP_AddObjectPropertyReturnId";
        readonly protected string spAddObjectTypeReturnId = "CONF_REP_AddObjectTypeReturnId";
        readonly protected string spDeleteMembersOfLists = "CONF_REP_DeleteMembersOfLists";
        readonly protected string spSafeAddObjectReturnId = "CONF_REP_SafeAddObjectReturnId";

        readonly protected string spRemoveMultiPropertyValues = "CONF_REP_RemoveMultiPropertyValues";

        readonly protected string spAddMultiPropertyValue = "CONF_REP_AddMultiPropertyValue";

        readonly protected string spGetObjectsMaxIds = "CONF_REP_GetObjectsMaxIds";
        readonly protected string spGetPropertyValuesMaxIds = "CONF_REP_GetPropertyValuesMaxIds";
        readonly protected string spGetGPOObjectsMaxIds = "CONF_REP_GetGPOObjectsMaxIds";
        readonly protected string spGetGPOFoldersMaxIds = "CONF_REP_GetGPOFoldersMaxIds";
        readonly protected string spGetGPOPropertiesMaxIds = "CONF_REP_GetGPOPropertiesMaxIds";

        /// <summary>
        /// Used by DeleteGPOObject, which identifies the object by its guid text together with a
        /// session and item id.
        /// </summary>
        readonly protected string spDeleteGPOObject = "CONF_REP_DeleteGPOObject";

        readonly protected string spDeleteSessionItem = "CONF_REP_DeleteSessionItem";
        readonly protected string spDeleteSessionByProductCode = "CONF_REP_DeleteSessionByProductCode";

        /// <summary>
        /// AddSessionReturnId chooses between this procedure and the zero-session one below based
        /// on IConfRepSession.ZeroSession.
        /// </summary>
        readonly protected string spAddSessionReturnIdByProductCode = "CONF_REP_AddSessionReturnIdByProductCode";

        /// <summary>
        /// Read by GetAvailableSessions as a one-column result set and by GetZeroSessionId through
        /// an output parameter.
        /// </summary>
        readonly protected string spGetAvailableSessionsByProductCode = "CONF_REP_GetAvailableSessionsByProductCode";
        readonly protected string spGetZeroSessionIdByProductCode = "CONF_REP_GetZeroSessionIdByProductCode";

        readonly protected string spGetZeroSessionDateTimeByProductCode = "CONF_REP_GetZeroSessionDateTimeByProductCode";
        readonly protected string spGetZeroSessionFullDateTimeByProductCode = "CONF_REP_GetZeroSessionFullDateTimeByProductCode";

        /// <summary>
        /// Used by DeleteZeroSession, which sends managed object, container id and product code but
        /// no date.
        /// </summary>
        readonly protected string spDeleteZeroSessionByProductCode = "CONF_REP_DeleteZeroSessionByProductCode";

        /// <summary>
        /// Chosen instead of spAddSessionReturnIdByProductCode when the session passed to
        /// AddSessionReturnId is a zero session.
        /// </summary>
        readonly protected string spAddZeroSessionReturnIdByProductCode = "CONF_REP_AddZeroSessionReturnIdByProductCode";

        /// <summary>
        /// Azure session deletions, run by DeleteAzureSession and DeleteAzureZeroSession with the
        /// same parameter sets as their non-Azure counterparts.
        /// </summary>
        readonly protected string spDeleteAzureSessionByProductCode = "CONF_REP_DeleteAzureSessionByProductCode";
        readonly protected string spDeleteAzureZeroSessionByProductCode = "CONF_REP_DeleteAzureZeroSessionByProductCode";

        readonly protected string spDeleteAzureSessionItem = "CONF_REP_DeleteAzureSessionItem";

        readonly protected string spAddSecurityNameReturnId = "Security_AddNameReturnId";

        readonly protected string spAddSecurityPropertyReturnId = "Security_AddPermissionReturnId";

        /// <summary>
        /// Parameterless procedures run by InitPermissionsBulkOperation and
        /// EndPermissionsBulkOperation.
        /// </summary>
        readonly protected string spInitEffectivePermissionsBulkOperation = "Security_InitBulkOperation";
        readonly protected string spEndEffectivePermissionsBulkOperation = "Security_EndBulkOperation";

        /// <summary>
        /// AddMember and RemoveMember send a parent and member guid pair; RemoveMembership sends
        /// one object guid with a member type.
        /// </summary>
        readonly protected string spAddMember = "Security_AddMembership";
        readonly protected string spRemoveMember = "Security_RemoveMembership";
        readonly protected string spRemoveMembership = "Security_Clear";

        #endregion

        #region Init

        /// <summary>
        /// Builds every ADO.NET object up front without opening anything; the connection is opened
        /// by the first method that calls OpenConnection. An unregistered provider name makes
        /// DbProviderFactories.GetFactory throw here, so no instance is created.
        /// </summary>
        public DatabaseOperator(string sProvider, string sConnectionString)
        {
            //provider for the specific database
            dbFactory = DbProviderFactories.GetFactory(sProvider);
            // CreateConnection returns an unopened connection of the provider's own type, which is
            // the object BulkSave later tests for SqlConnection.
            dbConnection = dbFactory.CreateConnection();
            dbConnection.ConnectionString = sConnectionString;

            //command
            dbCommand = dbFactory.CreateCommand();
            // Default of 1800 seconds (30 minutes) for every command run through dbCommand; the
            // three-argument constructor and the OperationTimeout setter replace it.
            dbCommand.CommandTimeout = 1800;
            // The command is bound to the connection once here, so no method has to set Connection
            // again.
            dbCommand.Connection = dbConnection;

            connectionString = sConnectionString;
        }

        /// <summary>
        /// Gets Command timeout in seconds
        /// </summary>
        public Int32 OperationTimeout
        {
            // dbCommand is assigned in the constructor, so the fallback of 0 is reached only if a
            // derived class clears the protected field.
            get
            {
                if (dbCommand != null) return dbCommand.CommandTimeout;
                return default(Int32);
            }
            // A new value applies to every later call on dbCommand, including data adapter reads
            // that use it as their select command; BulkSave does not use dbCommand, so its
            // timeouts are unaffected.
            set
            {
                if (dbCommand != null)
                    dbCommand.CommandTimeout = value;
            }
        }
        #endregion Init

        #region IDisposable Members

        /// <summary>
        /// Delegates to CloseConnection and does not dispose the connection or command objects, so
        /// a later OpenConnection on the same instance can open the connection again.
        /// </summary>
        public void Dispose()
        {
            CloseConnection();
        }

        #endregion IDisposable Members

        #region Basic database methods

        /// <summary>
        /// Virtual so a derived class can change how the connection is opened. Calling it on an
        /// already open connection does nothing, which is why every method can call it
        /// unconditionally at its start.
        /// </summary>
        public virtual void OpenConnection()
        {
            // A Broken connection cannot be reopened directly, so it is moved to Closed first; the
            // state check below then sees a non-open connection and reopens it.
            if (dbConnection.State == ConnectionState.Broken)
                dbConnection.Close(); //some kind of fix

            // Any state other than Open leads to the FaultTolerance.Retry call; this class never
            // calls Open on the connection itself.
            if (dbConnection.State != ConnectionState.Open)
                FaultTolerance.Retry(dbConnection);
        }
        /// <summary>
        /// Check if connection opened
        /// </summary>
        public bool ConnectionOpened
        {
            // True only for the Open state; Broken, Closed or Connecting all read as false.
            get { return (dbConnection.State == ConnectionState.Open); }
        }

        /// <summary>
        /// Virtual like OpenConnection. Close is skipped when the connection is already Closed, and
        /// any exception from it is traced instead of thrown, so Dispose does not throw from here.
        /// </summary>
        public virtual void CloseConnection()
        {
            try
            {
                if (dbConnection.State != ConnectionState.Closed)
                {
                    dbConnection.Close();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("CloseConnection {0}: {1}", E.Message, E.StackTrace);
            }
        }

        /// <summary>
        /// Works only on a SqlConnection: it opens the connection through OpenConnection and hands
        /// it, with a new ConnectionTimeoutSettings, to the bulk copy manager, which receives both
        /// arrays as given. dbCommand, its parameters and OperationTimeout play no part in this
        /// path.
        /// </summary>
        public void BulkSave(DataTable[] tables, string[] destinations)
        {
            var sqlConnection = dbConnection as SqlConnection;
            if (sqlConnection != null)
            {
                OpenConnection();
                DatabaseToolsFactory.GetBulkCopyManager(sqlConnection, new ConnectionTimeoutSettings()).WriteToDatabase(tables, destinations);
                return;
            }
            // A connection from any other provider ends here with NotSupportedException naming the
            // connection's runtime type, and the connection is not opened.
            throw new NotSupportedException("Not supported connection type: " + dbConnection.GetType().Name);
        }
        #endregion Basic database methods

        #region Confidential repositories

        public int AddSessionReturnId(IConfRepSession Session, string sManagedObject, int productCode, Guid managedObjectId)
        {
            DbParameter oParameter;

            try
            {
                OpenConnection();

                // ZeroSession selects only the procedure name; the parameters built after this
                // branch are the same for both procedures.
                if (Session.ZeroSession)
                {
                    dbCommand.CommandText = spAddZeroSessionReturnIdByProductCode;
                }
                else
                {
                    dbCommand.CommandText = spAddSessionReturnIdByProductCode;
                }



                dbCommand.CommandType = CommandType.StoredProcedure;
                // The collection is emptied before adding, so parameters left by an earlier call
                // cannot collide with the names added here.
                if ((dbCommand.Parameters != null) && (dbCommand.Parameters.Count > default(Int32)))
                    dbCommand.Parameters.Clear();

                //Managed object
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Managed_Object";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sManagedObject;
                dbCommand.Parameters.Add(oParameter);

                //Session time
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Date";
                oParameter.DbType = DbType.DateTime;
                oParameter.Direction = ParameterDirection.Input;
                // The date is sent as the text from DateTime.ToString(), in the current culture's
                // default pattern, while DbType stays DateTime, leaving the provider to convert
                // the text back to a date.
                oParameter.Value = Session.SessionDate.ToString();
                dbCommand.Parameters.Add(oParameter);

                //Product Code
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Product_Code";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                // Sent as text under DbType.Int32, so the provider converts it back to a number;
                // for example 12 travels as "12" and arrives as 12.
                oParameter.Value = productCode.ToString();
                dbCommand.Parameters.Add(oParameter);

                //Container Id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Container_Id";
                oParameter.DbType = DbType.Guid;
                oParameter.Direction = ParameterDirection.Input;
                // The managed object's Guid is sent as @Container_Id, the same parameter name the
                // delete and lookup methods use for their containerId argument.
                oParameter.Value = managedObjectId;
                dbCommand.Parameters.Add(oParameter);

                //return value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Id";
                oParameter.DbType = DbType.Int32;
                // Output only, with no input value; it is read by name after ExecuteNonQuery.
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                var nResult = default(Int32);
                // A NULL output arrives as DBNull.Value, whose ToString() is an empty string, so
                // the method returns 0 instead of failing in Convert.ToInt32. Example: an output
                // of 17 reads as "17" and returns 17.
                string sResult = dbCommand.Parameters["@Session_Id"].Value.ToString();
                if (!String.IsNullOrEmpty(sResult))
                    nResult = Convert.ToInt32(sResult);

                // Reached only on success; when an exception occurs the catch block rethrows and
                // these parameters stay in the collection.
                dbCommand.Parameters.Clear();
                return nResult;
            }
            catch (Exception E)
            {
                Trace.TraceError("AddSessionReturnId: {0}", E.ToString());
                throw;
            }
        }

        /// <summary>
        /// Deletes by managed object and session date only, without product code or container id.
        /// Parameters are not cleared first, so the collection is expected to be empty on entry.
        /// </summary>
        public void DeleteSession(IConfRepSession Session, bool bIfZeroSession, string sManagedObject)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spDeleteSession;
                dbCommand.CommandType = CommandType.StoredProcedure;

                //Managed object
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Managed_Object";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sManagedObject;
                dbCommand.Parameters.Add(oParameter);

                //Session time
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Date";
                oParameter.DbType = DbType.DateTime;
                oParameter.Direction = ParameterDirection.Input;
                // GetDateTime produces the same culture-dependent text that AddSessionReturnId
                // sends, so both calls present the session date in one format.
                oParameter.Value = GetDateTime(Session.SessionDate);
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("DeleteSession: {0}", E.ToString());
                throw;
            }
        }

        /// <summary>
        /// Product-code overload: identifies the session by managed object, container id, session
        /// date and product code, and clears the collection before adding.
        /// </summary>
        public void DeleteSession(IConfRepSession Session, bool bIfZeroSession, string sManagedObject, int productCode, Guid containerId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spDeleteSessionByProductCode;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();

                //Managed object
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Managed_Object";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sManagedObject;
                dbCommand.Parameters.Add(oParameter);

                //Container Id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Container_Id";
                oParameter.DbType = DbType.Guid;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = containerId;
                dbCommand.Parameters.Add(oParameter);

                //Session time
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Date";
                oParameter.DbType = DbType.DateTime;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = GetDateTime(Session.SessionDate);
                dbCommand.Parameters.Add(oParameter);

                //Product Code
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Product_Code";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                // Unlike AddSessionReturnId, the product code is assigned as an int here, not as
                // text.
                oParameter.Value = productCode;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("DeleteSession: {0}", E.ToString());
                throw;
            }
        }

        /// <summary>
        /// Azure counterpart of the overload above, taking the session date directly rather than
        /// from an IConfRepSession; the parameter set and order are the same.
        /// </summary>
        public void DeleteAzureSession(DateTime session, string sManagedObject, int productCode, Guid containerId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spDeleteAzureSessionByProductCode;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();

                //Managed object
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Managed_Object";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sManagedObject;
                dbCommand.Parameters.Add(oParameter);

                //Container Id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Container_Id";
                oParameter.DbType = DbType.Guid;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = containerId;
                dbCommand.Parameters.Add(oParameter);

                //Session time
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Date";
                oParameter.DbType = DbType.DateTime;
                oParameter.Direction = ParameterDirection.Input;
                // The DateTime is converted to text through GetDateTime, exactly as for non-Azure
                // sessions.
                oParameter.Value = GetDateTime(session);
                dbCommand.Parameters.Add(oParameter);

                //Product Code
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Product_Code";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = productCode;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("DeleteAzureSession: {0}", E.ToString());
                throw;
            }
        }
        
        /// <summary>
        /// Runs the zero-session delete for a managed object, container and product code; no date
        /// parameter is sent.
        /// </summary>
        public void DeleteZeroSession(string sManagedObject, int productCode, Guid containerId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spDeleteZeroSessionByProductCode;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();

                //Managed object
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Managed_Object";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sManagedObject;
                dbCommand.Parameters.Add(oParameter);

                //Container Id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Container_Id";
                oParameter.DbType = DbType.Guid;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = containerId;
                dbCommand.Parameters.Add(oParameter);

                //Product Code
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Product_Code";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = productCode;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("DeleteZeroSession: {0}", E.ToString());
                throw;
            }
        }
         
        /// <summary>
        /// Azure counterpart of DeleteZeroSession with the same three parameters.
        /// </summary>
        public void DeleteAzureZeroSession(string sManagedObject, int productCode, Guid containerId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spDeleteAzureZeroSessionByProductCode;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();

                //Managed object
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Managed_Object";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sManagedObject;
                dbCommand.Parameters.Add(oParameter);

                //Container Id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Container_Id";
                oParameter.DbType = DbType.Guid;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = containerId;
                dbCommand.Parameters.Add(oParameter);

                //Product Code
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Product_Code";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = productCode;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("DeleteAzureZeroSession: {0}", E.ToString());
                throw;
            }
        }

        public void DeleteSessionItem(int sessionId, int itemId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spDeleteSessionItem;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();

                //session item
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Item_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = itemId;
                dbCommand.Parameters.Add(oParameter);

                //execute
                try
                {
                    // A failure here still passes through the finally below before reaching the
                    // outer catch, so the collection is empty when the exception leaves the
                    // method.
                    dbCommand.ExecuteNonQuery();
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("DeleteSessionItem: {0}", E.ToString());
                throw;
            }
        }

        public void DeleteAzureSessionItem(int sessionId, int itemId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spDeleteAzureSessionItem;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();

                //session item
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Item_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = itemId;
                dbCommand.Parameters.Add(oParameter);

                //execute
                try
                {
                    dbCommand.ExecuteNonQuery();
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("DeleteSessionItem: {0}", E.ToString());
                throw;
            }
        }

        /// <summary>
        /// Deletes one GPO object identified by its guid text, a session id and an item id.
        /// Parameters are cleared before adding and again in the inner finally, so the collection
        /// is empty after the call whether it succeeds or fails.
        /// </summary>
        public void DeleteGPOObject(int sessionId, int itemId, string gpoGuid)
        {
            DbParameter oParameter;

            try
            {
                OpenConnection();

                dbCommand.CommandText = spDeleteGPOObject;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();

                // gpo guid
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@GPO_Guid";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                // The GPO guid arrives as a string and is sent as DbType.String, unlike the
                // container ids elsewhere, which are sent as DbType.Guid.
                oParameter.Value = gpoGuid;
                dbCommand.Parameters.Add(oParameter);

                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //session item
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Item_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = itemId;
                dbCommand.Parameters.Add(oParameter);

                //execute
                try
                {
                    dbCommand.ExecuteNonQuery();
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("DeleteGPOObject: {0}", E.ToString());
                throw;
            }
        }

        public DateTime GetZeroSessionFullDateTime(string managedObject, int productCode, Guid containerId)
        {
            DbParameter oParameter;

            try
            {
                OpenConnection();
                dbCommand.CommandText = spGetZeroSessionFullDateTimeByProductCode;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();

                //Managed object
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Managed_Object";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = managedObject;
                dbCommand.Parameters.Add(oParameter);

                //Container Id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Container_Id";
                oParameter.DbType = DbType.Guid;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = containerId;
                dbCommand.Parameters.Add(oParameter);

                //Product Code
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Product_Code";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = productCode;
                dbCommand.Parameters.Add(oParameter);

                //creation time
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Creation_Time";
                oParameter.DbType = DbType.DateTime;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                DateTime oResult = default(DateTime);
                // The DateTime output is turned into text and parsed back by Convert.ToDateTime
                // under the current culture. Example: DBNull becomes "" and the method returns
                // DateTime.MinValue.
                string sResult = dbCommand.Parameters["@Creation_Time"].Value.ToString();

                if (!String.IsNullOrEmpty(sResult))
                    oResult = Convert.ToDateTime(sResult);

                dbCommand.Parameters.Clear();
                return oResult;
            }
            catch (Exception E)
            {
                Trace.TraceError("GetZeroSessionFullDateTime: {0}", E.ToString());
                throw;
            }
        }

        /// <summary>
        /// Removes one object identified by session id and object guid text. The guid is traced
        /// before the call, so the log shows which object was being removed even if the call then
        /// fails. Parameters are not cleared first.
        /// </summary>
        public void RemoveObject(int session, string guid)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                Trace.TraceInformation("Removing object {0}", guid);

                dbCommand.CommandText = spRemoveObject;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = session;
                dbCommand.Parameters.Add(oParameter);

                //object guid
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Object_Guid";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = guid;
                dbCommand.Parameters.Add(oParameter);
                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("RemoveObject: {0}", E.ToString());
                throw;
            }
        }

        /// <summary>
        /// Sends one property change to the organization-unit path procedure: the property's
        /// original and display names plus the before and after values from newObject. A null
        /// newObject or ObjectProperty raises a NullReferenceException inside the try, which is
        /// traced and rethrown.
        /// </summary>
        public void UpdateOrganizationUnitPaths(IConfRepPropertyValue newObject, int sessionId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spUpdateOrganizationUnitPaths;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //propertyName
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PropertyName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                // ObjectOriginalPropertyName goes to @PropertyName and ObjectPropertyName to
                // @FriendlyName.
                oParameter.Value = newObject.ObjectProperty.ObjectOriginalPropertyName;
                dbCommand.Parameters.Add(oParameter);

                //friendlyName
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@FriendlyName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.ObjectProperty.ObjectPropertyName;
                dbCommand.Parameters.Add(oParameter);

                //prevValue
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PrevValue";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                // BeforeValue and Value are the old and new text of the property; the procedure
                // receives them as @PrevValue and @CurrValue.
                oParameter.Value = newObject.BeforeValue;
                dbCommand.Parameters.Add(oParameter);

                //currValue
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@CurrValue";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.Value;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("UpdateOrganizationUnitPaths: {0}", E.ToString());
                throw;
            }
        }

        public void UpdatePath(IConfRepPropertyValue newObject, int sessionId)
        {
            UpdatePath(newObject.ObjectProperty.ObjectOriginalPropertyName, 
                newObject.BeforeValue, newObject.BeforeValue, newObject.Value, sessionId);
        }

        /// <summary>
        /// Not cleared before adding, so it expects an empty collection on entry; the finally block
        /// clears it afterwards on both success and failure.
        /// </summary>
        public void UpdatePath(string propertyName, string searhPattern, string previousValue, string currentValue, int sessionId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spUpdatePath;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //propertyName
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PropertyName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = propertyName;
                dbCommand.Parameters.Add(oParameter);

                //searchPattern
                oParameter = dbFactory.CreateParameter();
                // The search pattern is sent separately from the previous value, so a caller can
                // match on one text and report another; the overload above sends the same text for
                // both.
                oParameter.ParameterName = "@SearchPattern";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = searhPattern;
                dbCommand.Parameters.Add(oParameter);

                //prevValue
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PrevValue";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = previousValue;
                dbCommand.Parameters.Add(oParameter);

                //currValue
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@CurrValue";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = currentValue;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
            }
            catch (Exception E)
            {
                Trace.TraceError("UpdatePath: {0}", E.ToString());
                throw;
            }
            finally
            {
                dbCommand.Parameters.Clear();
            }
        }

        /// <summary>
        /// Like UpdateOrganizationUnitPaths, but the property name comes from the caller instead of
        /// newObject.ObjectProperty and no friendly name is sent. Parameters are not cleared first.
        /// </summary>
        public void UpdateMembersPaths(IConfRepPropertyValue newObject, string propName, int sessionId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spUpdateMembersPaths;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //propertyName
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PropertyName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = propName;
                dbCommand.Parameters.Add(oParameter);

                //prevValue
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PrevValue";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.BeforeValue;
                dbCommand.Parameters.Add(oParameter);

                //currValue
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@CurrValue";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.Value;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("UpdateMembersPaths: {0}", E.ToString());
                throw;
            }
        }


        public void UpdateDoubledProperty(int session, IConfRepPropertyValue newObject, string sFieldName)
        {
            try
            {
                OpenConnection();
                dbCommand.CommandType = CommandType.Text;

                // Format slots: {0} is the guid inside single quotes with each ' doubled, {1} is
                // the session number, {2} is the column name inside brackets with each ] doubled.
                // Example: sFieldName "x]y" becomes [x]]y] and guid "a'b" becomes 'a''b'.
                dbCommand.CommandText = string.Format(
@"
	UPDATE CONF_REP_Objects SET [{2}] = @STR
		WHERE [Ï] in 
			(SELECT [Ï] FROM CONF_REP_GetObject({1} ,'{0}') WHERE
				([PropertyValue]=(SELECT TOP 1 [CONF_REP_PropertyValues_MultiInfo].[ï] FROM CONF_REP_PropertyValues_MultiInfo WHERE [CONF_REP_PropertyValues_MultiInfo].Original= @STR))
)
"
, EscapeSqlLiteral(newObject.ObjectGUID), session.ToString(), EscapeSqlIdentifier(sFieldName));

                // Cleared before adding because this method adds @STR by name and must not inherit
                // parameters from an earlier call.
                dbCommand.Parameters.Clear();
                // Created as a SqlParameter rather than through dbFactory, so this call relies on
                // the command accepting SqlClient parameters; @STR appears twice in the text but
                // needs only this one parameter.
                dbCommand.Parameters.Add(new SqlParameter("@STR", newObject.Value));

                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("UpdateDoubledProperty: {0}", E.ToString());
                throw;
            }
        }

        /// <summary>
        /// Lists the session dates stored for a managed object, container and product code. It has
        /// no catch block, so connection or procedure errors reach the caller untraced, while a row
        /// whose date cannot be parsed is traced and skipped.
        /// </summary>
        public List<IConfRepSession> GetAvailableSessions(string sManagedObject, int productCode, Guid containerId)
        {
            OpenConnection();
            dbCommand.CommandText = spGetAvailableSessionsByProductCode;
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Parameters.Clear();

            var parameter = dbFactory.CreateParameter();
            parameter.ParameterName = "@Managed_Object";
            parameter.DbType = DbType.String;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = sManagedObject;
            dbCommand.Parameters.Add(parameter);

            //Container Id
            parameter = dbFactory.CreateParameter();
            parameter.ParameterName = "@Container_Id";
            parameter.DbType = DbType.Guid;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = containerId;
            dbCommand.Parameters.Add(parameter);

            //Product Code
            parameter = dbFactory.CreateParameter();
            parameter.ParameterName = "@Product_Code";
            parameter.DbType = DbType.Int32;
            parameter.Direction = ParameterDirection.Input;
            // The product code is sent as text under DbType.Int32, as in AddSessionReturnId.
            parameter.Value = productCode.ToString();
            dbCommand.Parameters.Add(parameter);

            // Fill runs dbCommand with the parameters above; OpenConnection has already opened the
            // connection, and Fill leaves an open connection open afterwards.
            var dbAdapter = dbFactory.CreateDataAdapter();
            dbAdapter.SelectCommand = dbCommand;

            DataTable dt = new DataTable();
            dbAdapter.Fill(dt);
            var result = new List<IConfRepSession>();
            // A result without exactly one column is treated as unexpected and yields an empty
            // list rather than an exception. Example: a two-column result returns no sessions even
            // when it has rows.
            if (dt.Columns.Count != 1)
                return result;

            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    // The first cell goes through ToString and DateTime.Parse under the current
                    // culture. ToLocalTime then treats a value without an offset (Kind
                    // Unspecified) as UTC, so on a machine at UTC+2 a stored 10:00 becomes 12:00
                    // in SessionDate.
                    DateTime parsed = DateTime.Parse(dr.ItemArray[0].ToString());
                    //convert to local time
                    var session = new ConfRepSession { SessionDate = parsed.ToLocalTime() };
                    result.Add(session);
                }
                catch (Exception E)
                {
                    Trace.TraceError("GetAvailableSessions {0}: {1}", E.Message, E.StackTrace);
                }
            }
            // The parameters stay on the command after return; later methods that clear first are
            // not affected by them.
            return result;
        }

        public DateTime GetZeroSessionDateTime(string sManagedObject, int productCode, Guid containerId)
        {
            OpenConnection();

            dbCommand.CommandText = spGetZeroSessionDateTimeByProductCode;
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Parameters.Clear();

            //Managed object
            var parameter = dbFactory.CreateParameter();
            parameter.ParameterName = "@Managed_Object";
            parameter.DbType = DbType.String;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = sManagedObject;
            dbCommand.Parameters.Add(parameter);

            //Container Id
            parameter = dbFactory.CreateParameter();
            parameter.ParameterName = "@Container_Id";
            parameter.DbType = DbType.Guid;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = containerId;
            dbCommand.Parameters.Add(parameter);

            //Product Code
            parameter = dbFactory.CreateParameter();
            parameter.ParameterName = "@Product_Code";
            parameter.DbType = DbType.Int32;
            parameter.Direction = ParameterDirection.Input;
            parameter.Value = productCode;
            dbCommand.Parameters.Add(parameter);

            //creation time
            parameter = dbFactory.CreateParameter();
            parameter.ParameterName = "@Creation_Time";
            parameter.DbType = DbType.DateTime;
            parameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(parameter);

            dbCommand.ExecuteNonQuery();

            DateTime result = DateTime.MinValue;
            // DBNull turns into an empty string here, which keeps MinValue as the result; any
            // non-empty text is parsed by Convert.ToDateTime under the current culture.
            string sCreationTime = dbCommand.Parameters["@Creation_Time"].Value.ToString();
            if (!String.IsNullOrEmpty(sCreationTime))
                result = Convert.ToDateTime(sCreationTime);

            dbCommand.Parameters.Clear();
            return result;
        }

        public int AddObjectPropertyReturnId(string original, string friendly)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spAddObjectPropertyReturnId;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //original
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PropertyName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = original;
                dbCommand.Parameters.Add(oParameter);

                //friendly
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@FriendlyName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = friendly;
                dbCommand.Parameters.Add(oParameter);

                //return value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PropertyId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                var nResult = default(Int32);
                string sResult = dbCommand.Parameters["@PropertyId"].Value.ToString();
                if (!String.IsNullOrEmpty(sResult))
                    nResult = Convert.ToInt32(sResult);

                dbCommand.Parameters.Clear();
                return nResult;
            }
            catch (Exception E)
            {
                Trace.TraceError("AddObjectPropertyReturnId: {0}", E.ToString());
                throw;
            }
        }

        public int AddObjectTypeReturnId(string type)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spAddObjectTypeReturnId;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //original
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@ObjectType";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = type;
                dbCommand.Parameters.Add(oParameter);

                //return value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@ObjectTypeId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);
                
                //execute sp
                dbCommand.ExecuteNonQuery();
                var nResult = default(Int32);
                string sResult = dbCommand.Parameters["@ObjectTypeId"].Value.ToString();
                if (!String.IsNullOrEmpty(sResult))
                    nResult = Convert.ToInt32(sResult);

                dbCommand.Parameters.Clear();
                return nResult;
            }
            catch (Exception E)
            {
                Trace.TraceError("AddObjectTypeReturnId: {0}", E.ToString());
                throw;
            }
        }

        public int GetObjectsMaxIds(int sessionId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spGetObjectsMaxIds;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@SessionId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //return value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@MaxId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                var nResult = default(Int32);
                string sResult = dbCommand.Parameters["@MaxId"].Value.ToString();
                // Example: an output of 250 reads as "250" and returns 250; a NULL output reads as
                // "" and returns 0.
                int result;
                if (!string.IsNullOrEmpty(sResult))
                {
                    nResult = Convert.ToInt32(sResult);
                    result = nResult;
                }
                else
                    result = default(Int32);

                dbCommand.Parameters.Clear();
                return result;
            }
            catch (Exception E)
            {
                Trace.TraceError("GetObjectsMaxIds: {0}", E.ToString());
                throw;
            }
        }

        public int GetGPOObjectsMaxIds(int sessionId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spGetGPOObjectsMaxIds;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@SessionId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //return value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@MaxId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                var nResult = default(Int32);
                string sResult = dbCommand.Parameters["@MaxId"].Value.ToString();
                int result;
                if (!string.IsNullOrEmpty(sResult))
                {
                    nResult = Convert.ToInt32(sResult);
                    result = nResult;
                }
                else
                    result = default(Int32);

                dbCommand.Parameters.Clear();
                return result;
            }
            catch (Exception E)
            {
                Trace.TraceError("GetObjectsMaxIds: {0}", E.ToString());
                throw;
            }
        }

        public int GetGPOFoldersMaxIds(int sessionId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spGetGPOFoldersMaxIds;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@SessionId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //return value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@MaxId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                var nResult = default(Int32);
                string sResult = dbCommand.Parameters["@MaxId"].Value.ToString();
                int result;
                if (!string.IsNullOrEmpty(sResult))
                {
                    nResult = Convert.ToInt32(sResult);
                    result = nResult;
                }
                else
                    result = default(Int32);

                dbCommand.Parameters.Clear();
                return result;
            }
            catch (Exception E)
            {
                Trace.TraceError("GetObjectsMaxIds: {0}", E.ToString());
                throw;
            }
        }

        public int GetGPOPropertiesMaxIds(int sessionId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spGetGPOPropertiesMaxIds;
                dbCommand.CommandType = CommandType.StoredProcedure;
                dbCommand.Parameters.Clear();
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@SessionId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //return value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@MaxId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                var nResult = default(Int32);
                string sResult = dbCommand.Parameters["@MaxId"].Value.ToString();
                int result;
                if (!string.IsNullOrEmpty(sResult))
                {
                    nResult = Convert.ToInt32(sResult);
                    result = nResult;
                }
                else
                    result = default(Int32);

                dbCommand.Parameters.Clear();
                return result;
            }
            catch (Exception E)
            {
                Trace.TraceError("GetObjectsMaxIds: {0}", E.ToString());
                throw;
            }
        }

        /// <summary>
        /// Property-value variant; like GetObjectsMaxIds it does not clear first and expects an
        /// empty collection on entry.
        /// </summary>
        public int GetPropertyValuesMaxIds(int sessionId)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spGetPropertyValuesMaxIds;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@SessionId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //return value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@MaxId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                var nResult = default(Int32);
                string sResult = dbCommand.Parameters["@MaxId"].Value.ToString();
                int result;
                if (!string.IsNullOrEmpty(sResult))
                {
                    nResult = Convert.ToInt32(sResult);
                    result = nResult;
                }
                else
                    result = default(Int32);

                dbCommand.Parameters.Clear();
                return result;
            }
            catch (Exception E)
            {
                Trace.TraceError("GetPropertyValuesMaxIds: {0}", E.ToString());
                throw;
            }
        }

        public int GetZeroSessionId(string managedObject, int productCode, Guid containerId)
        {
            DbParameter oParameter;

            OpenConnection();
            dbCommand.CommandText = spGetZeroSessionIdByProductCode;
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.Parameters.Clear();

            //Managed object
            oParameter = dbFactory.CreateParameter();
            oParameter.ParameterName = "@Managed_Object";
            oParameter.DbType = DbType.String;
            oParameter.Direction = ParameterDirection.Input;
            oParameter.Value = managedObject;
            dbCommand.Parameters.Add(oParameter);

            //Container Id
            oParameter = dbFactory.CreateParameter();
            oParameter.ParameterName = "@Container_Id";
            oParameter.DbType = DbType.Guid;
            oParameter.Direction = ParameterDirection.Input;
            oParameter.Value = containerId;
            dbCommand.Parameters.Add(oParameter);

            //Product Code
            oParameter = dbFactory.CreateParameter();
            oParameter.ParameterName = "@Product_Code";
            oParameter.DbType = DbType.Int32;
            oParameter.Direction = ParameterDirection.Input;
            oParameter.Value = productCode;
            dbCommand.Parameters.Add(oParameter);

            //return value
            oParameter = dbFactory.CreateParameter();
            oParameter.ParameterName = "@Session_Id";
            oParameter.DbType = DbType.Int32;
            oParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(oParameter);

            //execute sp
            dbCommand.ExecuteNonQuery();
            var nResult = default(Int32);
            string sResult = dbCommand.Parameters["@Session_Id"].Value.ToString();
            if (!string.IsNullOrEmpty(sResult))
                nResult = Convert.ToInt32(sResult);

            dbCommand.Parameters.Clear();
            return nResult;
        }

        /// <summary>
        /// Sends session id, property name and member name to the delete procedure; nothing is read
        /// back. Parameters are not cleared first.
        /// </summary>
        public void DeleteMembersOfLists(int sessionId, string propName, string memberName)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spDeleteMembersOfLists;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@SessionId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //property name 
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PropName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = propName;
                dbCommand.Parameters.Add(oParameter);

                //member name
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@MemberName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = memberName;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("DeleteMembersOfLists: {0}", E.ToString());
                throw;
            }
        }

        public int SafeAddObjectReturnId(int session, int itemId, int objectId, IConfRepObject newObject)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                Trace.TraceInformation("Saving {0} {1}", newObject.ObjectName, newObject.ObjectGUID);

                dbCommand.CommandText = spSafeAddObjectReturnId;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@SessionId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = session;
                dbCommand.Parameters.Add(oParameter);

                //parent objectId
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@ParentId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                // objectId is the parent's id here and is sent as @ParentId, not as the new
                // object's id.
                oParameter.Value = objectId;
                dbCommand.Parameters.Add(oParameter);

                //object guid
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Guid";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.ObjectGUID;
                dbCommand.Parameters.Add(oParameter);

                //object type
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@TypeName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.ObjectType;
                dbCommand.Parameters.Add(oParameter);

                //object name
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Name";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.ObjectName;
                dbCommand.Parameters.Add(oParameter);

                //object path
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@ObjectPath";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.ObjectPath;
                dbCommand.Parameters.Add(oParameter);

                //object sid
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@SID";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.ObjectSid;
                dbCommand.Parameters.Add(oParameter);

                //session item id for Azure
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Item_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = itemId;
                dbCommand.Parameters.Add(oParameter);

                //return value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@reVal";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                var nResult = default(Int32);
                string sResult = dbCommand.Parameters["@reVal"].Value.ToString();
                if (!string.IsNullOrEmpty(sResult))
                    nResult = Convert.ToInt32(sResult);

                dbCommand.Parameters.Clear();
                return nResult;
            }
            catch (Exception E)
            {
                Trace.TraceError("SafeAddObjectReturnId: {0}", E.ToString());
                throw;
            }
        }

        public int AddItem(string name, int session)
        {
            DbParameter oParameter;

            var itemId = (-1);
            try
            {
                OpenConnection();
                dbCommand.CommandText = spAddItem;
                dbCommand.CommandType = CommandType.StoredProcedure;

                //session item name
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Item_Name";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = name;
                dbCommand.Parameters.Add(oParameter);

                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = session;
                dbCommand.Parameters.Add(oParameter);

                //session item id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Item_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute
                dbCommand.ExecuteNonQuery();
                string sResult = dbCommand.Parameters["@Item_Id"].Value.ToString();
                if (!String.IsNullOrEmpty(sResult))
                    itemId = Convert.ToInt32(sResult);

                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("AddItem: {0}", E);
                throw;
            }
            // Reached only after a successful call, because the catch block always rethrows; the
            // value is either the converted output or the initial -1.
            return itemId;
        }

        /// <summary>
        /// Returns the Name of every CONF_REP_SessionItems row for the session. The query is inline
        /// text with sessionId formatted in, and the parameter collection is not touched, so it
        /// expects the collection to be empty.
        /// </summary>
        public List<string> GetSessionItems(int sessionId)
        {
            try
            {
                OpenConnection();
                dbCommand.CommandText = GetSpGetSessionItemsQuery(sessionId);
                dbCommand.CommandType = CommandType.Text;

                var dbAdapter = dbFactory.CreateDataAdapter();
                dbAdapter.SelectCommand = dbCommand;

                DataTable dt = new DataTable();
                dbAdapter.Fill(dt);
                var result = new List<string>();
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        // A NULL Name becomes an empty string through DBNull's ToString, so it
                        // still appears in the list.
                        result.Add(dr.ItemArray[0].ToString());
                    }
                    catch (Exception E)
                    {
                        Trace.TraceError("GetSessionItems {0}: {1}", E.Message, E.StackTrace);
                    }
                }
                return result;
            }
            catch (Exception E)
            {
                Trace.TraceError("GetSessionItems: {0}", E);
                throw;
            }
        }

        /// <summary>
        /// Looks up an item by name within a session. Returns true with itemId set when the
        /// procedure reports an id other than -1; returns false with itemId 0 when the output is
        /// NULL or -1. Example: output 5 gives true and 5; output -1 gives false and 0.
        /// </summary>
        public bool GetItem(string name, int session, out int itemId)
        {
            DbParameter oParameter;

            itemId = 0;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spGetItem;
                dbCommand.CommandType = CommandType.StoredProcedure;

                //session item name
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Item_Name";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = name;
                dbCommand.Parameters.Add(oParameter);

                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Session_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = session;
                dbCommand.Parameters.Add(oParameter);

                //session item id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Item_Id";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute
                dbCommand.ExecuteNonQuery();
                string sResult = dbCommand.Parameters["@Item_Id"].Value.ToString();
                // Cleared before the result is interpreted, so the collection is empty on every
                // non-exception exit, including both false paths.
                dbCommand.Parameters.Clear();

                if (!string.IsNullOrEmpty(sResult))
                {
                    int result = Convert.ToInt32(sResult);
                    if (result != (-1))
                    {
                        itemId = result;
                        return true;
                    }
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("GetItem: {0}", E);
                throw;
            }
            return false;
        }

        public void RemoveMultiPropertyValues(int session, IConfRepPropertyValue newObject, out int objectId, out int propertyId)
        {
            DbParameter oParameter;

            try
            {
                OpenConnection();
                dbCommand.CommandText = spRemoveMultiPropertyValues;
                dbCommand.CommandType = CommandType.StoredProcedure;

                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@SessionId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = session;
                dbCommand.Parameters.Add(oParameter);

                //object guid
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@ObjectGuid";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.ObjectGUID;
                dbCommand.Parameters.Add(oParameter);

                //property name
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PropName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = newObject.ObjectProperty.ObjectOriginalPropertyName;
                dbCommand.Parameters.Add(oParameter);

                //object id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@ObjectId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //property id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PropertyId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                // Each output is converted independently, so one can be -1 while the other holds
                // an id. Example: @ObjectId 12 and a NULL @PropertyId give objectId 12 and
                // propertyId -1.
                var dbResult = dbCommand.Parameters["@ObjectId"].Value.ToString();
                if (!string.IsNullOrEmpty(dbResult))
                    objectId = Convert.ToInt32(dbResult);
                else
                    objectId = -1;

                dbResult = dbCommand.Parameters["@PropertyId"].Value.ToString();
                if (!string.IsNullOrEmpty(dbResult))
                    propertyId = Convert.ToInt32(dbResult);
                else
                    propertyId = -1;

                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("RemoveMultiPropertyValues: {0}", E.ToString());
                throw;
            }
        }

        /// <summary>
        /// Sends all eight values as inputs and reads nothing back: the five ids as DbType.Int32
        /// and the three texts as DbType.String. Parameters are not cleared first.
        /// </summary>
        public void AddMultiPropertyValue(
            int sessionId,
            int objectId,
            int propertyId,
            int propValueId,
            int multiId,
            string original,
            string friendly,
            string value)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spAddMultiPropertyValue;
                dbCommand.CommandType = CommandType.StoredProcedure;
                //session
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@SessionId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = sessionId;
                dbCommand.Parameters.Add(oParameter);

                //object id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@ObjectId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = objectId;
                dbCommand.Parameters.Add(oParameter);

                //property id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PropertyId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = propertyId;
                dbCommand.Parameters.Add(oParameter);

                //propvalue id
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@PropValueId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = propValueId;
                dbCommand.Parameters.Add(oParameter);

                //prop multi
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@MultiId";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = multiId;
                dbCommand.Parameters.Add(oParameter);

                //original
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Original";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = original;
                dbCommand.Parameters.Add(oParameter);

                //friendly
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Friendly";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = friendly;
                dbCommand.Parameters.Add(oParameter);

                //value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Value";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                oParameter.Value = value;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                dbCommand.Parameters.Clear();
            }
            catch (Exception E)
            {
                Trace.TraceError("AddMultiPropertyValue: {0}", E.ToString());
                throw;
            }
        }

        /// <summary>
        /// Runs SQL text with no parameter handling, so the command executes with whatever
        /// parameters it holds; callers expect it to be empty. It has no catch, so exceptions go to
        /// the caller, which traces them.
        /// </summary>
        private void iExecuteSingleSqlCommand(string sResult)
        {
            OpenConnection();
            dbCommand.CommandText = sResult;
            dbCommand.CommandType = CommandType.Text;
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates the ACL work table named tableName with the layout from
        /// GetSecurityBulkAclCreateTable. Errors, including a table that already exists, are traced
        /// and swallowed, so the caller gets no signal of failure.
        /// </summary>
        public void CreateTableBaseACL(string tableName)
        {
            try
            {
                iExecuteSingleSqlCommand(GetSecurityBulkAclCreateTable(tableName));
            }
            catch (Exception E)
            {
                Trace.TraceError("CreateTableBaseACL {0}", E);
            }
        }

        /// <summary>
        /// Creates the single-column remove-objects table named tableName; errors are traced and
        /// swallowed as in CreateTableBaseACL.
        /// </summary>
        public void CreateTableRemoveObjects(string tableName)
        {
            try
            {
                iExecuteSingleSqlCommand(GetSecurityRemoveObjectsCreateTable(tableName));
            }
            catch (Exception E)
            {
                Trace.TraceError("CreateTableRemoveObjects {0}", E);
            }
        }

        /// <summary>
        /// Copies the ids of one session's CONF_REP_Objects rows into tableName. sessionID is an
        /// int, so its text is digits with an optional minus sign; errors are traced and swallowed.
        /// </summary>
        public void BulkRemoveObjects(string tableName, int sessionID)
        {
            try
            {
                iExecuteSingleSqlCommand(GetSecurityRemoveObjectsFillTable(tableName, sessionID.ToString()));
            }
            catch (Exception E)
            {
                Trace.TraceError("BulkRemoveObjects {0}", E);
            }
        }

        public int AddSecurityNameReturnId(SecurityIdentifier sid, string name, ConfRepSecurityNameType type)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spAddSecurityNameReturnId;
                dbCommand.CommandType = CommandType.StoredProcedure;

                //object name
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@ObjectName";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                // A null or empty name is sent as an empty string, so the procedure never receives
                // a NULL name from here.
                oParameter.Value = (!string.IsNullOrEmpty(name) ? name : string.Empty);
                dbCommand.Parameters.Add(oParameter);

                //ObjectSid
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@ObjectSid";
                oParameter.DbType = DbType.String;
                oParameter.Direction = ParameterDirection.Input;
                // SecurityIdentifier.Value is the SID's string form beginning with S-1-, which is
                // what the procedure receives.
                oParameter.Value = sid.Value;
                dbCommand.Parameters.Add(oParameter);

                //type
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@Type";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Input;
                // The enum is cast to its underlying int before being sent.
                oParameter.Value = (int)type;
                dbCommand.Parameters.Add(oParameter);

                //return value
                oParameter = dbFactory.CreateParameter();
                oParameter.ParameterName = "@reVal";
                oParameter.DbType = DbType.Int32;
                oParameter.Direction = ParameterDirection.Output;
                dbCommand.Parameters.Add(oParameter);

                //execute sp
                dbCommand.ExecuteNonQuery();
                var nResult = default(Int32);
                string sResult = dbCommand.Parameters["@reVal"].Value.ToString();
                if (!string.IsNullOrEmpty(sResult))
                    nResult = Convert.ToInt32(sResult);

                dbCommand.Parameters.Clear();
                return nResult;
            }
            catch (Exception E)
            {
                Trace.TraceError("AddSecurityNameReturnId: {0}", E.ToString());
                throw;
            }
        }

        public int AddSecurityPermission(Guid schemaId, string name, ConfRepPropertyType type)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spAddSecurityPropertyReturnId;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    //schemaId
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@SchemaId";
                    oParameter.DbType = DbType.Guid;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = schemaId;
                    dbCommand.Parameters.Add(oParameter);

                    //permission name
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@PropertyName";
                    oParameter.DbType = DbType.String;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = name;
                    dbCommand.Parameters.Add(oParameter);

                    //property type
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@PropType";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    // The enum value is assigned directly under DbType.Int32, leaving the
                    // conversion to the provider, whereas AddSecurityNameReturnId casts to int
                    // first.
                    oParameter.Value = type;
                    dbCommand.Parameters.Add(oParameter);

                    //return value
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@reVal";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Output;
                    dbCommand.Parameters.Add(oParameter);

                    //execute sp
                    dbCommand.ExecuteNonQuery();
                    var nResult = default(Int32);
                    string sResult = dbCommand.Parameters["@reVal"].Value.ToString();
                    if (!string.IsNullOrEmpty(sResult))
                        nResult = Convert.ToInt32(sResult);

                    // The finally block runs after this value has been computed, so clearing the
                    // parameters does not change the result.
                    return nResult;
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("AddSecurityPermission: {0}", E);
                throw;
            }
        }

        /// <summary>
        /// Short form: the member type goes out as NULL, because -1 is negative, and the
        /// primary-group flag as 0.
        /// </summary>
        public void AddMember(long sessionId, long itemId, Guid parentId, int parentType, Guid childId)
        {
            AddMember(sessionId, itemId, parentId, parentType, childId, -1, false);
        }

        /// <summary>
        /// Adds a parent/member relationship for a session item. The session and item ids are long
        /// here but sent under DbType.Int32, so they must fit in the Int32 range for the conversion
        /// at execution. Parameters are cleared in the finally block.
        /// </summary>
        public void AddMember(long sessionId, long itemId, Guid parentId, int parentType, Guid childId, int childType, bool isPrimaryGroup)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spAddMember;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    //sessionId
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@SessionId";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = sessionId;
                    dbCommand.Parameters.Add(oParameter);

                    //itemId
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@ItemId";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = itemId;
                    dbCommand.Parameters.Add(oParameter);

                    //parent Id
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@ParentId";
                    oParameter.DbType = DbType.Guid;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = parentId;
                    dbCommand.Parameters.Add(oParameter);

                    //parent type
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@ParentType";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = parentType;
                    dbCommand.Parameters.Add(oParameter);

                    //member id
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@MemberId";
                    oParameter.DbType = DbType.Guid;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = childId;
                    dbCommand.Parameters.Add(oParameter);

                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@MemberType";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    // A negative childType is sent as DBNull.Value, and 0 or above is sent as is.
                    // Example: the -1 from the short overload becomes NULL.
                    if (childType >= 0)
                        oParameter.Value = childType;
                    else
                        oParameter.Value = DBNull.Value;

                    dbCommand.Parameters.Add(oParameter);


                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@IsPrimaryGroup";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    // Convert.ToInt32 maps true to 1 and false to 0.
                    oParameter.Value = Convert.ToInt32(isPrimaryGroup);
                    dbCommand.Parameters.Add(oParameter);

                    //execute sp
                    dbCommand.ExecuteNonQuery();
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("AddMember: {0}", E);
                throw;
            }
        }

        /// <summary>
        /// Removes a parent/member relationship; unlike AddMember, no member type is sent, only the
        /// primary-group flag.
        /// </summary>
        public void RemoveMember(long sessionId, long itemId, Guid parentId, Guid childId, bool isPrimaryGroup)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spRemoveMember;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    //sessionId
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@SessionId";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = sessionId;
                    dbCommand.Parameters.Add(oParameter);

                    //itemId
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@ItemId";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = itemId;
                    dbCommand.Parameters.Add(oParameter);

                    //parent Id
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@ParentId";
                    oParameter.DbType = DbType.Guid;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = parentId;
                    dbCommand.Parameters.Add(oParameter);

                    //member id
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@MemberId";
                    oParameter.DbType = DbType.Guid;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = childId;
                    dbCommand.Parameters.Add(oParameter);

                    //primary group flag
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@IsPrimaryGroup";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = Convert.ToInt32(isPrimaryGroup);
                    dbCommand.Parameters.Add(oParameter);

                    //execute sp
                    dbCommand.ExecuteNonQuery();
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("RemoveMember: {0}", E);
                throw;
            }
        }

        /// <summary>
        /// Clears one object's memberships in a session item for the given MembershipType. The enum
        /// is assigned directly under DbType.Int32, and the finally block clears the parameters.
        /// </summary>
        public void RemoveMembership(long sessionId, long itemId, Guid objectId, MembershipType type)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spRemoveMembership;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    //sessionId
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@SessionId";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = sessionId;
                    dbCommand.Parameters.Add(oParameter);

                    //itemId
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@ItemId";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = itemId;
                    dbCommand.Parameters.Add(oParameter);

                    //object guid
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Guid";
                    oParameter.DbType = DbType.Guid;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = objectId;
                    dbCommand.Parameters.Add(oParameter);

                    //type
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@MemberType";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = type;
                    dbCommand.Parameters.Add(oParameter);

                    //execute sp
                    dbCommand.ExecuteNonQuery();
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("RemoveMembership: {0}", E);
                throw;
            }
        }

        #endregion Confidential repositories

        #region Effective permissions

        /// <summary>
        /// Runs the parameterless permissions bulk-start procedure. Failures are traced and
        /// swallowed, so the caller cannot tell whether the procedure ran.
        /// </summary>
        public void InitPermissionsBulkOperation()
        {
            try
            {
                iExecuteSingleSpCommand(spInitEffectivePermissionsBulkOperation);
            }
            catch (Exception E)
            {
                Trace.TraceError("InitPermissionsBulkOperation: {0}", E);
            }
            return;
        }

        /// <summary>
        /// Runs the general bulk-start procedure; it is linked to EndBulkOperation only by
        /// procedure name, and failures are traced and swallowed.
        /// </summary>
        public void InitBulkOperation()
        {
            try
            {
                iExecuteSingleSpCommand(spInitBulkOperation);
            }
            catch (Exception E)
            {
                Trace.TraceError("InitBulkOperation: {0}", E);
            }
        }

        /// <summary>
        /// Azure bulk start, with the same swallow-and-trace handling.
        /// </summary>
        public void InitAzureBulkOperation()
        {
            try
            {
                iExecuteSingleSpCommand(spInitAzureBulkOperation);
            }
            catch (Exception E)
            {
                Trace.TraceError("InitAzureBulkOperation: {0}", E);
            }
        }

        /// <summary>
        /// Ends the permissions bulk operation; failures are traced and swallowed.
        /// </summary>
        public void EndPermissionsBulkOperation()
        {
            try
            {
                iExecuteSingleSpCommand(spEndEffectivePermissionsBulkOperation);
            }
            catch (Exception E)
            {
                Trace.TraceError("EndPermissionsBulkOperation: {0}", E);
            }
        }

        /// <summary>
        /// Ends the general bulk operation started by InitBulkOperation; failures are traced and
        /// swallowed.
        /// </summary>
        public void EndBulkOperation()
        {
            try
            {
                iExecuteSingleSpCommand(spEndBulkOperation);
            }
            catch (Exception E)
            {
                Trace.TraceError("EndBulkOperation: {0}", E);
            }
        }

        /// <summary>
        /// Ends the Azure bulk operation; failures are traced and swallowed.
        /// </summary>
        public void EndAzureBulkOperation()
        {
            try
            {
                iExecuteSingleSpCommand(spEndAzureBulkOperation);
            }
            catch (Exception E)
            {
                Trace.TraceError("EndAzureBulkOperation: {0}", E);
            }
        }

        /// <summary>
        /// Stored-procedure counterpart of iExecuteSingleSqlCommand. It leaves Parameters
        /// untouched, so an empty collection is expected, and it passes exceptions to its callers.
        /// </summary>
        private void iExecuteSingleSpCommand(string sResult)
        {
            OpenConnection();
            dbCommand.CommandText = sResult;
            dbCommand.CommandType = CommandType.StoredProcedure;
            dbCommand.ExecuteNonQuery();
        }
        #endregion

        #region SID history + stale data

        /// <summary>
        /// Returns the scalar count from the sensitive-files procedure for a monitoring plan and a
        /// SID list passed as one string. Exceptions are traced and rethrown, and the finally block
        /// clears the parameters on every exit.
        /// </summary>
        public Int64 GetSensitiveFilesAccessibleBy(string monitoringPlan, string sids)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spSensitiveFilesAccessibleBy;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    //Monitoring Plan name
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Monitoring_Plan";
                    oParameter.DbType = DbType.String;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = monitoringPlan;
                    dbCommand.Parameters.Add(oParameter);

                    //SIDs
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@SIDs";
                    oParameter.DbType = DbType.String;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = sids;
                    dbCommand.Parameters.Add(oParameter);

                    // ExecuteScalar reads the first column of the first row and ignores the rest;
                    // it returns null when there are no rows.
                    object value = dbCommand.ExecuteScalar();

                    if (value != null)
                    {
                        long result;
                        // TryParse leaves result at 0 when parsing fails, so a DBNull cell, whose
                        // text is empty, also returns 0. Example: a cell of 42 returns 42.
                        Int64.TryParse(value.ToString(), out result);
                        return result;
                    }
                    return 0;
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("GetSensitiveFilesAccessibleBy: {0}", E);
                throw;
            }
        }

        /// <summary>
        /// Returns the count of sensitive stale files for a monitoring plan and stale period,
        /// parsed as Int64, or 0 for no rows or non-numeric text.
        /// </summary>
        public Int64 GetSensitiveStaleFiles(string monitoringPlan, Int32 stalePeriod)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spSensitiveStaleFiles;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    // Monitoring Plan name
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Monitoring_Plan";
                    oParameter.DbType = DbType.String;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = monitoringPlan;
                    dbCommand.Parameters.Add(oParameter);

                    // Stale Period
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Stale_Period";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = stalePeriod;
                    dbCommand.Parameters.Add(oParameter);

                    object value = dbCommand.ExecuteScalar();

                    if (value != null)
                    {
                        long result;
                        Int64.TryParse(value.ToString(), out result);
                        return result;
                    }
                    return 0;
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("GetSensitiveStaleFiles: {0}", E);
                throw;
            }
        }

        /// <summary>
        /// Returns the count of users with permissions to sensitive stale files; the same
        /// ExecuteScalar and TryParse handling gives 0 for no rows or DBNull.
        /// </summary>
        public Int64 GetUsersWithPermissionsToSensitiveStaleFiles(string monitoringPlan, Int32 stalePeriod)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spUsersWithPermissionsToSensitiveStaleFiles;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    // Monitoring Plan name
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Monitoring_Plan";
                    oParameter.DbType = DbType.String;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = monitoringPlan;
                    dbCommand.Parameters.Add(oParameter);

                    // Stale Period
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Stale_Period";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = stalePeriod;
                    dbCommand.Parameters.Add(oParameter);

                    object value = dbCommand.ExecuteScalar();

                    if (value != null)
                    {
                        Int64 result;
                        Int64.TryParse(value.ToString(), out result);
                        return result;
                    }
                    return 0;
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("GetUsersWithPermissionsToSensitiveStaleFiles: {0}", E);
                throw;
            }
        }

        /// <summary>
        /// Returns the count of users with permissions to sensitive files under the given account
        /// options, or 0 when there is no numeric result.
        /// </summary>
        public Int64 GetUsersWithPermissionsToSensitiveFiles(string monitoringPlan, AccountOptions options)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spUsersWithPermissionsToSensitiveFiles;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    // Monitoring Plan name
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Monitoring_Plan";
                    oParameter.DbType = DbType.String;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = monitoringPlan;
                    dbCommand.Parameters.Add(oParameter);

                    // Account options
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Account_Options";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    // The enum is sent as its underlying integer value.
                    oParameter.Value = (int)options;
                    dbCommand.Parameters.Add(oParameter);

                    object value = dbCommand.ExecuteScalar();

                    if (value != null)
                    {
                        Int64 result;
                        Int64.TryParse(value.ToString(), out result);
                        return result;
                    }
                    return 0;
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("GetUsersWithPermissionsToSensitiveFiles: {0}", E);
                throw;
            }
        }

        /// <summary>
        /// Returns the count of inactive users with permissions to sensitive files for the given
        /// number of inactive days, or 0 when there is no numeric result.
        /// </summary>
        public Int64 GetInactiveUsersWithPermissionsToSensitiveFiles(string monitoringPlan, Int32 daysOfInactivity)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spInactiveUsersWithPermissionsToSensitiveFiles;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    // Monitoring Plan name
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Monitoring_Plan";
                    oParameter.DbType = DbType.String;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = monitoringPlan;
                    dbCommand.Parameters.Add(oParameter);

                    // Days of inactivity
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Days_Of_Inactivity";
                    oParameter.DbType = DbType.Int32;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = daysOfInactivity;
                    dbCommand.Parameters.Add(oParameter);

                    object value = dbCommand.ExecuteScalar();

                    if (value != null)
                    {
                        int count;
                        // Parsed as Int32 and then widened to long, so text outside the Int32
                        // range fails TryParse and gives 0.
                        Int32.TryParse(value.ToString(), out count);
                        long result = count;
                        return result;
                    }
                    return 0;
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("GetInactiveUsersWithPermissionsToSensitiveFiles: {0}", E);
                throw;
            }
        }

        /// <summary>
        /// Returns the overall number of sensitive files for a monitoring plan as Int32, or 0 for
        /// no rows or non-numeric text; the trace label is the shared GetOverallNumber.
        /// </summary>
        public Int32 GetOverallNumberOfSensitiveFiles(string monitoringPlan)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spOverallSensitiveFiles;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    // Monitoring Plan name
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Monitoring_Plan";
                    oParameter.DbType = DbType.String;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = monitoringPlan;
                    dbCommand.Parameters.Add(oParameter);

                    object value = dbCommand.ExecuteScalar();
                    if (value != null)
                    {
                        Int32 result;
                        Int32.TryParse(value.ToString(), out result);
                        return result;
                    }
                    return 0;
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("GetOverallNumber: {0}", E);
                throw;
            }
        }

        /// <summary>
        /// Returns the overall number of users for a monitoring plan as Int32, with the same 0
        /// fallback and the shared GetOverallNumber trace label.
        /// </summary>
        public Int32 GetOverallNumberOfUsers(string monitoringPlan)
        {
            DbParameter oParameter;
            try
            {
                OpenConnection();
                dbCommand.CommandText = spOverallUsers;
                dbCommand.CommandType = CommandType.StoredProcedure;
                try
                {
                    // Monitoring Plan name
                    oParameter = dbFactory.CreateParameter();
                    oParameter.ParameterName = "@Monitoring_Plan";
                    oParameter.DbType = DbType.String;
                    oParameter.Direction = ParameterDirection.Input;
                    oParameter.Value = monitoringPlan;
                    dbCommand.Parameters.Add(oParameter);

                    object value = dbCommand.ExecuteScalar();
                    if (value != null)
                    {
                        Int32 result;
                        Int32.TryParse(value.ToString(), out result);
                        return result;
                    }
                    return 0;
                }
                finally
                {
                    dbCommand.Parameters.Clear();
                }
            }
            catch (Exception E)
            {
                Trace.TraceError("GetOverallNumber: {0}", E);
                throw;
            }
        }
        #endregion SID history + stale data

        #region Bulk copy

        /// <summary>
        /// Reads CONF_REP_ObjectTypes into a DataTable with TypeId and TypeName columns. It does
        /// not call OpenConnection: Fill opens a closed connection for the read and closes it
        /// again, and leaves an open one open. Any error is traced and null is returned.
        /// </summary>
        public DataTable ReadConfObjectTypes()
        {
            DataTable dtTypes = null;
            try
            {
                var adapter = dbFactory.CreateDataAdapter();
                // CommandType is reset to Text because the previous call may have left
                // StoredProcedure on the shared command.
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = GetConfObjectTypesReadSql();
                adapter.SelectCommand = dbCommand;
                var dt = new DataTable();
                adapter.Fill(dt);
                var dtReturn = dt;
                dtTypes = dtReturn;
            }
            catch (Exception E)
            {
                Trace.TraceError("ReadConfObjectTypes: {0}", E.ToString());
                dtTypes = null;
            }
            return dtTypes;
        }

        /// <summary>
        /// Same pattern for CONF_REP_ObjectProperties, returning PropertyId and PropertyName
        /// columns or null on error.
        /// </summary>
        public DataTable ReadConfObjectProperties()
        {
            DataTable dtProperties = null;

            try
            {
                var adapter = dbFactory.CreateDataAdapter();
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = GetConfObjectPropertyReadSql();
                adapter.SelectCommand = dbCommand;
                var dt = new DataTable();
                adapter.Fill(dt);
                var dtReturn = dt;
                dtProperties = dtReturn;
            }
            catch (Exception E)
            {
                Trace.TraceError("ReadConfObjectProperties: {0}", E.ToString());
                dtProperties = null;
            }
            return dtProperties;
        }

        /// <summary>
        /// Same pattern for Security_ObjectNames, returning ObjectId, ObjectName, ObjectSid and
        /// Type columns or null on error.
        /// </summary>
        public DataTable ReadConfObjectSecurityNames()
        {
            DataTable dtSecurityNames = null;

            try
            {
                var adapter = dbFactory.CreateDataAdapter();
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = GetConfObjectSecurityNamesReadSql();
                adapter.SelectCommand = dbCommand;
                var dt = new DataTable();
                adapter.Fill(dt);
                var dtReturn = dt;
                dtSecurityNames = dtReturn;
            }
            catch (Exception E)
            {
                Trace.TraceError("ReadConfObjectSecurityNames: {0}", E.ToString());
                dtSecurityNames = null;
            }
            return dtSecurityNames;
        }

        /// <summary>
        /// Reads the session-specific ACL table whose name is built from tableName, the word
        /// Session and sessionID; see GetSecurityTempBaseACLReadSql. Returns null on error.
        /// </summary>
        public DataTable ReadConfSecurityTempBaseACL(string tableName, string sessionID)
        {
            DataTable dtBaseACL = null;
            try
            {
                var adapter = dbFactory.CreateDataAdapter();
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = GetSecurityTempBaseACLReadSql(tableName, sessionID);
                adapter.SelectCommand = dbCommand;
                var dt = new DataTable();
                adapter.Fill(dt);
                var dtReturn = dt;
                dtBaseACL = dtReturn;
            }
            catch (Exception E)
            {
                Trace.TraceError("ReadConfSecurityTempBaseACL: {0}", E.ToString());
                dtBaseACL = null;
            }
            return dtBaseACL;
        }

        /// <summary>
        /// Same pattern for CONF_REP_Computers, returning ComputerName, ObjectId and Container_Id
        /// columns or null on error.
        /// </summary>
        public DataTable ReadConfObjectComputerNames()
        {
            DataTable dtComputerNames = null;
            try
            {
                var adapter = dbFactory.CreateDataAdapter();
                dbCommand.CommandType = CommandType.Text;
                dbCommand.CommandText = GetConfObjectComputerNamesReadSql();
                adapter.SelectCommand = dbCommand;
                var dt = new DataTable();
                adapter.Fill(dt);
                var dtReturn = dt;
                dtComputerNames = dtReturn;
            }
            catch (Exception E)
            {
                Trace.TraceError("ReadConfObjectComputerNames: {0}", E.ToString());
                dtComputerNames = null;
            }
            return dtComputerNames;
        }
        #endregion Bulk copy

        #region SQL
        /// <summary>
        /// sessionId is an int, so the formatted text holds only digits and an optional minus sign.
        /// Example: 15 gives WHERE [Session_Id]=15.
        /// </summary>
        string GetSpGetSessionItemsQuery(int sessionId)
        {
            const string sql = @"SELECT [Name] FROM CONF_REP_SessionItems WHERE [Session_Id]={0}";
            string result = string.Format(sql, sessionId);
            return result;
        }

        /// <summary>
        /// The aliases PropertyId and PropertyName are the column names callers of
        /// ReadConfObjectProperties see in the returned DataTable.
        /// </summary>
        string GetConfObjectPropertyReadSql()
        {
            string sql =
@"	SELECT [CONF_REP_ObjectProperties].[ï] as PropertyId,
	[CONF_REP_ObjectProperties].[Original] as PropertyName FROM [CONF_REP_ObjectProperties]
";

            return sql;
        }

        /// <summary>
        /// Aliases the ï column as ObjectId and returns the name, SID and type columns unchanged.
        /// </summary>
        string GetConfObjectSecurityNamesReadSql()
        {
            const string sql =
@"SELECT [ï] as ObjectId,[ObjectName],[ObjectSid],[Type] FROM [Security_ObjectNames]";

            return sql;
        }

        /// <summary>
        /// Aliases ï as TypeId and Original as TypeName for ReadConfObjectTypes.
        /// </summary>
        string GetConfObjectTypesReadSql()
        {
            const string sql =
@"SELECT [ï] as TypeId,[Original] as TypeName FROM [CONF_REP_ObjectTypes]";

            return sql;
        }

        /// <summary>
        /// Returns ComputerName, ï aliased as ObjectId, and Container_Id for every
        /// CONF_REP_Computers row.
        /// </summary>
        string GetConfObjectComputerNamesReadSql()
        {
            const string sql =
@"SELECT [ComputerName],[ï] as ObjectId, [Container_Id] FROM [CONF_REP_Computers]";
            return sql;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' literal; null stays null,
        /// and string.Format then writes it as an empty string. Example: a'b becomes a''b.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles each closing bracket so the value can sit inside [...]; null stays null.
        /// Example: x]y becomes x]]y.
        /// </summary>
        private static string EscapeSqlIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }
        #endregion SQL

        #region commands

        /// <summary>
        /// Builds the table name by joining the two arguments around the word Session, with no
        /// escaping. Example: tableName "Tmp" and sessionID "7" read from TmpSession7.
        /// </summary>
        string GetSecurityTempBaseACLReadSql(string tableName, string sessionID)
        {
            const string sql =
@"SELECT [ï]
,[ManagedObject]
,[ManagedObjectID]
,[WMIQueryName]
,[WMIPropertyName]
,[IdType]
,[DisplayName]
,[SD_BaseACLObjectsSetting]  
,[SD_BrokenACLObjectSetting]
,[SD_BaseACLPropertiesSetting]
,[SD_BrokenACLPropertiesSetting]
,[SD_BaseACLContainersSetting]
,[SD_BrokenACLContainersSetting]
,[ChildObjectPropURL]
,[Factory]
,[ValueType]
FROM {0}Session{1}";
            string result = string.Format(sql, tableName, sessionID);
            return result;
        }

        /// <summary>
        /// CREATE TABLE text for the ACL work table: three nullable nvarchar(255) columns and four
        /// NOT NULL columns (three int, one bit), so every row written into it needs values for
        /// IdType, AccessMask, AceType and IsParent.
        /// </summary>
        private string GetSecurityBulkAclCreateTable(string tableName)
        {
            const string sql = @"CREATE TABLE {0}(
	[ï] [nvarchar](255) NULL,
	[ParentId] [nvarchar](255) NULL,
	[IdOrName] [nvarchar](255) NULL,
	[IdType] [int] NOT NULL,
	[AccessMask] [int] NOT NULL,
	[AceType] [int] NOT NULL,
	[IsParent] [bit] NOT NULL
) ON [PRIMARY]";
            string result = string.Format(sql, tableName);
            return result;
        }

        /// <summary>
        /// One nullable nvarchar(255) column, filled by the statement from
        /// GetSecurityRemoveObjectsFillTable.
        /// </summary>
        private string GetSecurityRemoveObjectsCreateTable(string tableName)
        {
            const string sql = @"CREATE TABLE {0}(
    [ï] [nvarchar](255) NULL
) ON [PRIMARY]
";
            string result = string.Format(sql, tableName);
            return result;
        }

        /// <summary>
        /// INSERT ... SELECT copying the ï value of every CONF_REP_Objects row with the given
        /// Session_Id; sessionID is inserted unquoted, so it must be numeric text.
        /// </summary>
        private string GetSecurityRemoveObjectsFillTable(string tableName, string sessionID)
        {
            const string sql = @"Insert Into {0} ( ï ) select ï from CONF_REP_Objects where Session_Id = {1}
";
            var result = string.Format(sql, tableName, sessionID);
            return result;
        }
        #endregion commands

        /// <summary>
        /// Formats with DateTime.ToString(), the current culture's general date and time pattern;
        /// DeleteSession and DeleteAzureSession send this text under DbType.DateTime.
        /// </summary>
        private string GetDateTime(DateTime dateTime)
        {
            return dateTime.ToString();
        }
    }
}
