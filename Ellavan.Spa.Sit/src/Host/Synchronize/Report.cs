/*
 * Collects item identifiers for a synchronize task and renders them as text: callers fill the item
 * lists, check IsDescriptionAvailable, then call GetDescription, which prints a heading and one
 * tab-indented line per item for each non-empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Logging;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.Spa.Sit.Host.Synchronize
{
    internal class Report : TaskReport
    {
        /// <summary>
        /// All four lists start empty and the properties have no setters, so callers add to these
        /// instances rather than replacing them.
        /// </summary>
        public Report()
        {
            AllItems = new List<Guid>();
            AddedItems = new List<Guid>();
            RemovedItems = new List<Guid>();
            ValidatedItems = new List<Guid>();
        }

        public List<Guid> AllItems { get; }
        public List<Guid> AddedItems { get; }
        public List<Guid> RemovedItems { get; }
        public List<Guid> ValidatedItems { get; }

        /// <summary>
        /// Only added or removed items make a description available, so a report with validated
        /// items alone returns false here.
        /// </summary>
        public override bool IsDescriptionAvailable => AddedItems.Count > 0 || RemovedItems.Count > 0;

        public override string GetDescription()
        {
            StringBuilder sb = new StringBuilder();

            // Each section is skipped when its list is empty, so a report with no items gives an
            // empty string.
            if (AddedItems.Count > 0)
            {
                sb.Append(LogMessageConsts.GroupMembersReportAddedItems)
                    .Append(':').AppendLine()
                    .AppendLines(AddedItems, item => $"	{item}");
            }

            if (RemovedItems.Count > 0)
            {
                sb.Append(LogMessageConsts.GroupMembersReportRemovedItems)
                    .Append(':').AppendLine()
                    .AppendLines(RemovedItems, item => $"	{item}");
            }

            if (ValidatedItems.Count > 0)
            {
                sb.Append(LogMessageConsts.GroupMembersReportValidatedItems)
                    .Append(':').AppendLine()
                    .AppendLines(ValidatedItems, item => $"	{item}");
            }

            return sb.ToString();
        }
    }
}

namespace Ellavan.Spa.Sit.Host.Synchronize
{
    /// <summary>
    /// Written from its one user, Report.GetDescription: the headings of the report's item lists.
    /// </summary>
    internal static class LogMessageConsts
    {
        public const string GroupMembersReportAddedItems = "Added items";
        public const string GroupMembersReportRemovedItems = "Removed items";
        public const string GroupMembersReportValidatedItems = "Validated items";
    }
}
