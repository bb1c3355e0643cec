/*
 * Reads a folder of GPO backups and writes them into the session database in batches.
 * SnapshotToDatabase lists the backups through GPChangeBuilder and skips those on the native-GPO
 * omit list or outside an optional GUID filter. It converts each remaining backup with PolicyToDB
 * and hands batches to BulkCopyManagerGPO. RemoveGPOs deletes chosen GPOs from the zero session.
 * One PolicyToDB instance is shared by all calls, and each SnapshotToDatabase resets its session
 * date.
 */
using Ellavan.ADA.Common;
using static Ellavan.ADA.Common.ADChangeBuilder;
using Ellavan.ADA.Common.EllavanLists;
using static Ellavan.ADA.Common.PropertyNamesProcessor;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy.DBReporting
{
    public class SnapshotProcessorGPO
    {
        private DateTime? _dtSession;
        /// <summary>
        /// Batch size: objects are saved whenever 100 have accumulated, e.g. 250 converted GPOs are
        /// saved as 100, 100 and then 50 after the loop.
        /// </summary>
        private int uploadPortion = 100;
        private string domainName = "";
        private BulkCopyManagerGPO _bulkCopyManager;
        private PolicyToDB gpo2DB;
        private GPChangeBuilder gpcb;
        /// <summary>
        /// Filled lazily on first check from the OmitNativeGPO list file; if the loaded table is
        /// empty it is reloaded on the next check.
        /// </summary>
        private Hashtable _omitNativeGPOsHash;
        private readonly ICancellationToken cancellationToken;

        public SnapshotProcessorGPO(string domainName, BulkCopyManagerGPO bulkCopyManager, ICancellationToken cancellationToken = null)
        {
            this.domainName = domainName;
            this._bulkCopyManager = bulkCopyManager;
            this.cancellationToken = cancellationToken;
            this.gpcb = new GPChangeBuilder(domainName);
            this.gpo2DB = new PolicyToDB(domainName, this.gpcb);
        }

        #region properties

        /// <summary>
        /// When set, overrides the session date otherwise derived from the snapshot path.
        /// </summary>
        public DateTime? DateTimeSession { get { return this._dtSession; } set { _dtSession = value; } }

        #endregion

        #region public commands

        /// <summary>
        /// Sync function
        /// </summary>
        /// <param name="sFileName"></param>
        /// <param name="currentSession"></param>
        public void SnapshotToDatabase(string sFileName, bool currentSession)
        {
            SnapshotToDatabase(sFileName, currentSession, null);
        }


        /// <summary>
        /// Sync function
        /// </summary>
        /// <param name="sPath"></param>
        /// <param name="currentSession"></param>
        /// <param name="gpoGuidLis"></param>
        public void SnapshotToDatabase(string sPath, bool currentSession, List<string> gpoGuidLis)
        {
            // A null gpoGuidLis uploads every backup not on the omit list; if sPath is not an
            // existing directory nothing is saved.
            List<IConfRepGPOObject> arrCurrentSnapshot = new List<IConfRepGPOObject>();
            if (System.IO.Directory.Exists(sPath))
            {
                DateTime dt = AD_Utils.ParseDateTime(sPath, string.Empty);
                // The explicit DateTimeSession wins over the date AD_Utils.ParseDateTime derives
                // from the path, and is pushed into the shared PolicyToDB before any GPO is
                // converted.
                this.gpo2DB.dtSession = this.DateTimeSession ?? dt;
                System.Diagnostics.Trace.TraceInformation("--- Starting data processing");
                ArrayList arrGPOs = gpcb.GetGPOs(sPath);
                int processedCount = 0;
                foreach (BACKUPEDGPO uploadingGPO in arrGPOs)
                {
                    // Cancellation is checked before each GPO, so a stop request leaves batches
                    // saved earlier in place.
                    cancellationToken?.ThrowIfCancellationRequested();
                    if (IsGPOInWildcards(uploadingGPO))
                    {
                        continue;
                    }
                    if (gpoGuidLis != null && !IsGuidListContainsGpoGuid(gpoGuidLis, uploadingGPO.m_strGUID))
                    {
                        continue;
                    }
                    // Counts GPOs that passed both filters, including ones whose parse returned
                    // null, so it can exceed the number of saved objects.
                    processedCount += 1;
                    IConfRepGPOObject snapshotGPODetails = gpo2DB.GetGPOObject(uploadingGPO);
                    if (snapshotGPODetails != null)
                    {
                        arrCurrentSnapshot.Add(snapshotGPODetails);
                        // Setting the flag after Add still affects the stored object, since the
                        // list holds the same reference.
                        snapshotGPODetails.Session.ZeroSession = currentSession;
                    }
                    if (arrCurrentSnapshot.Count >= this.uploadPortion)
                    {
                        System.Diagnostics.Trace.TraceInformation("--- Saving {0} objects to DB. Processed {1}.", arrCurrentSnapshot.Count.ToString(), processedCount.ToString());                        
                        // The list is cleared after each save and AD_Utils.Perform_GC is called,
                        // so at most about one batch of parsed GPOs is held at once.
                        _bulkCopyManager.SaveSnapshotToDatabase(arrCurrentSnapshot, cancellationToken);
                        arrCurrentSnapshot.Clear();
                        AD_Utils.Perform_GC();
                    }
                }
                if (arrCurrentSnapshot.Count >= 0)
                {
                    System.Diagnostics.Trace.TraceInformation("--- Saving {0} objects to DB. Processed {1}.", arrCurrentSnapshot.Count.ToString(), processedCount.ToString());
                    _bulkCopyManager.SaveSnapshotToDatabase(arrCurrentSnapshot, null);
                    arrCurrentSnapshot.Clear();
                    AD_Utils.Perform_GC();
                }
            }
        }

        #endregion public commands

        #region delete objects

        public void RemoveGPOs(string containerName, string itemName, List<string> gpoGuidLis)
        {
            // The zero-session id is looked up once for the container under the Group Policy
            // product type and reused for every deletion.
            int zeroSessionId = this._bulkCopyManager.GetZeroSessionId(containerName, (int)ProductType.ptGroupPolicy);
            
            // Parsing to Guid before Distinct collapses entries that differ only in case or
            // format, so each GPO is deleted once; every string must be a valid GUID or the Guid
            // constructor throws.
            foreach (var guid in gpoGuidLis.Select(x => new Guid(x)).Distinct())
            {
                this._bulkCopyManager.DeleteGPOObject(zeroSessionId, itemName, guid.ToString(Constants.XmlSerializableString).ToUpper());
            }
        }

        #endregion delete objects

        #region private methods

        private bool IsGPOInWildcards(BACKUPEDGPO gpo)
        {
            if ((this._omitNativeGPOsHash == null) || (this._omitNativeGPOsHash.Count == 0))
            {
                this._omitNativeGPOsHash = new Hashtable();
                PropertyNamesProcessor.OmitElementsToHash(PropertyNamesProcessor.GetFilePathByExecModule(EllaVanListNames.ListName[UserListNames.OmitNativeGPO], this.domainName), this._omitNativeGPOsHash);
            }
            return GPChangeBuilder.IsGPOInWildcards(gpo.m_strDisplayName, this._omitNativeGPOsHash);
        }

        private bool IsGuidListContainsGpoGuid(List<string> gpoGuidList, string gpoGuid)
        {
            // Comparing parsed GUIDs makes the match independent of letter case and format; an
            // invalid string in either argument makes new Guid throw a FormatException.
            var guid = new Guid(gpoGuid);
            return gpoGuidList.Any(x => new Guid(x).Equals(guid));
        }

        #endregion private methods
    }
}
