/*
 * Runs session, item, type, property, computer, privilege and conf-object commands against a SQL
 * Server database through the dbCommand and dbFactory members of CommonDatabaseOperator. Most
 * methods call OpenConnection, overwrite dbCommand's text, type and parameters, execute it, and
 * read the answer from an output parameter, a scalar, a reader or a filled DataTable. Because
 * every call reuses that one command, a call must finish before the next begins; this includes
 * reading its output values and enumerating any sequence it returns. Methods using
 * CommandType.StoredProcedure pass values as typed parameters, while text batches are built with
 * string.Format and quote some string values through EscapeSqlLiteral. The Create* methods make
 * the work tables that AddObjectComputerReturnId2, AddSqlPermissionTexts and AddPrivileges later
 * read; the conf-object deletions build a set table, hand it to DeletTempSetAdditionalSp and drop
 * it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using System.Globalization;
using System.Linq;

namespace Ellavan.Common.SitLib.Upload.DataBase
{
    // ReSharper disable InconsistentNaming
    public class DatabaseOperator : CommonDatabaseOperator, IDatabaseOperator
    {
        /// <summary>
        /// Stored procedure names that methods below put into CommandText with
        /// CommandType.StoredProcedure. They are protected so a derived class can read them, and
        /// readonly so they are fixed once the instance is built.
        /// </summary>
        protected readonly string spAddItem = "CollectorAddItemSp";
        protected readonly string spGetItem = "CollectorGetItemIdForSessionIdSpr2";
        protected readonly string spRemoveObject = "RemoveObjectfromAclandConfSp";
        /// <summary>
        /// DeleteSession and DeleteZeroSession write "exec DeleteSessionSp" as literal text rather
        /// than using this field, so changing the field does not change them.
        /// </summary>
        protected readonly string spDeleteSession = "DeleteSessionSp";
        protected readonly string spUpdateOrganizationUnitPaths = "UpdateOrganizationUnitPathsSp";
        protected readonly string spUpdateMembersPaths = "UpdateMembersPathsSp";
        protected readonly string spAddObjectPropertyReturnId = "CollectorAddPropertyReturnIdSp";
        protected readonly string spAddObjectTypeReturnId = "CollectorAddTypeReturnIdSp";
        protected readonly string spDeleteMembersOfLists = "DeleteMembersOfListsSp";
        protected readonly string spSafeAddObjectReturnId = "CollectorAddConfObjectReturnIdSp";
        protected readonly string spRemoveMultiPropertyValues = "RemoveMultiPropertyValuesSp";
        protected readonly string spAddMultiPropertyValue = "CollectorAddMultiPropertyValueSp";
        protected readonly string spGetObjectsMaxIds = "GetObjectsMaxIdsSp";
        protected readonly string spGetPropertyValuesMaxIds = "GetPropertyValuesMaxIdsSp";
        protected readonly string spAddObjectComputerReturnId = "CollectorAddComputerReturnIdSp";
        /// <summary>
        /// These two cutoff names are not the ones the bulk methods below run; InitBulkOperation2
        /// and EndBulkOperation2 use spCollectorInitBulk and spCollectorEndBulk.
        /// </summary>
        protected readonly string spInitBulkOperation = "BulkCutoffInitSp";
        protected readonly string spEndBulkOperation = "BulkCutoffEndSp";
        protected readonly string spCollectorInitBulk = "CollectorBulkInitSp";
        protected readonly string spCollectorEndBulk = "CollectorBulkEndSp";
        /// <summary>
        /// DeleteSession, DeleteZeroSession and DeleteSessionitemSp also spell this procedure name
        /// out in their own text instead of reading the field.
        /// </summary>
        protected readonly string spDeleteSessionItem = "DeleteSessionItemSp";
        protected readonly string spDeleteSessionByProductCode = "DeleteSessionByProductCodeSp";
        /// <summary>
        /// AddSessionReturnId chooses between this name and spAddZeroSessionReturnIdByProductCode
        /// from Session.ZeroSession; both get the same five parameters.
        /// </summary>
        protected readonly string spAddSessionReturnIdByProductCode = "AddSessionReturnIdByProductCodeSp";
        protected readonly string spGetAvailableSessionsByProductCode = "GetAvailableSessionsByProductCodeSp";
        protected readonly string spUpdateSessionsNames = "UpdateSessionsNamesSp";
        /// <summary>
        /// Read by GetZeroSessionId; the date and full-date names below are read by
        /// GetZeroSessionDateTime and GetZeroSessionFullDateTime, and each returns its answer
        /// through a single output parameter.
        /// </summary>
        protected readonly string spGetZeroSessionIdByProductCode = "GetZeroSessionIdByProductCodeSp";
        protected readonly string spGetZeroSessionDateTimeByProductCode = "GetZeroSessionDateTimeByProductCodeSp";
        protected readonly string spGetZeroSessionFullDateTimeByProductCode = "GetZeroSessionFullDateTimeByProductCodeSp";
        protected readonly string spDeleteZeroSessionByProductCode = "DeleteZeroSessionByProductCodeSp";
        protected readonly string spAddZeroSessionReturnIdByProductCode = "AddZeroSessionReturnIdByProductCodeSp";
        protected readonly string spInitEffectivePermissionsBulkOperation = "EffectivePermissionsBulkCutoffInitSp";
        protected readonly string spEndEffectivePermissionsBulkOperation = "EffectivePermissionsBulkCutoffEndSp";
        /// <summary>
        /// SwitchHiddenConfObjects uses this field with three typed parameters;
        /// SwitchHiddenConfObjects2 calls the same procedure name as literal text with four
        /// arguments.
        /// </summary>
        protected readonly string spSwitchConfObjects = "SwitchHiddenConfObjectsSp";
        protected readonly string spDeleteHiddenConfObjects = "DeleteHiddenConfObjectsSp";

        /// <summary>
        /// Hands provider name, connection string and both timeouts unchanged to
        /// CommonDatabaseOperator; apart from the readonly names and the static format, this class
        /// keeps no state of its own.
        /// </summary>
        public DatabaseOperator(string sProvider, string sConnectionString, int connectionTimeout, int operationTimeout) : base(sProvider, sConnectionString, connectionTimeout, operationTimeout)
        {
        }

        /// <summary>
        /// Four-digit year, two-digit month and day, 24-hour clock and three fractional digits.
        /// ToSqlUtcDateTime and UpdateSessionDateTime build date text with it, and DeleteSession
        /// and DeleteZeroSession then compare that text with stored values, so it must keep
        /// millisecond precision.
        /// </summary>
        private static readonly string sqlServerDatetimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Creates a session row for the managed object, product and container and returns the id
        /// the procedure writes to its Anchor output. The answer is 0 when the procedure leaves
        /// Anchor null.
        /// </summary>
        public virtual int AddSessionReturnId(IConfRepSession Session, string sManagedObject, int productCode, Guid managedObjectId)
        {
            OpenConnection();

            // The zero-session flag only picks the procedure; the parameters sent are the same
            // either way.
            if (Session.ZeroSession)
                dbCommand.CommandText = spAddZeroSessionReturnIdByProductCode;
            else
                dbCommand.CommandText = spAddSessionReturnIdByProductCode;
            dbCommand.CommandType = CommandType.StoredProcedure;

            // Parameters are checked for null before clearing, unlike the other methods, which
            // clear unconditionally.
            if (dbCommand.Parameters != null && dbCommand.Parameters.Count > 0)
                dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedObject";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = sManagedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "SessionDateTime";
            dbParameter.DbType = DbType.DateTime;
            dbParameter.Direction = ParameterDirection.Input;
            // ToUniversalTime shifts a Local or Unspecified date by the machine's offset and
            // leaves a Utc date alone, so the stored time is always the UTC form of SessionDate.
            dbParameter.Value = Session.SessionDate.ToUniversalTime();
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ProductCode";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Input;
            // The product code goes in as its decimal text under DbType.Int32;
            // GetZeroSessionDateTime and GetZeroSessionId pass the same parameter as a plain int.
            dbParameter.Value = productCode.ToString();
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedComputerId";
            dbParameter.DbType = DbType.Guid;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = managedObjectId;
            dbCommand.Parameters.Add(dbParameter);

            // An Int32 output parameter needs no Size; its Value is only filled once
            // ExecuteNonQuery has returned.
            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "Anchor";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int sessionId = 0;
            // The lookup key is the bare name "Anchor", matching how the parameter was added; the
            // methods that add "@Anchor" must read it with the prefix.
            var objectValue = dbCommand.Parameters["Anchor"].Value;
            // The direct (int) cast needs the provider to hand back a boxed Int32; a DBNull answer
            // leaves the id at 0.
            if (objectValue != DBNull.Value)
                sessionId = (int) objectValue;

            return sessionId;
        }

        /// <summary>
        /// Finds the first session of the managed object and container whose ZeroSession flag
        /// matches bIfZeroSession and whose CompleteDateTime equals the session date to the
        /// millisecond, then deletes it. Nothing happens when no session matches.
        /// </summary>
        public virtual void DeleteSession(IConfRepSession Session, bool bIfZeroSession, string sManagedObject, int productCode, Guid containerId)
        {
            OpenConnection();

            dbCommand.Parameters.Clear();
            // Calling ToUniversalTime here and again inside ToSqlUtcDateTime converts only once,
            // since the first call yields Kind Utc. The Guid prints in its hyphenated 36-character
            // form, and the bool becomes 1 or 0 to match the bit column.
            dbCommand.CommandText = string.Format(
                "select top 1 s.Id from Session s " +
                "inner join ManagedObject mo on s.ManagedObjectId = mo.Id " +
                "where mo.ManagedObjectId = '{0}' and mo.ManagedComputerId = '{1}' and s.ZeroSession = {2} and (s.CompleteDateTime = '{3}') and mo.ProductCode = {4}", EscapeSqlLiteral(sManagedObject), containerId, bIfZeroSession ? 1 : 0, ToSqlUtcDateTime(Session.SessionDate.ToUniversalTime()), productCode);
            dbCommand.CommandType = CommandType.Text;
            // ExecuteScalar returns the first column of the first row, or null when the select
            // finds no row.
            object objFirstSessionId = dbCommand.ExecuteScalar();
            if (objFirstSessionId == null || objFirstSessionId == DBNull.Value)
                return;
            
            // Both procedures get the same session id, DeleteSessionSp first. The invariant
            // culture keeps the id text independent of the thread culture.
            PerformOperation2(string.Format(CultureInfo.InvariantCulture, "exec DeleteSessionSp {0}", objFirstSessionId));
            PerformOperation2(string.Format(CultureInfo.InvariantCulture, "exec DeleteSessionItemSp {0}", objFirstSessionId));
        }

        /// <summary>
        /// Deletes the managed object's zero session. It first fetches that session's date, then
        /// finds the session id by exact date and runs the same two delete procedures as
        /// DeleteSession.
        /// </summary>
        public virtual void DeleteZeroSession(string sManagedObject, int productCode, Guid containerId)
        {
            OpenConnection();

            // GetZeroSessionDateTime reuses dbCommand and returns DateTime.MinValue when the
            // procedure gives no date; that sentinel ends the method here.
            DateTime createDate = GetZeroSessionDateTime(sManagedObject, productCode, containerId);
            if (createDate == DateTime.MinValue)
                return;

            dbCommand.Parameters.Clear();
            // createDate already carries Kind Utc, so ToUniversalTime keeps its clock time and the
            // text equals the stored value to the millisecond.
            dbCommand.CommandText = string.Format(
                "select top 1 s.Id from Session s " +
                "inner join ManagedObject mo on s.ManagedObjectId = mo.Id " +
                "where mo.ManagedObjectId = '{0}' and mo.ManagedComputerId = '{1}' and s.ZeroSession = 1 and (s.CompleteDateTime = '{2}') and mo.ProductCode = {3}", EscapeSqlLiteral(sManagedObject), containerId, ToSqlUtcDateTime(createDate.ToUniversalTime()), productCode);
            dbCommand.CommandType = CommandType.Text;
            object objFirstSessionId = dbCommand.ExecuteScalar();
            if (objFirstSessionId == null || objFirstSessionId == DBNull.Value)
                return;

            PerformOperation2(string.Format(CultureInfo.InvariantCulture, "exec DeleteSessionSp {0}", objFirstSessionId));
            PerformOperation2(string.Format(CultureInfo.InvariantCulture, "exec DeleteSessionItemSp {0}", objFirstSessionId));
        }

        /// <summary>
        /// Same call pattern as GetZeroSessionDateTime, but reads the procedure's CompleteDateTime
        /// output. It returns DateTime.MinValue when that output is null.
        /// </summary>
        public virtual DateTime GetZeroSessionFullDateTime(string managedObject, int productCode, Guid containerId)
        {
            OpenConnection();


            dbCommand.CommandText = spGetZeroSessionFullDateTimeByProductCode;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedObject";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = managedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedComputerId";
            dbParameter.DbType = DbType.Guid;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = containerId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ProductCode";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = productCode;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "CompleteDateTime";
            dbParameter.DbType = DbType.DateTime;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            var resultDateTime = DateTime.MinValue;
            var objectValue = dbCommand.Parameters["CompleteDateTime"].Value;
            if (objectValue != DBNull.Value)
                resultDateTime = new DateTime(((DateTime)objectValue).Ticks, DateTimeKind.Utc);

            // Parameters are cleared after the output has been read, so the next method starts
            // from an empty collection and the output value is not lost before use.
            dbCommand.Parameters.Clear();

            return resultDateTime;
        }

        /// <summary>
        /// Lists the sessions of the managed object, product and container as ConfRepSession
        /// objects that carry only SessionDate. The list is empty, never null, when the procedure
        /// returns no rows.
        /// </summary>
        public virtual List<IConfRepSession> GetAvailableSessions(string sManagedObject, int productCode, Guid containerId)
        {
            OpenConnection();

            dbCommand.CommandText = spGetAvailableSessionsByProductCode;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedObject";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = sManagedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedComputerId";
            dbParameter.DbType = DbType.Guid;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = containerId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ProductCode";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Input;
            // Product code passed as text, as in AddSessionReturnId.
            dbParameter.Value = productCode.ToString();
            dbCommand.Parameters.Add(dbParameter);

            var retVal = new List<IConfRepSession>();

            using (var dbReader = dbCommand.ExecuteReader())
            {
                if (dbReader.HasRows)
                {
                    while (dbReader.Read())
                    {
                        // The first column is cast straight to DateTime, so each row must hold a
                        // non-null date; a DBNull there throws InvalidCastException. The ticks are
                        // kept and the kind is set to Utc.
                        var dateTime = new DateTime(((DateTime)dbReader[0]).Ticks, DateTimeKind.Utc);
                        var session = new ConfRepSession{SessionDate = dateTime};
                        retVal.Add(session);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Runs spUpdateSessionsNames for the managed object and container; unlike the session
        /// lookups it sends no product code and reads no result.
        /// </summary>
        public virtual void UpdateSessionsNames(string sManagedObject, Guid containerId)
        {
            OpenConnection();

            dbCommand.CommandText = spUpdateSessionsNames;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedObject";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = sManagedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedComputerId";
            dbParameter.DbType = DbType.Guid;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = containerId;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the zero session's date from the procedure's DateTime output, labeled UTC, or
        /// DateTime.MinValue when there is none. DeleteZeroSession depends on that MinValue
        /// sentinel to mean no zero session.
        /// </summary>
        public virtual DateTime GetZeroSessionDateTime(string sManagedObject, int productCode, Guid containerId)
        {
            OpenConnection();


            dbCommand.CommandText = spGetZeroSessionDateTimeByProductCode;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedObject";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = sManagedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedComputerId";
            dbParameter.DbType = DbType.Guid;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = containerId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ProductCode";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = productCode;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "DateTime";
            dbParameter.DbType = DbType.DateTime;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);


            dbCommand.ExecuteNonQuery();
            DateTime resultDateTime = DateTime.MinValue;
            var objectValue = dbCommand.Parameters["DateTime"].Value;
            if (objectValue != DBNull.Value)
                resultDateTime = new DateTime(((DateTime)objectValue).Ticks, DateTimeKind.Utc);

            // Cleared after reading so DeleteZeroSession's next command does not inherit these
            // four parameters.
            dbCommand.Parameters.Clear();

            return resultDateTime;
        }

        /// <summary>
        /// Sends the original and friendly property names and returns the Anchor id the procedure
        /// writes back, or 0 when the output is null.
        /// </summary>
        public virtual int AddObjectPropertyReturnId(string original, string friendly)
        {
            OpenConnection();

            dbCommand.CommandText = spAddObjectPropertyReturnId;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "PropertyOriginalName";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = original;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "PropertyFriendlyName";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = friendly;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "Anchor";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int Anchor = 0;


            // DBNull.Value.ToString() is the empty string, so a null output skips the parse and
            // leaves 0; a value such as 42 prints as "42" and Convert.ToInt32 gives 42 back.
            string objectValue = dbCommand.Parameters["Anchor"].Value.ToString();
            if (!string.IsNullOrEmpty(objectValue))
            {
                Anchor = Convert.ToInt32(objectValue);
            }

            return Anchor;
        }

        /// <summary>
        /// Same output handling as AddObjectPropertyReturnId, for a single object type name; a null
        /// Anchor gives 0.
        /// </summary>
        public virtual int AddObjectTypeReturnId(string type)
        {
            OpenConnection();

            dbCommand.CommandText = spAddObjectTypeReturnId;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ObjectTypeName";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = type;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "Anchor";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int Anchor = 0;

            string objectValue = dbCommand.Parameters["Anchor"].Value.ToString();
            if (!string.IsNullOrEmpty(objectValue))
            {
                Anchor = Convert.ToInt32(objectValue);
            }

            return Anchor;
        }

        public virtual int GetObjectsMaxIds(int sessionId)
        {
            OpenConnection();

            dbCommand.CommandText = spGetObjectsMaxIds;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@sessionId";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = sessionId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@Anchor";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int Anchor = 0;

            string objectValue = dbCommand.Parameters["@Anchor"].Value.ToString();
            if (!string.IsNullOrEmpty(objectValue))
            {
                Anchor = Convert.ToInt32(objectValue);
            }
            else
            {
                Anchor = 0;
            }

            return Anchor;
        }

        public virtual int GetPropertyValuesMaxIds(int sessionId)
        {
            OpenConnection();

            dbCommand.CommandText = spGetPropertyValuesMaxIds;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@sessionId";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = sessionId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@Anchor";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int Anchor = 0;

            string objectValue = dbCommand.Parameters["@Anchor"].Value.ToString();
            if (!string.IsNullOrEmpty(objectValue))
            {
                Anchor = Convert.ToInt32(objectValue);
            }
            else
            {
                Anchor = 0;
            }

            return Anchor;
        }

        /// <summary>
        /// Inserts the computer name through the procedure and returns its Anchor output, or 0 when
        /// null; the overload with a session id also links the new computer to the session.
        /// </summary>
        [Obsolete("w/o anchor you may be a victim of concurrent computer table cleanup")]
        public int AddObjectComputerReturnId(string computerName)
        {
            OpenConnection();

            dbCommand.CommandText = spAddObjectComputerReturnId;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ObjectComputerName";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = computerName;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "Anchor";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int Anchor = 0;

            string objectValue = dbCommand.Parameters["Anchor"].Value.ToString();
            if (!string.IsNullOrEmpty(objectValue))
            {
                Anchor = Convert.ToInt32(objectValue);
            }

            return Anchor;
        }

        /// <summary>
        /// An iterator: the batch does not run until the caller starts enumerating, and the reader
        /// stays open until the enumeration ends or is disposed. It yields ComputerName and Anchor
        /// of rows with SkipIt = 0 and Processed = 0; both columns must be non-null for the casts
        /// to succeed.
        /// </summary>
        [Obsolete("w/o anchor you may be a victim of concurrent computer table cleanup")]
        public IEnumerable<KeyValuePair<string,int>> AddObjectComputerReturnId2(string computerNameTable)
        {
            OpenConnection();
            // The table name is placed inside brackets unescaped, so it must be a name the Create*
            // methods accepted. Only the first result set is read by the loop.
            dbCommand.CommandText = string.Format(
                    "select ComputerName, [Anchor], ComputerFound, SessionId, ScopeProcessed from [{0}] c " +
                    "where SkipIt = 0 and Processed = 0 and (ComputerFound = 0 or exists (select top 1 1 from [{0}] c1 where c1.ComputerName = c.ComputerName )) " +
                    "select count(*) from [{0}] where SkipIt = 0 and Processed = 1",
                    computerNameTable);
            dbCommand.CommandType = CommandType.Text;
            dbCommand.Parameters.Clear();

            using (var dbReader = dbCommand.ExecuteReader())
            {
                if (dbReader.HasRows)
                {
                    while (dbReader.Read())
                    {
                        yield return new KeyValuePair<string, int>((string) dbReader[0], (int) dbReader[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Same query and deferred execution as the single-argument overload.
        /// </summary>
        public virtual IEnumerable<KeyValuePair<string, int>> AddObjectComputerReturnId2(string computerNameTable, int sessionId)
        {
            OpenConnection();
            dbCommand.CommandText = string.Format(
                    "select ComputerName, [Anchor], ComputerFound, SessionId, ScopeProcessed from [{0}] c " +
                    "where SkipIt = 0 and Processed = 0 and (ComputerFound = 0 or exists (select top 1 1 from [{0}] c1 where c1.ComputerName = c.ComputerName )) " +
                    "select count(*) from [{0}] where SkipIt = 0 and Processed = 1",
                    computerNameTable, sessionId);
            dbCommand.CommandType = CommandType.Text;
            dbCommand.Parameters.Clear();

            using (var dbReader = dbCommand.ExecuteReader())
            {
                // An empty first result set throws InvalidOperationException; being inside an
                // iterator, the throw happens on the first MoveNext, not when the method is
                // called.
                if (!dbReader.HasRows)
                    throw new InvalidOperationException();
                while (dbReader.Read())
                {
                    yield return new KeyValuePair<string, int>((string)dbReader[0], (int)dbReader[1]);
                }
            }
        }

        /// <summary>
        /// Inserts a computer name into ObjectComputer and links it to the session through
        /// SessionObjectComputer, returning the new Anchor. The name travels as a parameter and the
        /// session id as formatted integer text.
        /// </summary>
        public virtual int AddObjectComputerReturnId(string computerName, int sessionId)
        {
            OpenConnection();
            
            // OUTPUT ... INTO @_a captures the Anchor generated for the inserted row; copying it
            // into @anchro lets the second insert and the final select use the same number, and
            // that row's ObjectComputerId and Anchor are both set to it.
            dbCommand.CommandText = string.Format(
                    "declare @anchro int " +
                    "declare @_a table(a int) " +
                    "insert into ObjectComputer (ObjectComputerName) output inserted.Anchor into @_a values (@computerName) " +
                    "select @anchro = a from @_a " +
                    "insert into SessionObjectComputer (SessionId, ObjectComputerId, Anchor) values ({0}, @anchro, @anchro) " +
                    "select @anchro",
                    sessionId);
            dbCommand.CommandType = CommandType.Text;
            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@computerName";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = computerName;
            dbCommand.Parameters.Add(dbParameter);

            // The inserts return no result set, so the first one ExecuteScalar sees is the final
            // select of @anchro; the cast needs that value to be a non-null int.
            return (int)dbCommand.ExecuteScalar();
        }

        /// <summary>
        /// Moves unprocessed non-zero anchors from the permission text table into #T, marks them
        /// processed, runs the retranslate procedure, then writes #T's anchors back by computer
        /// name. #T must already exist on this connection, since a # table is visible only to the
        /// session that made it.
        /// </summary>
        public virtual void AddSqlPermissionTexts(string permissionTextTable, int serverObjectId, int objectTypeId, int sessionId)
        {
            OpenConnection();

            // The insert must run before the Processed update because both select Processed = 0
            // rows. serverObjectId fills TypeIdTypeObjectAcl and sessionId fills SessionId. The
            // "--" comment ends at the \n, which keeps the exec and the last update active;
            // dropping that \n would comment out the rest of the batch. Latin1_General_BIN makes
            // the name match binary, so case and accents must agree.
            dbCommand.CommandText = string.Format(
                    "insert into #T (IdTypeObjectAcl /*1*/, IdObjectAcl /*2*/, TypeIdTypeObjectAcl /*4*/, SessionId) " +
                    "select distinct 181, [Anchor] /*#*/, {1}, {3} from [{0}] where [Anchor] <> 0 and [Processed] = 0" +
                    "update [{0}] set [Processed] = 1 where [Anchor] <> 0 and [Processed] = 0" +
                    "-- @TEST select 1 from [{0}] where [Anchor] <> 0 and [Processed] = 0\n" +
                    "exec _RETRANSLATE_BASE_TABLE_ANCHOR_KEYS 181, 0, 1, 15, 3, 16 " +
                    "update [{0}] set [Anchor] = pfk.Anchor from [{0}] s inner join #T pfk on (s.[ComputerName] = pfk.[Notes] collate Latin1_General_BIN and pfk.[Status] = 15 and s.[Anchor] <> 0)",
                    permissionTextTable, serverObjectId, objectTypeId, sessionId);
            dbCommand.CommandType = CommandType.Text;
            dbCommand.Parameters.Clear();
            dbCommand.ExecuteNonQuery();  
        }

        /// <summary>
        /// Runs the collector bulk init procedure by name through the base class; EndBulkOperation2
        /// runs the matching end procedure.
        /// </summary>
        public virtual void InitBulkOperation2()
        {
            ExecuteStoredProcedure(spCollectorInitBulk);
        }

        public virtual void EndBulkOperation2()
        {
            ExecuteStoredProcedure(spCollectorEndBulk);
        }

        /// <summary>
        /// Returns the zero session's id from the procedure's Anchor output, or 0 when it is null.
        /// </summary>
        public virtual int GetZeroSessionId(string managedObject, int productCode, Guid containerId)
        {
            OpenConnection();


            dbCommand.CommandText = spGetZeroSessionIdByProductCode;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedObject";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = managedObject;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ManagedComputerId";
            dbParameter.DbType = DbType.Guid;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = containerId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "ProductCode";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = productCode;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "Anchor";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            int sessionId = 0;

            string objectValue = dbCommand.Parameters["Anchor"].Value.ToString();
            if (!string.IsNullOrEmpty(objectValue))
            {
                sessionId = Convert.ToInt32(objectValue);
            }

            return sessionId;
        }

        /// <summary>
        /// Adds an item name to the session and returns its id. Unlike the other Anchor readers,
        /// the default here is -1, so a null output returns -1 rather than 0.
        /// </summary>
        public virtual int AddItem(string name, int session)
        {
            int itemId = -1;

            OpenConnection();

            dbCommand.CommandText = spAddItem;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "Name";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = name;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "SessionId";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = session;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "Anchor";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            string objectValue = dbCommand.Parameters["Anchor"].Value.ToString();
            if (!string.IsNullOrEmpty(objectValue))
            {
                itemId = Convert.ToInt32(objectValue);
            }

            return itemId;
        }

        /// <summary>
        /// Maps each SessionContent Anchor of the session to its item name. The session id is
        /// formatted into the query text, and the DataAdapter runs dbCommand to fill the table.
        /// </summary>
        public virtual IDictionary<int,string> GetSessionItems(int sessionId)
        {
            OpenConnection();

            dbCommand.CommandText = GetSessionItemsQuery(sessionId);
            dbCommand.CommandType = CommandType.Text;

            var dataAdapter = dbFactory.CreateDataAdapter();
            dataAdapter.SelectCommand = dbCommand;
            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);

            var retVal = new Dictionary<int,string>();

            foreach (DataRow row in dataTable.Rows)
            {
                // A null name becomes "" through DBNull's ToString, and two rows with the same
                // Anchor make Dictionary.Add throw ArgumentException.
                retVal.Add(int.Parse(row.ItemArray[0].ToString()), row.ItemArray[1].ToString());
            }

            return retVal;

        }

        /// <summary>
        /// Turns each element into text and joins them with " , "; for example {3, 7} becomes "3 ,
        /// 7" and an empty collection becomes "". A null element throws in ToString.
        /// </summary>
        private string Join<T>(ICollection<T> collection)
        {
            var delimiter = " , ";
            return string.Join(delimiter, new List<T>(collection).ConvertAll(t => t.ToString()).ToArray());
        }

        /// <summary>
        /// Deletes all visible conf objects of an item in a session by collecting them into a fresh
        /// set table and running DeleteConfObjectsRoutine on it, then deletes the session item
        /// itself.
        /// </summary>
        public virtual void DeleteItemName(int sessionId, int itemNameId, AclForeignKeyInfo afki)
        {
            Join(afki.AclTypesWithConfObjectFkInInTemplateType);
            Join(afki.AclTypesWithConfObjectFkInInSubject);

            // The flag is set only after the set table was built; if that step throws,
            // DeleteTempSetConfIdItemName has already dropped the table, so the finally block must
            // not drop it again.
            var tableWasCreated = false;
            var setTempTable = GetUniqueTableName();
            try
            {
                DeleteTempSetConfIdItemName(setTempTable, sessionId, itemNameId, ConfObjectFilter.All, ObjectKindFlag.Visible);
                tableWasCreated = true;

                DeleteConfObjectsRoutine(sessionId, setTempTable, afki);
            }
            finally
            {
                if (tableWasCreated)
                    DropTempTable(setTempTable);
            }

            // Runs only when the deletion above completed without an exception, after the set
            // table is gone. The id passed is the item id.
            PerformOperation(DeleteSessionitemSp(itemNameId));
        }

        /// <summary>
        /// Counts zero sessions across all managed objects of the product; count(*) always yields
        /// one int row, so the cast holds.
        /// </summary>
        public virtual int GetZeroSessionCount(int productCode)
        {
            OpenConnection();

            dbCommand.CommandText = GetZeroSessionCountQuery(productCode);
            dbCommand.CommandType = CommandType.Text;

            return (int)dbCommand.ExecuteScalar();
        }

        /// <summary>
        /// The Guid is printed in its hyphenated form into the quoted query text. The query must
        /// return at least one row; with none, ExecuteScalar returns null and the (int) cast
        /// throws.
        /// </summary>
        public virtual int GetConfObjectsCount(Guid mpId)
        {
            OpenConnection();

            dbCommand.CommandText = GetConfObjectsCountQuery(mpId.ToString());
            dbCommand.CommandType = CommandType.Text;
            dbCommand.Parameters.Clear();

            return (int) dbCommand.ExecuteScalar();
        }

        /// <summary>
        /// Looks the item name up in the session. The procedure's -1 and a null output both mean
        /// not found; then the method returns false and itemId stays 0.
        /// </summary>
        public virtual bool TryGetItem(string name, int session, out int itemId)
        {
            itemId = 0;
            OpenConnection();

            dbCommand.CommandText = spGetItem;
            dbCommand.CommandType = CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();

            DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "Name";
            dbParameter.DbType = DbType.String;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = name;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "SessionId";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Input;
            dbParameter.Value = session;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "Anchor";
            dbParameter.DbType = DbType.Int32;
            dbParameter.Direction = ParameterDirection.Output;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            string objectValue = dbCommand.Parameters["Anchor"].Value.ToString();
            if (!string.IsNullOrEmpty(objectValue))
            {
                var i = Convert.ToInt32(objectValue);
                if (i != -1)
                {
                    itemId = i;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a permanent table under the given name unless object_id already finds a user
        /// table of that name, so a second call with the same name leaves the first table and its
        /// rows as they are.
        /// </summary>
        public virtual void CreateTableComputerNames(string tableName)
        {
            PerformOperation(CreateTempTableComputerNames(tableName));
        }

        /// <summary>
        /// Same create-if-missing rule, for a table with one ComputerId int column.
        /// </summary>
        public virtual void CreateTableComputerIds(string tableName)
        {
            PerformOperation(CreateTempTableComputerIds(tableName));
        }

        /// <summary>
        /// Same create-if-missing rule, for the layout AddSqlPermissionTexts reads.
        /// </summary>
        public virtual void CreateTableSqlPermissionTexts(string tableName)
        {
            PerformOperation(CreateTempTableSqlPermissionTexts(tableName));
        }

        // The privileges and nested-set operations below are 162's copy of this class (kept out of
        // the build). Its SQL texts for the privileges came from a SQLStatements class lost from the
        // tree; they are written here, with the session and item ids as parameters.

        /// <summary>
        /// The highest privilege id of the session's item in the privileges table; 0 when it has none.
        /// </summary>
        public virtual int GetPrivilegesMaxId(int sessionId, int itemId, string privilegesTable)
        {
            OpenConnection();

            // The privileges table name goes into brackets; session and item ids are parameters.
            // With ISNULL around MAX the select returns exactly one row even when nothing matches,
            // so the fallback return below only covers a reader without rows.
            dbCommand.CommandText = string.Format("SELECT ISNULL(MAX(PrivilegesID), 0) FROM [dbo].[{0}] WHERE sessionID = @sessionId AND itemID = @itemId", privilegesTable);
            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.Parameters.Clear();
            AddInt32Parameter("@sessionId", sessionId);
            AddInt32Parameter("@itemId", itemId);

            using (System.Data.Common.DbDataReader reader = this.dbCommand.ExecuteReader())
            {
                if (reader.Read())
                {
                    // MAX keeps the column type, so the cast needs PrivilegesID to be an int
                    // column.
                    var returnValue = (int)reader[0];

                    return returnValue;
                }
            }

            return 0;
        }

        /// <summary>
        /// Copies the rows of the temporary privileges table into the privileges table under the
        /// session and item, their ids following the item's highest id.
        /// </summary>
        public virtual void AddPrivileges(string privilegesTempTable, int sessionId, int itemId, string privilegesTable)
        {
            OpenConnection();

            // Builds "Privileges0, Privileges1, ..." through Privileges23, the 24 mask columns
            // that CreateTablePrivileges gives the temporary table.
            string columns = string.Join(", ", Enumerable.Range(0, PrivilegesMaskLength).Select(i => "Privileges" + i));
            // Each copied row gets @maxId + 1 + its own temporary PrivilegesID; with a highest id
            // of 10 and temporary ids 0, 1 and 2, the new ids are 11, 12 and 13. Reading the
            // maximum and inserting in one batch keeps both steps on the same command.
            dbCommand.CommandText = string.Format(
                "DECLARE @maxId int = (SELECT ISNULL(MAX(PrivilegesID), 0) FROM [dbo].[{1}] WHERE sessionID = @sessionId AND itemID = @itemId); " +
                "INSERT INTO [dbo].[{1}] (PrivilegesID, sessionID, itemID, roleType, Name, {2}) " +
                "SELECT @maxId + 1 + PrivilegesID, @sessionId, @itemId, roleType, Name, {2} FROM [{0}]",
                privilegesTempTable, privilegesTable, columns);
            dbCommand.CommandType = System.Data.CommandType.Text;

            dbCommand.Parameters.Clear();
            AddInt32Parameter("@sessionId", sessionId);
            AddInt32Parameter("@itemId", itemId);

            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates the psecial table for privileges values
        /// </summary>
        /// <param name="tableName">Name of the @table.</param>
        public virtual void CreateTablePrivileges(string tableName)
        {
            // Yields "Privileges0 int" through "Privileges23 int", so the table matches the column
            // list AddPrivileges copies from it.
            string columns = string.Join(", ", Enumerable.Range(0, PrivilegesMaskLength).Select(i => "Privileges" + i + " int"));
            PerformOperation(string.Format("if object_id('{0}', 'U') is null create table [{0}] (PrivilegesID int, roleType int, Name nvarchar(max), {1})", tableName, columns));
        }

        /// <summary>
        /// Builds the nested sets.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public virtual void BuildNestedSets(int sessionId)
        {
            OpenConnection();

            // The procedure is named here with its schema and brackets; no field above holds this
            // name.
            dbCommand.CommandText = @"[dbo].[CollectorNestedSets]";
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            AddInt32Parameter("@sessionId", sessionId);

            dbCommand.ExecuteNonQuery();
        }

        /// <summary>The privilege mask columns (Privileges0 to Privileges23) of the privileges tables.</summary>
        private const int PrivilegesMaskLength = 24;

        /// <summary>
        /// Appends an Int32 input parameter; callers clear dbCommand.Parameters first, so only the
        /// parameters of the current call remain.
        /// </summary>
        private void AddInt32Parameter(string name, int value)
        {
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = name;
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = value;
            dbCommand.Parameters.Add(dbParameter);
        }

        /// <summary>
        /// Performs switching for HIDDEN flags, entries in the SELF and PRIVILEGE tables (SwitchObjectsVisibility).
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        /// <param name="itemId">The item id.</param>
        /// <param name="computerName">Name of the computer.</param>
        public virtual void SwitchHiddenConfObjects(int sessionId, int itemId, string computerName)
        {
            OpenConnection();

            dbCommand.CommandText = spSwitchConfObjects;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;

            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@sessionId";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sessionId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@itemId";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = itemId;
            dbCommand.Parameters.Add(dbParameter);

            dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@computerName";
            dbParameter.DbType = System.Data.DbType.String;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = computerName;
            dbCommand.Parameters.Add(dbParameter);

            dbCommand.ExecuteNonQuery();

            // Cleared after execution so no later call inherits these three parameters.
            dbCommand.Parameters.Clear();
        }

        /// <summary>
        /// Deletes the hidden conf objects of the session.
        /// </summary>
        /// <param name="sessionId">The session id.</param>
        public virtual void DeleteHiddenConfObjects(int sessionId)
        {
            OpenConnection();
            dbCommand.CommandText = spDeleteHiddenConfObjects;
            dbCommand.CommandType = System.Data.CommandType.StoredProcedure;
            dbCommand.Parameters.Clear();
            System.Data.Common.DbParameter dbParameter = dbFactory.CreateParameter();
            dbParameter.ParameterName = "@sessionId";
            dbParameter.DbType = System.Data.DbType.Int32;
            dbParameter.Direction = System.Data.ParameterDirection.Input;
            dbParameter.Value = sessionId;
            dbCommand.Parameters.Add(dbParameter);
            // Only @sessionId is sent; the five-argument overload below instead deletes through a
            // set table.
            dbCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Calls the switch procedure as text with a fresh hyphenated Guid as first argument, the
        /// session and item ids as numbers, and the quote-escaped computer id table name.
        /// </summary>
        public virtual void SwitchHiddenConfObjects2(int sessionId, int itemId, string computerIdTable)
        {
            OpenConnection();
            var tableName = Guid.NewGuid().ToString();
            var cmd = string.Format("exec SwitchHiddenConfObjectsSp '{0}', {1}, {2}, '{3}'", tableName, sessionId, itemId, EscapeSqlLiteral(computerIdTable));
            PerformOperation2(cmd);
        }

        /// <summary>
        /// Sends the set table name, the session id and the two joined id lists as quoted text; for
        /// example owners {2, 5} arrive as '2 , 5'. The element texts are not escaped.
        /// </summary>
        private void DeleteConfObjectsRoutine(int sessionId, string setTableName, AclForeignKeyInfo afki)
        {
            var owners = Join(afki.AclTypesWithConfObjectFkInInTemplateType);
            var subjects = Join(afki.AclTypesWithConfObjectFkInInSubject);

            var cmd = string.Format("exec DeletTempSetAdditionalSp '{0}', {1}, '{2}', '{3}'", setTableName, sessionId, owners, subjects);
            PerformOperation2(cmd);
        }

        /// <summary>
        /// Deletes hidden conf objects of the item: exclude selects filter Exclude (2), otherwise
        /// Include (1), and the set table is dropped in finally only when it was created.
        /// </summary>
        public virtual void DeleteHiddenConfObjects(int sessionId, int itemId, bool exclude, string computerIdTable, AclForeignKeyInfo afki)
        {
            OpenConnection();

            Join(afki.AclTypesWithConfObjectFkInInTemplateType);
            Join(afki.AclTypesWithConfObjectFkInInSubject);
            
            var filter = exclude ? ConfObjectFilter.Exclude : ConfObjectFilter.Include;
            
            var tableWasCreated = false;
            var setTempTable = GetUniqueTableName();

            try
            {
                DeleteTempSetConfIdItemName(setTempTable, sessionId, itemId, filter, ObjectKindFlag.Hidden, computerIdTable);
                tableWasCreated = true;

                DeleteConfObjectsRoutine(sessionId, setTempTable, afki);
            }
            finally
            {
                if (tableWasCreated)
                    DropTempTable(setTempTable);
            }
        }

        /// <summary>
        /// Passes "0" as the computer id table when the caller has none.
        /// </summary>
        private void DeleteTempSetConfIdItemName(string tableName, int sessionId, int itemId,
            ConfObjectFilter filter, ObjectKindFlag objectKind)
        {
            DeleteTempSetConfIdItemName(tableName, sessionId, itemId, filter, objectKind, "0");
        }

        /// <summary>
        /// Builds the exec text with a fresh hyphenated Guid, the target set table, the ids, the
        /// escaped computer table and both enums as integers; Exclude with Hidden, for instance,
        /// ends in "2, 1".
        /// </summary>
        private void DeleteTempSetConfIdItemName(string tableName, int sessionId, int itemId,
            ConfObjectFilter filter, ObjectKindFlag objectKind, string computerIdTable)
        {
            var tempTableName = Guid.NewGuid().ToString();
            var speco = string.Format("exec DeleteTempSetConfIdItemNameSp '{0}', '{1}', {2}, {3}, '{4}', {5}, {6}",
                                      tempTableName, tableName, sessionId, itemId, EscapeSqlLiteral(computerIdTable), (int)filter, (int)objectKind);
            try
            {
                PerformOperation2(speco);
            }
            catch (Exception)
            {
                // On failure the set table may already exist, so it is dropped here; throw; then
                // rethrows with the original stack trace. Callers only drop it themselves after
                // success.
                DropTableIfExists(tableName);
                throw;
            }
        }

        /// <summary>
        /// Same flow as the five-argument DeleteHiddenConfObjects, but for visible objects
        /// (ObjectKindFlag 0).
        /// </summary>
        public virtual void DeleteConfObjects(int sessionId, int itemId, bool exclude, string computerIdTable, AclForeignKeyInfo afki)
        {
            OpenConnection();

            Join(afki.AclTypesWithConfObjectFkInInTemplateType);
            Join(afki.AclTypesWithConfObjectFkInInSubject);

            var filter = exclude ? ConfObjectFilter.Exclude : ConfObjectFilter.Include;

            var tableWasCreated = false;
            var setTempTable = GetUniqueTableName();

            try
            {
                DeleteTempSetConfIdItemName(setTempTable, sessionId, itemId, filter, ObjectKindFlag.Visible, computerIdTable);
                tableWasCreated = true;

                DeleteConfObjectsRoutine(sessionId, setTempTable, afki);
            }
            finally
            {
                if (tableWasCreated)
                    DropTempTable(setTempTable);
            }
        }

        public virtual void FinishParentIdObjectsWithComputerId(int sessionId, int itemId, bool hidden, string computerIdTable)
        {
            OpenConnection();
            // hidden becomes 1 or 0 and the computer id table name is quote-escaped before it goes
            // into the exec text.
            var lm = string.Format("exec MarkObjectsAsCompleted {0}, {1}, {2}, '{3}'", sessionId, itemId, hidden ? 1 : 0, EscapeSqlLiteral(computerIdTable));
            PerformOperation2(lm);
        }

        public virtual void CleanupAclTables(int sessionId)
        {
            OpenConnection();
            // The session id is formatted straight into the exec text.
            var cmd = string.Format("exec CleanupAclTables {0}", sessionId);
            PerformOperation2(cmd);
        }

        public virtual void CleanupAnchors(int sessionId, string anchorObjectGuid)
        {
            OpenConnection();
            // The anchor object Guid text is quote-escaped inside its literal.
            var cmd = string.Format("exec CleanupSpecificAnchors {0}, '{1}'", sessionId, EscapeSqlLiteral(anchorObjectGuid));
            PerformOperation2(cmd);
        }

        public void SwitchComputerId(int sessionId, int itemId, bool hidden, int computerId1, int computerId2)
        {
            OpenConnection();
            // The procedure takes the two computer ids first, then session, item and the hidden
            // flag as 1 or 0, which is not the method's parameter order.
            var cmd =
                string.Format(
                    "exec SwitchComputerIdsSp {0} ,{1},{2},{3},{4}",
                    computerId1,computerId2,sessionId,itemId,hidden ? 1 : 0);
            PerformOperation2(cmd);
        }

        public virtual void CleanUpComputers(int sessionId)
        {
            OpenConnection();
            // Runs the clear procedure for the session with the second argument fixed at 3.
            var cmd = string.Format("exec _CLEAR_TYPE_BY_SESSION_ {0}, 3", sessionId);
            PerformOperation2(cmd);
        }

        public virtual void UpdateSessionDateTime(int sessionId, DateTime sessionDateTime)
        {
            // The date is written as given with the millisecond format, without a UTC conversion,
            // and the session id as its decimal text.
            PerformOperation(UpdateSessionDateTimeQuery(sessionId.ToString(), sessionDateTime.ToString(sqlServerDatetimeFormat)));
        }

        /// <summary>
        /// Reads the first value of DatabaseVersionInfo. The result is -1 when there are no rows or
        /// when that value is not a boxed int, such as DBNull or another numeric type.
        /// </summary>
        public virtual int GetDbVersion()
        {
            OpenConnection();

            dbCommand.Parameters.Clear();
            dbCommand.CommandText = GetDbVersionQuery();
            dbCommand.CommandType = CommandType.Text;

            var dataAdapter = dbFactory.CreateDataAdapter();
            dataAdapter.SelectCommand = dbCommand;
            var dataTable = new DataTable();
            dataAdapter.Fill(dataTable);
            int version = -1;
            if (dataTable.Rows.Count > 0) 
            {
                if (dataTable.Rows[0].ItemArray.Length != 0) {
                    if (dataTable.Rows[0].ItemArray[0] is int)
                        version = (int)dataTable.Rows[0].ItemArray[0];
                }              
            }
            return version;
        }

        public virtual void OptimizeDatabase()
        {
            // Runs _CLEAN_UP_DATABASE with no arguments through PerformOperation.
            PerformOperation(OptimizeDatabaseQuery());
        }

        // ----------------Query-----------------//

        private string GetDbVersionQuery()
        {
            return ("select Anchor from DatabaseVersionInfo");
        }

        /// <summary>
        /// Selects Anchor and item name pairs for the session; GetSessionItems reads them by
        /// position, so the column order matters.
        /// </summary>
        private string GetSessionItemsQuery(int sessionId)
        {
            string query =
                string.Format(
                    "select s.Anchor, i.Name from SessionContent s inner join Item i on s.ItemId = i.Id where s.SessionId = {0}", sessionId);
            return query;
        }

        /// <summary>
        /// Layout read by AddObjectComputerReturnId2: ComputerName and Anchor are read, and SkipIt,
        /// Processed and ComputerFound filter the rows.
        /// </summary>
        private string CreateTempTableComputerNames(string tableName)
        {
            string query =
                string.Format(
                    "if object_id('{0}', 'U') is null create table [{0}] (SkipIt int, ComputerName varchar(max), SessionId int, Anchor int, ComputerFound int, Processed int, ScopeProcessed int)",
                    tableName);
            return query;
        }

        private string CreateTempTableComputerIds(string tableName)
        {
            string query =
                string.Format("if object_id('{0}', 'U') is null create table [{0}] ([ComputerId] int)",
                              tableName);
            return query;
        }

        /// <summary>
        /// Same columns as the computer names table without ScopeProcessed; AddSqlPermissionTexts
        /// reads Anchor, Processed and ComputerName from it.
        /// </summary>
        private string CreateTempTableSqlPermissionTexts(string tableName)
        {
            string query =
                string.Format(
                    "if object_id('{0}', 'U') is null create table [{0}] (SkipIt int, ComputerName varchar(max), SessionId int, Anchor int, ComputerFound int, Processed int)",
                    tableName);
            return query;
        }
        
        /// <summary>
        /// For id 7 and date text T this yields UPDATE Session SET Name = N'Session T',
        /// CompleteDateTime = 'T' WHERE Id = 7, so the name and completion time always carry the
        /// same text.
        /// </summary>
        private string UpdateSessionDateTimeQuery(string sessionId, string sessionDateTimeString)
        {
            var query = "UPDATE Session SET Name = N'Session ";
            query += sessionDateTimeString;
            query += "', CompleteDateTime = '";
            query += sessionDateTimeString;
            query += "' WHERE Id = ";
            query += sessionId;
            return query;
        }

        private string OptimizeDatabaseQuery()
        {
            return ("exec _CLEAN_UP_DATABASE");
        }

        /// <summary>
        /// Joins Session to ManagedObject because the product code is stored on the managed object,
        /// not on the session.
        /// </summary>
        private static string GetZeroSessionCountQuery(int productCode)
        {
            var query = string.Format(
                "select count(*) from Session s " +
                "inner join ManagedObject mo on s.ManagedObjectId = mo.Id " +
                "where s.ZeroSession = 1 and mo.ProductCode = {0}", productCode);
            return query;
        }

        /// <summary>
        /// Takes the first ManagementPack row with this ManagementPackId, follows its MpConfObject
        /// links to ConfObject rows by AnchorOriginal, and for each distinct mpId found counts
        /// every ConfObject row with that mpId.
        /// </summary>
        private static string GetConfObjectsCountQuery(string mpId)
        {
            // Returns one column; ExecuteScalar in GetConfObjectsCount keeps only co.cnt of the
            // first row.
            var query = "select co.cnt from (select distinct mpId from MpConfObject mpco inner join ConfObject co on mpco.ConfObjectId = co.AnchorOriginal where mpco.AnchorMp = (select top 1 Anchor from ManagementPack where ManagementPackId = '" +
                        mpId + "')) mpco inner join (select mpId, count(*) cnt from ConfObject group by mpId) co on mpco.mpId = co.mpId";
            return query;
        }

        /// <summary>
        /// Builds the exec text for DeleteSessionItemSp; DeleteItemName passes an item id here,
        /// while DeleteSession passes a session id to the same procedure.
        /// </summary>
        private static string DeleteSessionitemSp(int itemId)
        {
            var spDelete = String.Format("exec DeleteSessionItemSp {0}", itemId);
            return spDelete;
        }

        /// <summary>
        /// A Utc value keeps its clock time; a Local or Unspecified value is shifted by the
        /// machine's offset before it is formatted.
        /// </summary>
        private string ToSqlUtcDateTime(DateTime dateTime)
        {
            return dateTime.ToUniversalTime().ToString(sqlServerDatetimeFormat);
        }

        /// <summary>
        /// Doubles every apostrophe, so a'b becomes a''b and stays one T-SQL string literal inside
        /// the quotes. null stays null, and string.Format prints null as empty, giving ''.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Format N gives 32 hex digits with no hyphens, unlike the hyphenated Guid text used for
        /// tempTableName and in SwitchHiddenConfObjects2.
        /// </summary>
        private string GetUniqueTableName()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}", Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// Passed to DeleteTempSetConfIdItemNameSp as its integer value: DeleteItemName uses All,
        /// and the exclude flag of DeleteConfObjects and DeleteHiddenConfObjects picks Exclude or
        /// Include.
        /// </summary>
        private enum ConfObjectFilter
        {
            All = 0,
            Include = 1,
            Exclude = 2
        }

        /// <summary>
        /// Sent as 0 or 1 with the conf-object filter; DeleteItemName and DeleteConfObjects use
        /// Visible, the five-argument DeleteHiddenConfObjects uses Hidden.
        /// </summary>
        private enum ObjectKindFlag
        {
            Visible = 0,
            Hidden = 1
        }
    }
}
