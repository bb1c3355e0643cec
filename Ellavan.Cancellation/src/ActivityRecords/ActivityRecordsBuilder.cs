// Lost base class of Ellavan.Cancellation, written from its 22 subclasses (Oracle/Builders and
// ActivityRecordDirector): it holds the audit row being turned into an activity record and gives the
// record's defaults, which the subclasses extend.
using System.Collections.Generic;
using Ellavan.Cancellation.Oracle.Wrappers;

namespace Ellavan.Cancellation.ActivityRecords
{
    using Column = Ellavan.AuditCore.Tools.DBTools.Oracle.AuditTable.Column;

    internal abstract class ActivityRecordsBuilder
    {
        protected readonly string Instance;
        protected readonly string ContainerNameValue;
        protected readonly bool IsCluster;

        protected ActivityRecordsBuilder()
        {
        }

        protected ActivityRecordsBuilder(string instance, string containerName, bool isCluster)
        {
            Instance = instance;
            ContainerNameValue = containerName;
            IsCluster = isCluster;
        }

        /// <summary>The row the getters read; the director sets it before each record.</summary>
        internal virtual IAuditTableRowWrapper Row { get; set; }

        internal virtual bool IsMustBeSkipped()
        {
            return false;
        }

        internal abstract ActionType GetActionType();

        internal abstract ObjectType GetObjectType();

        /// <summary>The audited object as schema.name; "Not available" when the row names no object.</summary>
        internal virtual string GetObjectPath()
        {
            if (string.IsNullOrEmpty(Row.Name))
            {
                return ActivityRecordDirector.NotAvailable;
            }
            return string.IsNullOrEmpty(Row.Schema) ? Row.Name : Row.Schema + "." + Row.Name;
        }

        /// <summary>Where the row came from: audit source, session, SCN, database id and audit policies.</summary>
        internal virtual IDictionary<string, string> GetProperties()
        {
            var properties = new Dictionary<string, string>();
            AddPropertieIfNotEmpty(Row.AuditSource, Column.AuditSource, properties);
            AddPropertieIfNotEmpty(Row.SessionId.ToString(), Column.SessionId, properties);
            AddPropertieIfNotEmpty(Row.SCN, Column.Scn, properties);
            AddPropertieIfNotEmpty(Row.DbId, Column.DbId, properties);
            AddPropertieIfNotEmpty(Row.UnifiedPolicies, Column.UnifiedPolicies, properties);
            AddPropertieIfNotEmpty(Row.FgaPolicies, Column.FgaPolicies, properties);
            return properties;
        }

        /// <summary>What the row tells of the change itself: statement, database user, client and privileges.</summary>
        internal virtual IDictionary<string, string> GetPropertiesAsDetails()
        {
            var properties = new Dictionary<string, string>();
            AddPropertieIfNotEmpty(Row.SqlText, Column.SqlText, properties);
            AddPropertieIfNotEmpty(Row.User, Column.DbUser, properties);
            AddPropertieIfNotEmpty(Row.ProxyUser, Column.ProxyUser, properties);
            AddPropertieIfNotEmpty(Row.ClientProgram, Column.ClientProgram, properties);
            AddPropertieIfNotEmpty(Row.ClientId, Column.ClientId, properties);
            AddPropertieIfNotEmpty(Row.DbHostName, Column.DbHostName, properties);
            AddPropertieIfNotEmpty(Row.PrivUsed, Column.PrivilegeUsed, properties);
            AddPropertieIfNotEmpty(Row.SystemPrivileges, Column.SystemPrivileges, properties);
            AddPropertieIfNotEmpty(Row.TargetUser, Column.TargetUser, properties);
            AddPropertieIfNotEmpty(Row.CommentText, Column.CommentText, properties);
            return properties;
        }

        /// <summary>Before/after pairs; the builders that rename add theirs.</summary>
        internal virtual IDictionary<string, KeyValuePair<string, string>> GetDetails()
        {
            return new Dictionary<string, KeyValuePair<string, string>>();
        }

        protected static void AddPropertieIfNotEmpty(string value, string name, IDictionary<string, string> properties)
        {
            if (!string.IsNullOrEmpty(value))
            {
                properties[name] = value;
            }
        }

        protected static string NotAvailableIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? ActivityRecordDirector.NotAvailable : value;
        }
    }
}
