/*
 * Compares an Oracle database's traditional audit configuration with what each visited audit
 * object requires, and collects an AuditSettingsError for every missing setting. Most Visit
 * overloads map an object to statement audit options and check them in dba_stmt_audit_opts.
 * Sensitive data objects are checked per object in dba_obj_audit_opts. Datapump, direct path and
 * RMAN objects only mark the result as unknown. Errors build up in one list across visits, and
 * HasErrors, GetErrors and ClearErrors read or reset that list together with the unknown flag, so
 * callers should clear between separate checks.
 */
#nullable enable
namespace Ellavan.Cancellation.Oracle.Visitors
{
    using System;
    using System.Collections.Generic;
    using Ellavan.Cancellation.ActivityRecords;
    using Ellavan.Cancellation.Oracle.Builders;
    using Ellavan.Cancellation.Oracle.Knowledge;
    using Ellavan.Cancellation.Oracle.Wrappers;
    using AuditCategory = Ellavan.Cancellation.Oracle.Enums.AuditCategory;

    /// <summary>
    /// Implements both visitor interfaces so that a single instance can walk the knowledge objects
    /// and then report the settings errors it collected.
    /// </summary>
    internal class OldAuditSettingsVisitor: IOracleAuditSettingsVisitor, IOracleKnowledgeVisitor
    {
        /// <summary>
        /// Stands in for the audit string of an object that has no row in dba_obj_audit_opts. Its
        /// first and third characters are both '-', so CheckErrors treats it as neither successful
        /// nor failed access being audited.
        /// </summary>
        private const string NotAudited = "-/-";
        private const string SelectOperation = "Sel";
        private const string DeleteOperation = "Delete";
        private const string InsertOperation = "Insert";
        private const string UpdateOperation = "Upd";
        private const string RenameOperation = "Ref";
        private const string FlashbackOperation = "Fbk";

        private readonly IConnectionHelper connector;
        private readonly AuditType auditType;
        /// <summary>
        /// Shared by every visit and only emptied by ClearErrors, which also disposes each entry,
        /// so errors from earlier visits stay until a caller clears them.
        /// </summary>
        private readonly List<AuditSettingsError> errors = new List<AuditSettingsError>();
        /// <summary>
        /// Only used to skip the pluggable database check on a standby.
        /// </summary>
        private readonly bool isStandby;
        /// <summary>
        /// When set, every check routed through ExecuteQuery is skipped, which covers all
        /// Configuration-category statement options. Logon checks and sensitive-data checks still
        /// run.
        /// </summary>
        private readonly bool ignoreToConfigure;
        /// <summary>
        /// Lets HasErrors report true for objects this visitor cannot verify, even when the error
        /// list is empty.
        /// </summary>
        private bool isUnknown;

        internal OldAuditSettingsVisitor(IConnectionHelper connector, AuditType auditType, bool isStandby, bool ignoreToConfigure)
        {
            this.connector = connector;
            this.auditType = auditType;
            this.isStandby = isStandby;
            this.ignoreToConfigure = ignoreToConfigure;
        }

