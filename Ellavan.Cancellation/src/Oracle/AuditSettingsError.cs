// Lost class of Ellavan.Cancellation, written from its callers: one audit setting of the server that the
// collection needs and that is missing. Program writes each one as a node into the settings-errors file.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Cancellation.Oracle.Enums;

namespace Ellavan.Cancellation.Oracle
{
    internal class AuditSettingsError : IDisposable
    {
        private IACNode node;

        protected AuditSettingsError(AuditType auditType, IEnumerable<AuditCategory> categories, AuditSettingValue missingValue, bool isError)
        {
            AuditType = auditType;
            Categories = categories.ToArray();
            MissingValue = missingValue;
            IsError = isError;
        }

        internal AuditType AuditType { get; }

        internal AuditCategory[] Categories { get; }

        /// <summary>The outcomes (success, failure) that are not audited.</summary>
        internal AuditSettingValue MissingValue { get; }

        /// <summary>False for a warning the collection can live with.</summary>
        internal bool IsError { get; }

        internal string SettingName { get; set; }

        internal string SettingValue { get; set; }

        internal string SurroundedKeyword { get; set; }

        internal bool IsDefault { get; set; }

        internal static AuditSettingsError CreateErrror(string settingName, AuditType auditType, AuditCategory category, AuditSettingValue missingValue, bool isError)
        {
            return new AuditSettingsError(auditType, new[] { category }, missingValue, isError) { SettingName = settingName };
        }

        /// <summary>Names the object the setting is missing on: "SELECT" becomes "SELECT@SCOTT.EMP".</summary>
        internal void AppendObjectNameToSettingName(string objectName)
        {
            SettingName = SettingName + "@" + objectName;
        }

        /// <summary>The error as a node; the error owns it and releases it on Dispose.</summary>
        internal IACNode GetNode()
        {
            if (node == null)
            {
                node = ACNodeFactory.CreateNode("AuditSettingsError");
                node.SetAttribute("SettingName", SettingName ?? string.Empty);
                node.SetAttribute("AuditType", AuditType.ToString());
                node.SetAttribute("Categories", Categories.Select(c => c.ToString()).ToArray());
                node.SetAttribute("MissingValue", MissingValue.ToString());
                node.SetAttribute("IsError", IsError);
                node.SetAttribute("IsDefault", IsDefault);
                if (SettingValue != null) node.SetAttribute("SettingValue", SettingValue);
                if (SurroundedKeyword != null) node.SetAttribute("SurroundedKeyword", SurroundedKeyword);
            }
            return node;
        }

        public void Dispose()
        {
            ((IDisposable)node)?.Dispose();
            node = null;
        }
    }
}
