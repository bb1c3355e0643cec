/*
 * Turns one backed-up GPO into the object model that the database upload stores. GetGPOObject
 * parses the backup's gpreport.xml into a GPOStruct. It then copies the GPO's identity, the
 * session date, the item name, and each folder's headers and settings into fixed ten-slot fields,
 * dropping settings that match the domain's Group Policy omit list. The session date comes from
 * the constructor or the dtSession setter; if neither sets it, objects carry DateTime.MinValue.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.DBReporting;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.GroupPolicy.ObjectParsing;
using Ellavan.Common.StateInTimeUpload;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy.DBReporting
{

    public class PolicyToDB
    {
        /// <summary>
        /// Loaded once per instance from the domain's lists and consulted for every setting in
        /// GetGPOObject.
        /// </summary>
        IOmitContainer _omitContainer;
        DateTime _dtSession;
        string domainName;
        bool UseOldVersionParseAlgorithm;
        readonly string itemType;

        #region Constructors

        public PolicyToDB(string domainName, GPChangeBuilder gpcb, string itemType = null)
        {
            this.domainName = domainName;
            _dtSession = DateTime.MinValue;
            UseOldVersionParseAlgorithm = gpcb.UseOldVersionParseAlgorithm;
            this.itemType = itemType;
            _omitContainer = new ListContainersLoader(domainName).GroupPolicyOmitContainer();
        }

        /// <summary>
        /// Chains to the first constructor, so itemType stays null and the omit container is loaded
        /// there, then replaces the MinValue session date.
        /// </summary>
        public PolicyToDB(string domainName, GPChangeBuilder gpcb, DateTime dtSession)
            : this(domainName, gpcb)
        {
            _dtSession = dtSession;
        }

        #endregion

        #region Public methods

        public IConfRepGPOObject GetGPOObject(BACKUPEDGPO backupedGPO)
        {
            GPOStruct gpoCont = null;
            // A parse failure is logged with the file path and exception and not rethrown, leaving
            // gpoCont null so the method returns null for this GPO.
            try
            {
                GPOStruct gpoObj =
                    ParseGPO.GetGPOStruct(
                        backupedGPO.m_strBackupDir + "\\DomainSysvol\\GPO\\" + "gpreport.xml",
                        backupedGPO.m_strDisplayName,
                        UseOldVersionParseAlgorithm,
                        domainName);
                gpoCont = gpoObj;
            }
            catch (Exception e)
            {
                string error = "Caught Exception: " + backupedGPO.m_strBackupDir + "\\DomainSysvol\\GPO\\" + "gpreport.xml/**/" + e.ToString();
                Trace.TraceError(error);
            }

            IConfRepGPOObject snapshotGPODetails = null;
            if (gpoCont != null)
            {
                snapshotGPODetails = new ConfRepGPOObject();
                // Identity prefers the ObjGUID and ObjName attributes from the parsed report and
                // falls back to the backup's GUID and display name; the GUID is uppercased either
                // way.
                snapshotGPODetails.ObjectGUID = gpoCont.Attributes.Contains("ObjGUID") ? gpoCont.Attributes["ObjGUID"].ToString().ToUpper() : backupedGPO.m_strGUID.ToUpper();
                snapshotGPODetails.ObjectName = gpoCont.Attributes.Contains("ObjName") ? gpoCont.Attributes["ObjName"].ToString() : backupedGPO.m_strDisplayName;
                snapshotGPODetails.Session = new ConfRepSession { SessionDate = _dtSession };
                snapshotGPODetails.Item = new ConfRepItem(SitDatabaseHelper.GetFullItemName(domainName, itemType));
                snapshotGPODetails.GPOFolders = new List<IConfRepGPOFolder>();

                // An element with null Settings still produces a folder with an empty property
                // list; null Elements gives an object with no folders.
                if (gpoCont.Elements != null)
                    foreach (var gpoContElement in gpoCont.Elements)
                    {
                        var gpoFolder = new ConfRepGPOFolder();
                        gpoFolder.FolderName = gpoContElement.Path;
                        // Headers fill slots in order and missing ones stay null: with 3 headers,
                        // Header0 to Header2 are set and Header3 to Header9 are null; headers past
                        // index 9 are not stored.
                        var columnCount = gpoContElement.Headers.Count;
                        gpoFolder.Header0 = columnCount > 0 ? gpoContElement.Headers[0] : null;
                        gpoFolder.Header1 = columnCount > 1 ? gpoContElement.Headers[1] : null;
                        gpoFolder.Header2 = columnCount > 2 ? gpoContElement.Headers[2] : null;
                        gpoFolder.Header3 = columnCount > 3 ? gpoContElement.Headers[3] : null;
                        gpoFolder.Header4 = columnCount > 4 ? gpoContElement.Headers[4] : null;
                        gpoFolder.Header5 = columnCount > 5 ? gpoContElement.Headers[5] : null;
                        gpoFolder.Header6 = columnCount > 6 ? gpoContElement.Headers[6] : null;
                        gpoFolder.Header7 = columnCount > 7 ? gpoContElement.Headers[7] : null;
                        gpoFolder.Header8 = columnCount > 8 ? gpoContElement.Headers[8] : null;
                        gpoFolder.Header9 = columnCount > 9 ? gpoContElement.Headers[9] : null;
                        gpoFolder.GPOProperties = new List<IConfRepGPOProperties>();

                        if (gpoContElement.Settings != null)
                            foreach (var setting in gpoContElement.Settings)
                            {
                                // Settings matched by the omit container are skipped entirely, so
                                // they never reach the database.
                                if (GPChangeBuilder.IsSettingInWildcards(setting, _omitContainer))
                                {
                                    continue;
                                }
                                var prop = new ConfRepGPOProperties();
                                // Columns map to Value0 through Value9 the same way as headers; a
                                // 12-column row keeps only its first ten values.
                                var count = setting.Columns.Count;
                                prop.Value0 = count > 0 ? setting.Columns[0] : null;
                                prop.Value1 = count > 1 ? setting.Columns[1] : null;
                                prop.Value2 = count > 2 ? setting.Columns[2] : null;
                                prop.Value3 = count > 3 ? setting.Columns[3] : null;
                                prop.Value4 = count > 4 ? setting.Columns[4] : null;
                                prop.Value5 = count > 5 ? setting.Columns[5] : null;
                                prop.Value6 = count > 6 ? setting.Columns[6] : null;
                                prop.Value7 = count > 7 ? setting.Columns[7] : null;
                                prop.Value8 = count > 8 ? setting.Columns[8] : null;
                                prop.Value9 = count > 9 ? setting.Columns[9] : null;
                                gpoFolder.GPOProperties.Add(prop);
                            }
                        snapshotGPODetails.GPOFolders.Add(gpoFolder);
                    }
            }

            return snapshotGPODetails;
        }

        /// <summary>
        /// Write-only; SnapshotProcessorGPO sets it at the start of each upload so every object
        /// built afterwards carries that session date.
        /// </summary>
        public DateTime dtSession { set { _dtSession = value; } }

        #endregion
    }
}
