/*
 * Never requests per-site-collection switching. Each lifecycle hook only flushes the
 * BulkDataManager, so buffered data is written at the start, after the shared scope objects, on
 * any switch call and at the end. Progress logging and error handling are inherited from the base
 * class. Error handling swallows only SqlException.
 */
using Ellavan.Common.SitLib.Upload.DataBase;
using Ellavan.Common.SitLib.Upload.Importer.Common;
using Ellavan.Common.SitLib.Utils;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.Importer.Farm
{
    public class FullImportStateSwitcher : ImportStateSwitcher
    {
        public FullImportStateSwitcher(string mpItemName, ITraceLogger trace)
            : base(mpItemName, trace)
        {
        }
        public override void Init(BulkDataManager bdm)
        {
            bdm.Flush();
        }
        public override void OnSharedScopeObjectsImport(BulkDataManager bdm)
        {
            bdm.Flush();
        }
        public override void OnScObjectSwitch(BulkDataManager bdm, ICollection<string> objectGroupName)
        {
            bdm.Flush();
        }
        /// <summary>
        /// Always returns false, whatever the group names or counts, so this switcher never asks
        /// for a state switch.
        /// </summary>
        public override bool IsScObjectsSwitchRequired(ICollection<string> objectGroupName, int fullScCount, int objectCount)
        {
            return false;
        }
        public override void End(BulkDataManager bdm, ICollection<string> actualScList)
        {
            bdm.Flush();
        }
        public override bool UseAclAnchors
        {
            // ACL anchors are always disabled for this import mode.
            get { return false; }
        }
    }
}
