/*
 * Collects the keys of the sessions that the cleanup task deleted and builds a text description
 * from them, with each key formatted by ToString and indented by two spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.Spa.Common.Sit.Task.Container.ClearRemoteStorage
{
    internal class Report : TaskReport
    {
        readonly List<DateTime> removedSessions;

        public Report()
        {
            removedSessions = new List<DateTime>();
        }

        public List<DateTime> RemovedSessions => removedSessions;

        /// <summary>
        /// If nothing was deleted, no description is offered, so a run with nothing to remove adds
        /// no text.
        /// </summary>
        public override bool IsDescriptionAvailable => RemovedSessions.Count > 0;

        public override string GetDescription()
        {
            return new StringBuilder("Old sessions were deleted: ").Append(':').AppendLine()
                .AppendLines(RemovedSessions.Select(item => @"  " + item.ToString())).ToString();
        }
    }
}
