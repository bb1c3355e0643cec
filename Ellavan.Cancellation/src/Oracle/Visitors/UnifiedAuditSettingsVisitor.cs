/*
 * Checks a database's unified audit configuration against a set of visited audit objects and
 * collects an error for each required audit option that is missing or not enabled for the needed
 * outcome. Each Visit method picks option names and a category, then runs a version-specific or
 * configuration query through the connection helper. A shared row-parsing iterator turns each
 * result into a name-to-setting map and compares it with the expected names. Errors build up in
 * one list until ClearErrors is called, so callers read HasErrors or GetErrors after all visits
 * are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ellavan.Cancellation.ActivityRecords;
using Ellavan.Cancellation.Oracle.Builders;
using Ellavan.Cancellation.Oracle.Errors;
using Ellavan.Cancellation.Oracle.Knowledge;
using Ellavan.Cancellation.Oracle.Enums;

namespace Ellavan.Cancellation.Oracle.Visitors
{
    internal class UnifiedAuditSettingsVisitor : IOracleAuditSettingsVisitor, IOracleKnowledgeVisitor
    {
        private readonly IConnectionHelper connectionHelper;
        private readonly AuditType auditType;
        /// <summary>
        /// When true, the configuration-change checks routed through either CheckNoAuditSettings
        /// overload are skipped; the Logons, Logoffs and sensitive-data checks do not consult this
        /// flag.
        /// </summary>
        private readonly bool disableCheckNoConfigConfigurationChanges = false;

        /// <summary>
        /// Collects results across every Visit call; it is emptied only by ClearErrors.
        /// </summary>
        private readonly List<AuditSettingsError> errors = new List<AuditSettingsError>();

        internal UnifiedAuditSettingsVisitor(IConnectionHelper connectionHelper, AuditType auditType, bool disableCheckNoConfigConfigurationChanges)
        {
            this.connectionHelper = connectionHelper;
            this.auditType = auditType;
            this.disableCheckNoConfigConfigurationChanges = disableCheckNoConfigConfigurationChanges;
        }

        /// <summary>
        /// Major version 19 and above use the Db19 query, so 19 or 21 select it and 18 selects the
        /// pre-19 one; the returned template takes the quoted list of option names as its first
        /// format argument.
        /// </summary>
        string GetNoSensitiveDataAuditingQuery()
        {
            if (connectionHelper.MajorVersion >= 19)
            {
                return Queries.Get("GetNoSensitiveDataAuditingQueryForDb19");
            }

            return Queries.Get("GetNoSensitiveDataAuditingQueryForPre19Db");
        }

        /// <summary>
        /// Like GetNoSensitiveDataAuditingQuery, this picks the template by major version, but the
        /// template also takes schema and object name as its second and third format arguments.
        /// </summary>
        string GetNoObjectAuditingQuery()
        {
            if (connectionHelper.MajorVersion >= 19)
            {
                return Queries.Get("GetNoObjectAuditingQueryForDb19");
            }

            return Queries.Get("GetNoObjectAuditingQueryForPre19Db");
        }

        public void Visit(DatapumpAuditObject @object)
        {
            // Uses the single-name overload, which formats the audit name into the
            // GetConfigureAuditOption query and then expects the two listed names among the
            // returned statements.
            CheckNoAuditSettings("DatapumpAuditing", new[] { "DPUMP_DIR_READ", "DPUMP_DIR_WRITE" });
        }

        public void Visit(DirectoriesAuditObject @object)
        {
            CheckNoAuditSettings(new[] { "DirectoryCreateObject", "DirectoryDropObject" }, AuditCategory.Configuration);
        }

        public void Visit(DirectPathApiAuditObject @object)
        {
            CheckNoAuditSettings("DirectPathLoading", new[] { "DIRECT_PATH_API" });
        }

        public void Visit(ExecutableObjectsAuditObject @object)
        {
            CheckNoAuditSettings(new[] {
                "LibraryCreateObject",     "JavaCreateObject",   "FunctionCreateObject",
                "LibraryDropObject",       "JavaDropObject",     "FunctionDropObject",
                "ProcedureCreateObject",   "TypeCreateObject",   "PackageCreateObject",
                "ProcedureDropObject",     "TypeDropObject",     "PackageDropObject",
                "ProcedureAlterObject",    "TypeAlterObject",    "PackageAlterObject"
            }, AuditCategory.Configuration);
        }

        public void Visit(FlashbackArchiveAuditObject @object)
        {
            CheckNoAuditSettings(new[] {
                "FlashbackArchiveCreateObject", "FlashbackArchiveAlterObject", "FlashbackArchiveDropObject",
                 }, AuditCategory.Configuration);
        }

        public void Visit(LogoffsAuditObject @object)
        {
            // Logoff is always checked for both success and failure, and this call goes straight
            // to AddNoAuditSettings, so the disable flag does not suppress it.
            AddNoAuditSettings(new[] { "Logoff" }, AuditCategory.Logons, true, true);
        }

        public void Visit(LogonsAuditObject @object)
        {
            // The object's own flags decide which outcomes must be audited; if both are false, no
            // error can be produced.
            AddNoAuditSettings(new[] { "Logon" }, AuditCategory.Logons, @object.SuccessfulLogons, @object.FailedLogons);
        }

        public void Visit(MaterializedViewAuditObject @object)
        {
            CheckNoAuditSettings(new[] {
                 "MviewCreateObject",  "MviewDropObject"
            }, AuditCategory.Configuration);
        }

        public void Visit(PrivilegesAuditObject @object)
        {
            CheckNoAuditSettings(new[] { "GrantPrivilege", "RevokedPrivilege" }, AuditCategory.Configuration);
        }

        public void Visit(ProfilesAuditObject @object)
        {
            CheckNoAuditSettings(new[] {
                "ProfileCreateObject",  "ProfileDropObject", "ProfileAlterObject"
            }, AuditCategory.Configuration);
        }

        public void Visit(PluggableDatabaseAuditObject @object)
        {
            CheckNoAuditSettings(new[] {
                "DatabaseCreateObject", "DatabaseAlterObject", "DatabaseDropObject"
            }, AuditCategory.Configuration);
        }

        /// <summary>
        /// RMAN, mandatory and SYSDBA objects add no errors in this visitor.
        /// </summary>
        public void Visit(RMANAuditObject @object) { return; }

        public void Visit(RolesAuditObject @object)
        {
            CheckNoAuditSettings(new[]
                { "RoleCreateObject",
                "RoleSetObject", "RoleDropObject", "RoleAlterObject"
            }, AuditCategory.Configuration);
        }

        public void Visit(SensitiveAuditObject @object)
        {
            // AddRange enumerates the lazy iterator at once, so both object-level queries run
            // here.
            errors.AddRange(CheckSensitiveDataAuditing(@object.SensitiveData));
        }

        public void Visit(SystemAuditObject @object)
        {
            CheckNoAuditSettings(new[] {
                "SystemGrant", "SystemRevoke", "AlterSystemSetObject", "AlterSystemUnsupportedObject",
                "CreatePDB", "AlterPDB", "DropPDB", "CreateClause"
            }, AuditCategory.Configuration);
        }

        public void Visit(TablesAuditObject @object)
        {
            CheckNoAuditSettings(new[] {
                 "TableCreateObject", "TableAlterObject",
                 "TableDropObject", "SynonymDropObject",
                 "SynonymAlterObject"
            }, AuditCategory.Configuration);
        }

        public void Visit(TriggersAuditObject @object)
        {
            CheckNoAuditSettings(new[] { "TriggerCreateObject", "TriggerDropObject", "TriggerAlterObject" }, AuditCategory.Configuration);
        }

        public void Visit(UsersAuditObject @object)
        {
            CheckNoAuditSettings(new[] { "UserCreateObject", "UserAlterObject", "UserDropObject" }, AuditCategory.Configuration);
        }

        public void Visit(ViewsAuditObject @object)
        {
            CheckNoAuditSettings(new[] { "ViewCreateObject", "ViewDropObject" }, AuditCategory.Configuration);
        }

        public void Visit(MandatoryAuditObject @object)
        {
            return;
        }

        public void Visit(SysdbaAuditObject @object)
        {
            return;
        }

        public bool HasErrors()
        {

            return errors.Count > 0;
        }

        public void ClearErrors()
        {

            // Each error is disposed before the list is emptied, so the caller must not keep using
            // errors it got earlier from GetErrors.
            foreach (var error in errors)
            {
                error.Dispose();
            }

            errors.Clear();
        }

        public IEnumerable<AuditSettingsError> GetErrors()
        {
            // Returns the list itself rather than a copy, so it reflects later visits and is
            // emptied by ClearErrors.
            return errors;
        }

        /// <summary>
        /// Checks reads first with SELECT, then modifications with ALTER, DELETE, INSERT and
        /// UPDATE, and tags each error with "Schema.Name". Since this is an iterator, the second
        /// query runs only once the first group's errors have been consumed.
        /// </summary>
        IEnumerable<AuditSettingsError> CheckSensitiveDataAuditing(SensitiveDataObject @object)
        {
            foreach (var settingError in CheckSensitiveDataAuditing(@object, new[] { "SELECT" }, @object.Reads, @object.FailedReads))
            {
                settingError.AppendObjectNameToSettingName(@object.Schema + "." + @object.Name);
                yield return settingError;
            }

            foreach (var settingError in CheckSensitiveDataAuditing(@object, new[] {
            "ALTER",
            "DELETE",
            "INSERT",
            "UPDATE"
            }, @object.Modifies, @object.FailedModifies))
            {
                settingError.AppendObjectNameToSettingName(@object.Schema + "." + @object.Name);
                yield return settingError;
            }
        }

        IEnumerable<AuditSettingsError> CheckSensitiveDataAuditing(SensitiveDataObject @object, string[] auditNames, bool successEnabled, bool failureEnabled)
        {
            // Option names are joined with "','", so { "SELECT" } yields SELECT and two names
            // yield A','B. The template supplies the outer quotes, and only schema and name go
            // through EscapeLiteral.
            var reader = connectionHelper.GetQueryResult(string.Format(GetNoObjectAuditingQuery(), string.Join("','", auditNames), EscapeLiteral(@object.Schema), EscapeLiteral(@object.Name)));

            return CheckNoAuditSettings(reader, auditNames, AuditCategory.SensitiveData, successEnabled, failureEnabled);
        }

        private static string EscapeLiteral(string value)
        {
            // Doubling single quotes turns O'Brien into O''Brien for a SQL literal; null is passed
            // through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }

        void CheckNoAuditSettings(string auditName, IEnumerable<string> objectNames)
        {
            if (!disableCheckNoConfigConfigurationChanges)
            {
                AddNoAuditSettings(auditName, objectNames);
            }
        }

        void AddNoAuditSettings(string auditName, IEnumerable<string> objectNames)
        {
            foreach (var settingError in GetNoAuditSettings(auditName, objectNames))
            {
                errors.Add(settingError);
            }
        }

        IEnumerable<AuditSettingsError> GetNoAuditSettings(string auditName, IEnumerable<string> objectNames)
        {

            var reader = connectionHelper.GetQueryResult(string.Format(Queries.Get("GetConfigureAuditOption"), auditName));

            return CheckNoAuditSettings(reader, objectNames, AuditCategory.Configuration, true, true);

        }

        /// <summary>
        /// First pass builds a map from column 0 to a setting made from column 3, ignoring rows
        /// whose column 3 starts with "NO AUDIT". The first row for a statement is stored as is. A
        /// later row replaces it, marked as default, unless its column 3 starts with "BY". Second
        /// pass checks each expected name. A missing name yields up to two errors, one per enabled
        /// outcome. A present name yields at most one, because the failure check is an else branch.
        /// The reader is not read until the result is enumerated.
        /// </summary>
        IEnumerable<AuditSettingsError> CheckNoAuditSettings(IOracleDataReaderWrapper reader, IEnumerable<string> auditNames, AuditCategory category, bool successEnabled, bool failureEnabled)
        {
            var statements = new Dictionary<string, AuditSettingValue>();
            while (reader.Read())
            {
                var statement = reader[0].ToString();
                var enabledOp = reader[3].ToString();

                if (!enabledOp.StartsWith("NO AUDIT"))
                {
                    // A duplicate row starting with "BY" leaves the stored value untouched; any
                    // other duplicate overwrites it.
                    if (statements.ContainsKey(statement))
                    {
                        if (!enabledOp.StartsWith("BY"))
                        {
                            statements[statement] = new AuditSettingValue(enabledOp, is_default: true);
                        }
                    }
                    else
                    {
                        statements[statement] = new AuditSettingValue(enabledOp);
                    }
                }
            }

            foreach (var auditName in auditNames)
            {

                // A name missing from the map means no enabled row was returned for it, whether
                // there were no rows or only "NO AUDIT" ones.
                if (!statements.TryGetValue(auditName, out AuditSettingValue settingValue))
                {

                    if (successEnabled)
                    {
                        // The success-side error sets failIfReadFailed to false and the
                        // failure-side error below sets failIfWriteFailed to false, so the two
                        // differ only in that argument.
                        yield return new AuditSettingsErrorNoSetting(auditType, new[] { category }, failIfReadFailed: false) { SurroundedKeyword = auditName, SettingName = auditName };
                    }

                    if (failureEnabled)
                    {
                        yield return new AuditSettingsErrorNoSetting(auditType, new[] { category }, failIfWriteFailed: false) { SurroundedKeyword = auditName, SettingName = auditName };
                    }
                }

                else
                {

                    // If success auditing is required and missing, only this error is reported,
                    // and the failure outcome is not checked for that name.
                    if (successEnabled && !settingValue.SuccessEnabled)
                    {
                        var error = new AuditSettingsErrorNoSetting(auditType, new[] { category }, failIfReadFailed: false) { SettingValue = settingValue.Value, SurroundedKeyword = auditName, SettingName = auditName, IsDefault = settingValue.IsDefault };
                        yield return error;
                    }

                    else if (failureEnabled && !settingValue.FailureEnabled)
                    {
                        var error = new AuditSettingsErrorNoSetting(auditType, new[] { category }, failIfWriteFailed: false) { SettingValue = settingValue.Value, SurroundedKeyword = auditName, SettingName = auditName, IsDefault = settingValue.IsDefault };
                        yield return error;
                    }
                }
            }
        }

        /// <summary>
        /// Both outcomes default to required; the Configuration-category visitors rely on these
        /// defaults.
        /// </summary>
        void CheckNoAuditSettings(string[] auditNames, AuditCategory category, bool successEnabled = true, bool failureEnabled = true)
        {
            if (!disableCheckNoConfigConfigurationChanges)
            {
                AddNoAuditSettings(auditNames, category, successEnabled, failureEnabled);
            }
        }

        void AddNoAuditSettings(string[] auditNames, AuditCategory category, bool successEnabled, bool failureEnabled)
        {
            // AddRange enumerates the iterator at once, so the query rows are read before this
            // method returns.
            errors.AddRange(CheckAuditSettings(auditNames, category, successEnabled, failureEnabled));
        }

        IEnumerable<AuditSettingsError> CheckAuditSettings(string[] auditNames, AuditCategory category, bool successEnabled, bool failureEnabled)
        {
            // Only the quoted name list is formatted in; for example { "Logon" } produces Logon
            // inside the template's quotes.
            var reader = connectionHelper.GetQueryResult(string.Format(GetNoSensitiveDataAuditingQuery(), string.Join("','", auditNames)));

            return CheckNoAuditSettings(reader, auditNames, category, successEnabled, failureEnabled);
        }
    }
}
