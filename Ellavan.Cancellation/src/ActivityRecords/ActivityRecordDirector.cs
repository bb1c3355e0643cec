/*
 * Turns audit table rows into ActivityRecords for one server instance. The constructor builds a
 * lookup from audit type and action code to the builder of the audit object that declares them.
 * For each row, CreateRecord picks the matching builder (or an undefined fallback), hands it the
 * row, asks whether the row must be skipped, and otherwise reads every record field from the
 * builder. Builders are shared across rows and action codes, so each call must set Row before
 * calling any getter.
 */
using System;
using System.Collections.Generic;
using NLog;
using Ellavan.Cancellation.Oracle.Enums;
using Ellavan.Cancellation.Oracle.Knowledge;
using Ellavan.Cancellation.Oracle.Wrappers;

namespace Ellavan.Cancellation.ActivityRecords
{
    internal class ActivityRecordDirector
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Object path reported by the fallback builder for rows with an unknown type and action
        /// pair.
        /// </summary>
        internal const string NotAvailable = "Not available";
        private readonly string _instanceName;
        /// <summary>
        /// Outer key is the audit type and inner key is the action code; one builder instance
        /// serves every action code of its audit object.
        /// </summary>
        private Dictionary<AuditTypes, Dictionary<int, ActivityRecordsBuilder>> _auditTypeActionBuilders;

        /// <summary>
        /// Holds the builder chosen by the latest CreateRecord call; each call replaces it.
        /// </summary>
        private ActivityRecordsBuilder _builder;

        internal ActivityRecordDirector(string instanceName, IEnumerable<OracleAuditObject> foundAuditObjects)
        {
            _instanceName = instanceName;
            InitAuditOjectBuilderActions(foundAuditObjects);
        }

        private void InitAuditOjectBuilderActions(IEnumerable<OracleAuditObject> oracleAuditObjects)
        {
            OracleAuditObject auditObject;
            _auditTypeActionBuilders = new Dictionary<AuditTypes, Dictionary<int, ActivityRecordsBuilder>>();
            foreach (var oracleAuditObject in oracleAuditObjects)
            {
                auditObject = oracleAuditObject;
                // When audit objects share a type, the later ones add only action codes that are
                // not yet present, so the first object wins. Example: A with actions {1,2} and B
                // with actions {2,3} give 1→A, 2→A, 3→B.
                if (!_auditTypeActionBuilders.ContainsKey(auditObject.GetAuditType()))
                    _auditTypeActionBuilders.Add(auditObject.GetAuditType(),
                        CreateAuditActionsBuilder(auditObject));
                else
                {
                    var dictionary = CreateAuditActionsBuilder(auditObject);
                    foreach (var kvp in dictionary)
                    {
                        if (!_auditTypeActionBuilders[auditObject.GetAuditType()].ContainsKey(kvp.Key))
                        {
                            _auditTypeActionBuilders[auditObject.GetAuditType()].Add(kvp.Key, kvp.Value);
                        }
                    }
                }
            }
        }

        private static Dictionary<int, ActivityRecordsBuilder> CreateAuditActionsBuilder(OracleAuditObject obj)
        {
            var resultDictionary = new Dictionary<int, ActivityRecordsBuilder>();
            var builder = obj.GetRecordsBuilder();
            // Dictionary.Add throws if GetActions yields the same code twice for one object.
            foreach (var item in obj.GetActions())
                resultDictionary.Add(item, builder);

            return resultDictionary;
        }

        internal ActivityRecord CreateRecord(IAuditTableRowWrapper dataContainer)
        {
            _builder = InitActivityRecordBuilder(dataContainer);
            // The builder may be shared, so it must get this row before IsMustBeSkipped and the
            // getters read from it.
            _builder.Row = dataContainer;

            if (!_builder.IsMustBeSkipped())
                return new ActivityRecord
                {
                    InstanceName = _instanceName,
                    ActionType = _builder.GetActionType(),
                    ChangeOwner = dataContainer.OsUser.TrimStart('\\'),
                    SourceWorkstation = dataContainer.Host,
                    Time = dataContainer.Time,
                    PropertiesAsDetails = _builder.GetPropertiesAsDetails(),
                    Properties = _builder.GetProperties(),
                    ObjectPath = _builder.GetObjectPath(),
                    ObjectType = _builder.GetObjectType(),
                    Details = _builder.GetDetails()
                };

            // A skipped record keeps only its Time; callers must check Skip before using its
            // collections.
            return new ActivityRecord
            {
                Skip = true,
                Time = dataContainer.Time
            };
        }

        /// <summary>
        /// The record must be a non-skipped one, because a skipped record has no
        /// PropertiesAsDetails collection.
        /// </summary>
        internal static void AddReason(ActivityRecord record, string reason)
        {
            record.PropertiesAsDetails.Add("Reason", reason);
        }

        private ActivityRecordsBuilder InitActivityRecordBuilder(IAuditTableRowWrapper dataContainer)
        {
            // Any integer AuditType can be cast to the enum. Values with no entry simply miss the
            // lookup, as do action codes with no entry under that type.
            if (_auditTypeActionBuilders.ContainsKey((AuditTypes) dataContainer.AuditType) &&
                _auditTypeActionBuilders[(AuditTypes) dataContainer.AuditType].ContainsKey(dataContainer.Action))
                return _auditTypeActionBuilders[(AuditTypes) dataContainer.AuditType][dataContainer.Action];

            // In the interpolated string, the doubled braces become literal {0} and {1}, which
            // string.Format then fills. For example, AuditType 5 and Action 3 give "Unexpected
            // pair of AuditType=5 and Action=3" followed by a newline.
            _logger.Error(string.Format($"Unexpected pair of AuditType={{0}} and Action={{1}}{Environment.NewLine}",
                dataContainer.AuditType, dataContainer.Action));

            // A new fallback is created for each unknown row, so a record can still be built from
            // it.
            return new UndefinedActivityRecordsBuilder();
        }

        /// <summary>
        /// Fallback builder that ignores the row. It reports ActionType.Undefined,
        /// ObjectType.NotAvailable and the NotAvailable path, and returns fresh empty collections.
        /// </summary>
        private sealed class UndefinedActivityRecordsBuilder : ActivityRecordsBuilder
        {
            internal override ActionType GetActionType()
            {
                return ActionType.Undefined;
            }

            internal override ObjectType GetObjectType()
            {
                return ObjectType.NotAvailable;
            }

            internal override IDictionary<string, string> GetProperties()
            {
                return new Dictionary<string, string>();
            }

            internal override string GetObjectPath()
            {
                return NotAvailable;
            }

            internal override IDictionary<string, KeyValuePair<string, string>> GetDetails()
            {
                return new Dictionary<string, KeyValuePair<string, string>>();
            }

            internal override IDictionary<string, string> GetPropertiesAsDetails()
            {
                return new Dictionary<string, string>();
            }
        }
    }
}
