// Written from its callers (DatabaseSessionHandler.UploadSession, SitImporter.Import): the type was
// lost from this assembly. One state-in-time session to import: its time, whether it is the zero
// (latest) session, and the analysed snapshot of each scope by scope name.
using System;
using System.Collections.Generic;
using Ellavan.Vma.SitProcessing.Snapshot;

namespace Ellavan.Vma.SitProcessing.Database
{
    public class SitSession
    {
        public DateTime SessionDateTime { get; set; }

        public bool IsZeroSession { get; set; }

        public Dictionary<string, SitObjectsAnalyzer> Items { get; } = new Dictionary<string, SitObjectsAnalyzer>();
    }
}
