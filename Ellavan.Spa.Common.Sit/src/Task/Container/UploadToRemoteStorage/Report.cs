/*
 * Collects the session timestamps that the upload task has moved to remote storage, and turns them
 * into a readable summary. The task appends to the list through the property, and a description is
 * offered only once at least one entry exists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Ellavan.Spa.Common.Sit.Task.Container.UploadToRemoteStorage
{
    #region Report

    internal class Report : TaskReport
    {
        #region Data

        private readonly List<DateTime> uploadedHistoricalSessions;

        #endregion

        #region Ctor

        public Report()
        {
            uploadedHistoricalSessions = new List<DateTime>();
        }

        #endregion

        #region Properties

        public List<DateTime> UploadedHistoricalSessions => uploadedHistoricalSessions;

        #endregion

        #region TaskReport implementation

        public override bool IsDescriptionAvailable => UploadedHistoricalSessions.Count > 0;

        public override string GetDescription()
        {
            // Builds a header line and then one "Session: " line for each recorded timestamp, in
            // the order the timestamps were added.
            return new StringBuilder("Following historical sessions have been downloaded")
                .Append(':')
                .AppendLine()
                .AppendLines(UploadedHistoricalSessions, x => "Session: " + x.ToString())
                .ToString();
        }

        #endregion
    }

    #endregion
}