        /// <inheritdoc/>
        public void Visit(OracleAuditObject oracleAuditObject)
        {
            // OracleAuditObject is not handled here, so callers must not dispatch it to this
            // visitor.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public void Visit(DatapumpAuditObject datapumpAuditObject)
        {
            this.isUnknown = true;
        }

        /// <inheritdoc/>
        public void Visit(DirectoriesAuditObject directoriesAuditObject)
        {
            this.ExecuteQuery(
                new[] { OracleAuditOption.CREATE_ANY_DIRECTORY },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(DirectPathApiAuditObject directPathApiAuditObject)
        {
            this.isUnknown = true;
        }

        /// <inheritdoc/>
        public void Visit(ExecutableObjectsAuditObject executableObjectsAuditObject)
        {
            this.ExecuteQuery(
                new[] { OracleAuditOption.EXECUTE },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(FlashbackArchiveAuditObject flashbackArchiveAuditObject)
        {
            this.ExecuteQuery(
                new[] { OracleAuditOption.CREATE_ANY_OBJECT_IN_FLASHBACK_ARCHIVE_PRIVILEGE },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(LogoffsAuditObject logoffsAuditObject)
        {
            // Logoffs are checked through the SESSION option with both success and failure
            // required. They go straight to ExecuteQueryLogon, so ignoreToConfigure does not
            // suppress this check.
            this.ExecuteQueryLogon(
                new[] { OracleAuditOption.SESSION },
                AuditCategory.Logons,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(LogonsAuditObject logonsAuditObject)
        {
            // The object's flags decide which side is required. For example, with FailedLogons
            // false, the failure side is seeded as already satisfied, so only a missing
            // successful-logon audit is reported.
            this.ExecuteQueryLogon(
                new[] { OracleAuditOption.SESSION },
                AuditCategory.Logons,
                logonsAuditObject.SuccessfulLogons,
                logonsAuditObject.FailedLogons);
        }

        /// <inheritdoc/>
        public void Visit(MaterializedViewAuditObject materializedViewAuditObject)
        {
            this.ExecuteQuery(
                new[] { OracleAuditOption.MATERIALIZED_VIEW },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(PrivilegesAuditObject privilegesAuditObject)
        {
            this.ExecuteQuery(
                new[]
                {
                    OracleAuditOption.SELECT_ANY_TABLE,
                    OracleAuditOption.INSERT_ANY_TABLE,
                    OracleAuditOption.DELETE_ANY_TABLE,
                    OracleAuditOption.UPDATE_ANY_TABLE
                },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(ProfilesAuditObject profilesAuditObject)
        {
            this.ExecuteQuery(
                new[] { OracleAuditOption.PROFILE },
                AuditCategory.Configuration,
                true,
                true);
        }

        public void Visit(PluggableDatabaseAuditObject pluggable)
        {
            // On a standby the pluggable database option is not checked at all.
            if (!this.isStandby)
            {
                this.ExecuteQuery(
                    new[] { OracleAuditOption.PLUGGABLE_DATABASE },
                    AuditCategory.Configuration,
                    true,
                    true);
            }
        }

        /// <inheritdoc/>
        public void Visit(RMANAuditObject rmanAuditObject)
        {
            this.isUnknown = true;
        }

        /// <inheritdoc/>
        public void Visit(RolesAuditObject rolesAuditObject)
        {
            this.ExecuteQuery(
                new[] { OracleAuditOption.ROLE },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(SensitiveAuditObject sensitiveAuditObject)
        {
            // The column list drives both the SELECT clause and the QueryTable that reads the
            // rows. Schema and name are escaped because they are spliced into the SQL as literals.
            var settings = ObjectAuditTableWrapper.GetColumns();
            var query = $"SELECT {string.Join(", ", settings)} FROM dba_obj_audit_opts WHERE owner = '{EscapeLiteral(sensitiveAuditObject.SensitiveData.Schema)}' AND object_name = '{EscapeLiteral(sensitiveAuditObject.SensitiveData.Name)}'";

            this.errors.AddRange(this.QuerySensitiveTableAuditSettings(sensitiveAuditObject.SensitiveData, query, settings));
        }

        /// <inheritdoc/>
        public void Visit(SystemAuditObject systemAuditObject)
        {
            this.ExecuteQuery(
                new[]
                {
                    OracleAuditOption.ALTER_SYSTEM,
                    OracleAuditOption.DATABASE_LINK,
                    OracleAuditOption.SYSTEM_AUDIT,
                    OracleAuditOption.SYSTEM_GRANT
                },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(TablesAuditObject tablesAuditObject)
        {
            this.ExecuteQuery(
                new[]
                {
                    OracleAuditOption.INSERT_TABLE,
                    OracleAuditOption.UPDATE_TABLE
                },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(TriggersAuditObject triggersAuditObject)
        {
            this.ExecuteQuery(
                new[] { OracleAuditOption.TRIGGER },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(UsersAuditObject usersAuditObject)
        {
            this.ExecuteQuery(
                new[] { OracleAuditOption.CREATE_USER },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(ViewsAuditObject viewsAuditObject)
        {
            this.ExecuteQuery(
                new[] { OracleAuditOption.VIEW_OPTION },
                AuditCategory.Configuration,
                true,
                true);
        }

        /// <inheritdoc/>
        public void Visit(MandatoryAuditObject mandatoryAuditObject)
        {
        }

        /// <inheritdoc/>
        public void Visit(SysdbaAuditObject sysdbaAuditObject)
        {
        }

        /// <inheritdoc/>
        public bool HasErrors()
        {
            // The list is checked before the flag, but either one alone is enough to report
            // errors.
            if (this.errors.Count > 0)
            {
                return true;
            }

            if (this.isUnknown)
            {
                return true;
            }

            return false;
        }

        /// <inheritdoc/>
        public void ClearErrors()
        {
            // Entries are disposed before the list is cleared. Because GetErrors hands out the
            // list itself, anything a caller enumerated earlier refers to these same, now
            // disposed, objects.
            foreach (var error in this.errors)
            {
                error.Dispose();
            }
            this.errors.Clear();
            this.isUnknown = false;
        }

        /// <inheritdoc/>
        public IEnumerable<AuditSettingsError> GetErrors()
        {
            // Returns the live list, not a snapshot, so later visits or ClearErrors change what
            // the caller sees.
            return this.errors;
        }

        private static string? EscapeLiteral(string? value)
        {
            // Doubling single quotes keeps a name that contains an apostrophe inside its SQL
            // literal. A null value stays null, and interpolation turns it into an empty literal.
            return value?.Replace("'", "''");
        }

        private void ExecuteQuery(string[] auditOptions, AuditCategory category, bool success, bool failure)
        {
            if (this.ignoreToConfigure)
            {
                return;
            }

            // From here on, configuration and logon checks share the same query and evaluation
            // path.
            this.ExecuteQueryLogon(auditOptions, category, success, failure);
        }

        private void ExecuteQueryLogon(string[] auditOptions, AuditCategory category, bool success, bool failure)
        {
            // QueryAuditSettings is a lazy iterator, so the query only runs while this loop
            // enumerates it.
            foreach (var queryError in this.QueryAuditSettings(auditOptions, category, success, failure))
            {
                this.errors.Add(queryError);
            }
        }

        private IEnumerable<AuditSettingsError> QueryAuditSettings(string[] auditOptions, AuditCategory category, bool success, bool failure)
        {
            // Keyed by audit option. Success and Failure become true once that side is either
            // satisfied or not required.
            var settings = new Dictionary<string, AuditSettingValue>();
            // USER_NAME IS NULL keeps only system-wide settings, so auditing that is enabled only
            // for particular users does not satisfy the check. The options are spliced into the IN
            // list as quoted literals, so the returned AUDIT_OPTION matches the keys below.
            var queryResult = this.connector.GetQueryResult($"SELECT AUDIT_OPTION, SUCCESS, FAILURE FROM dba_stmt_audit_opts WHERE AUDIT_OPTION IN ('{string.Join("', '", auditOptions)}') AND USER_NAME IS NULL");

            // Each entry is seeded with the inverse of the requirement, so a side that is not
            // required starts as true and can never cause an error. For example, success=true and
            // failure=false seeds Success=false and Failure=true. ContainsKey guards against the
            // same option being passed twice.
            for (var i = 0; i < auditOptions.Length; i++)
            {
                if (!settings.ContainsKey(auditOptions[i]))
                {
                    settings.Add(auditOptions[i], new AuditSettingValue { Failure = !failure, Success = !success });
                }
            }

            foreach (var row in queryResult)
            {
                // Formatting instead of calling ToString means a null option value becomes an
                // empty string rather than throwing.
                var auditOption = string.Format("{0}", row[0]);
                var auditSuccess = row[1].ToString();
                var auditFailure = row[2].ToString();

                // Rows for options that were not requested are ignored.
                if (settings.ContainsKey(auditOption ?? string.Empty))
                {
                    // The |= means several rows for one option can only turn a side on. Only "A"
                    // and "BY ACCESS" count, so other values such as session-level auditing leave
                    // the side unsatisfied.
                    settings[auditOption].Success |= auditSuccess.Equals("A") || auditSuccess.Equals("BY ACCESS");
                    settings[auditOption].Failure |= auditFailure.Equals("A") || auditFailure.Equals("BY ACCESS");
                }
            }

            // Each option yields at most one error: a combined Success|Failure error when both
            // sides are missing, otherwise one for the missing side. An option absent from the
            // query result keeps its seeded values, so every required side of it is reported.
            foreach (var setting in settings)
            {
                if (!setting.Value.Success && !setting.Value.Failure)
                {
                    yield return AuditSettingsError.CreateErrror(OldAuditSettingsVisitor.GetValue(setting), this.auditType, category, Enums.AuditSettingValue.Success | Enums.AuditSettingValue.Failure, true);
                    continue;
                }

                if (!setting.Value.Success)
                {
                    yield return AuditSettingsError.CreateErrror(OldAuditSettingsVisitor.GetValue(setting), this.auditType, category, Enums.AuditSettingValue.Success, true);
                    continue;
                }

                if (!setting.Value.Failure)
                {
                    yield return AuditSettingsError.CreateErrror(OldAuditSettingsVisitor.GetValue(setting), this.auditType, category, Enums.AuditSettingValue.Failure, true);
                    continue;
                }
            }
        }

        private static string GetValue(KeyValuePair<string, AuditSettingValue> setting)
        {
            // SESSION is reported under the logon name rather than the raw option name.
            if (setting.Key.Equals(OracleAuditOption.SESSION))
            {
                return OracleConstants.Logon;
            }

            return setting.Key;
        }

        /// <summary>
        /// Errors are yielded lazily as rows are read, and each row is checked through the wrapper
        /// overload of QueryAuditSettings.
        /// </summary>
        private IEnumerable<AuditSettingsError> QuerySensitiveTableAuditSettings(SensitiveDataObject sensitiveDataObject, string query, IList<string> options)
        {
            var isEmpty = true;
            var table = new QueryTable(query, options);
            foreach (var row in table.GetRows(this.connector))
            {
                isEmpty = false;
                var wrapper = new ObjectAuditTableWrapper(row);
                foreach (var error in this.QueryAuditSettings(wrapper, sensitiveDataObject))
                {
                    yield return error;
                }
            }

            // No row means the object has no object-level audit options at all. Every required
            // operation is then checked against the "-/-" string, which reports all of the
            // requested sides as missing.
            if (isEmpty)
            {
                // Reads map only to the select operation, while modifications map to delete,
                // insert, update, rename and flashback, as in the per-row path.
                var errors = new List<AuditSettingsError>();
                if (sensitiveDataObject.Reads || sensitiveDataObject.FailedReads)
                {
                    this.CheckErrors(NotAudited, SelectOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Reads, sensitiveDataObject.FailedReads);
                }

                if (sensitiveDataObject.Modifies || sensitiveDataObject.FailedModifies)
                {
                    this.CheckErrors(NotAudited, DeleteOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Modifies, sensitiveDataObject.FailedModifies);
                    this.CheckErrors(NotAudited, InsertOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Modifies, sensitiveDataObject.FailedModifies);
                    this.CheckErrors(NotAudited, UpdateOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Modifies, sensitiveDataObject.FailedModifies);
                    this.CheckErrors(NotAudited, RenameOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Modifies, sensitiveDataObject.FailedModifies);
                    this.CheckErrors(NotAudited, FlashbackOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Modifies, sensitiveDataObject.FailedModifies);
                }
                foreach (var error in errors)
                {
                    yield return error;
                }
            }
        }

        private IEnumerable<AuditSettingsError> QueryAuditSettings(IObjectAuditTableWrapper wrapper, SensitiveDataObject sensitiveDataObject)
        {
            // The list is only created when the object asks for reads or modifications to be
            // audited. With neither flag set, nothing is yielded.
            List<AuditSettingsError>? errors = null;
            if (sensitiveDataObject.Reads || sensitiveDataObject.FailedReads)
            {
                errors = new List<AuditSettingsError>();
                this.CheckErrors(wrapper.Select, SelectOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Reads, sensitiveDataObject.FailedReads);
            }

            if (sensitiveDataObject.Modifies || sensitiveDataObject.FailedModifies)
            {
                errors ??= new List<AuditSettingsError>();
                this.CheckErrors(wrapper.Delete, DeleteOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Modifies, sensitiveDataObject.FailedModifies);
                this.CheckErrors(wrapper.Insert, InsertOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Modifies, sensitiveDataObject.FailedModifies);
                this.CheckErrors(wrapper.Update, UpdateOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Modifies, sensitiveDataObject.FailedModifies);
                this.CheckErrors(wrapper.Rename, RenameOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Modifies, sensitiveDataObject.FailedModifies);
                this.CheckErrors(wrapper.Flashback, FlashbackOperation, errors, sensitiveDataObject.Schema, sensitiveDataObject.Name, sensitiveDataObject.Modifies, sensitiveDataObject.FailedModifies);
            }

            if (errors != null)
            {
                foreach (var error in errors)
                {
                    yield return error;
                }
            }
        }

        /// <summary>
        /// The audit string is expected to be three characters, with position 0 for successful
        /// access and position 2 for failed access, where '-' means not audited. For example, "A/-"
        /// with both flags required passes the first test and yields only a Failure error.
        /// </summary>
        private void CheckErrors(string audit, string @object, ICollection<AuditSettingsError> errors, string schema, string name, bool success, bool failure)
        {
            // When both sides are required, a string of the wrong length or the not-audited marker
            // yields one combined error, and the method returns early so no separate per-side
            // errors are added.
            if (success && failure && (audit.Length != 3 || NotAudited == audit))
            {
                errors.Add(AuditSettingsError.CreateErrror(@object + "@" + schema + "." + name, this.auditType, AuditCategory.SensitiveData, Enums.AuditSettingValue.Success | Enums.AuditSettingValue.Failure, true));
                return;
            }

            // The success and failure checks are independent, so one call can add two separate
            // errors when both are required but only one is set.
            if (success && audit[0] == '-')
            {
                errors.Add(AuditSettingsError.CreateErrror(@object + "@" + schema + "." + name, this.auditType, AuditCategory.SensitiveData, Enums.AuditSettingValue.Success, true));
            }

            if (failure && audit[2] == '-')
            {
                errors.Add(AuditSettingsError.CreateErrror(@object + "@" + schema + "." + name, this.auditType, AuditCategory.SensitiveData, Enums.AuditSettingValue.Failure, true));
            }
        }
    }
}
