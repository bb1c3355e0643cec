/*
 * Decides whether a task name belongs to a known set by two case-insensitive tests. First it
 * checks for a prefix match against names built from resource prefixes, then for an exact match
 * against two legacy names. The static constructor loads both resource lists once. Each instance
 * then formats every prefix through TaskNameFormat into its own list, so the format string is read
 * when an instance is created.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.SetupOperations.Metadata;

namespace Ellavan.ADA.SetupOperations.Renvatia
{
    public class TaskNameChecker
    {
        private readonly IEnumerable<string> _taskNames;

        private static readonly IEnumerable<string> _startsWith;
        private static readonly IEnumerable<string> _equal;

        public TaskNameChecker()
        {
            _taskNames = GetTaskNames();
        }
        static TaskNameChecker()
        {
            _equal = new List<string>
            {
                LocalizedStrings.GetLegacyTaskNameOne(),
                LocalizedStrings.GetLegacyTaskNameTwo()
            };
            _startsWith = new List<string>
            {
                CommonResources.ActiveDirectory_id,
                CommonResources.SQLA_id,
                CommonResources.VMA_id,
                CommonResources.WSA_id,
                CommonResources.FSA_id
            };
        }

        private static List<string> GetTaskNames()
        {
            string prefix = null;

            var taskNames = new List<string>();
            foreach (var prefixItem in _startsWith)
            {
                prefix = prefixItem;
                // For example, with a format of "{0}-job" and a prefix "AB", the stored entry is
                // "AB-job", which CheckName then accepts for "ab-JOB 2".
                taskNames.Add(string.Format(LocalizedStrings.GetTaskNameFormat(), prefix));
            }
            return taskNames;
        }

        /// <summary>
        /// Returns true on the first hit and logs it; a null taskName throws on the first
        /// comparison.
        /// </summary>
        public bool CheckName(string taskName)
        {
            string startsWith = null;

            foreach (var startsWithItem in _taskNames)
            {
                startsWith = startsWithItem;

                if (taskName.StartsWith(startsWith, StringComparison.OrdinalIgnoreCase))
                {
                    Trace.TraceInformation("Task: " + taskName + " Matched by name");
                    return true;
                }
            }
            foreach (var equalItem in _equal)
            {
                string equal = equalItem;
                if (taskName.Equals(equal, StringComparison.OrdinalIgnoreCase))
                {
                    Trace.TraceInformation("Task: " + taskName + " Matched by name");
                    return true;
                }
            }
            return false;
        }
    }
}
