// Part of FSCRLib, missing from the tree and written from its caller (092 ChangeReporterProvider):
// the file-server change reporter's collection runs (sessions) and the report comparing two of them.
// They are the change reporters' ones that ADCRLib holds (a session is an XML file, the report an HTML
// page); the provider prunes the runs older than its retention with DeleteOldSessions.
using System;
using System.Collections.Generic;
using sessioninterfaces;

namespace FSCRLib
{
    public class CollectionSession : ADCRLib.coll_sess, IChangeReporterSessionProvider
    {
        private string storageDataPath;

        public new void Initialize(string storageDataPath, string managedObjectName, eSessionProvider provider)
        {
            this.storageDataPath = storageDataPath;
            base.Initialize(storageDataPath, managedObjectName, provider);
        }

        /// <summary>Deletes the sessions read by Initialize that were generated before the cutoff.</summary>
        public void DeleteOldSessions(string managedObjectName, DateTime cutoff)
        {
            foreach (IChangeReporterSession session in new List<IChangeReporterSession>(Sessions))
            {
                if (session.DateTimeGenerated < cutoff)
                    DeleteSession(storageDataPath, managedObjectName, session);
            }
        }
    }

    public class ReportCreator : ADCRLib.report_create
    {
    }

    /// <summary>The options the quick report hands to the report runner.</summary>
    public class ReportViewerInnerData
    {
        public ReportType ReportType { get; set; }
        public EmailReportDisposition ReportFormat { get; set; }
    }
}
