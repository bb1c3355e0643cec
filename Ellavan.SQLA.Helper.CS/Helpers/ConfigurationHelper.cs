// Part of Ellavan.SQLA.Helper.CS, missing from the tree and written from its callers (173 SqlaServiceHost:
// SitWindowsService hands CheckSqlaSitItemTypes to the state-in-time manager, StatusPublisher asks for a
// container's folder and writes its task state under TaskMonitorIds.TaskProcessing).
using System;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Helper.CS.Configuration;

namespace Ellavan.SQLA.Helper.CS.Helpers
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Whether a scope item node's type is one the SQL Server state-in-time service collects: the
        /// item types of 149's ItemType (Server, AvailabilityGroup), by name.
        /// </summary>
        public static bool CheckSqlaSitItemTypes(string itemType)
        {
            ItemType parsed;
            return !string.IsNullOrEmpty(itemType) && Enum.TryParse(itemType, true, out parsed) && Enum.IsDefined(typeof(ItemType), parsed);
        }

        /// <summary>The folder of one managed object (container) under the short-term archive.</summary>
        public static string GetCommonPath(ShortTermArchive settings, string moId)
        {
            return System.IO.Path.Combine(settings.Path, moId);
        }
    }

    /// <summary>The ids the collection state file keeps task states under.</summary>
    public static class TaskMonitorIds
    {
        public const string TaskProcessing = "TaskProcessing";
    }
}
