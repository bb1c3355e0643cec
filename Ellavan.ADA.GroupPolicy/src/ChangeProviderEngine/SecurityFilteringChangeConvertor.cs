/*
 * Turns an AD change event on a GPO's security descriptor into group policy change elements.
 * ConvertTo stores the report reader and snapshot manager from the convertor data, builds the base
 * change through InternalConvertTo, then parses the new and old descriptor values from hex text.
 * When the old value cannot be used, it takes the newest snapshot that holds the GPO, or an
 * earlier one found by PolicySnapshotReader, and serializes that backup's security filtering and
 * delegation sections as the old bytes. The report reader then compares old and new bytes into the
 * change, which is returned only if it produced containers.
 */
namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Ellavan.ADA.AuditDataModel;
    using Ellavan.ADA.Common;
    using Ellavan.ADA.Common.Snapshot;
    using Ellavan.Common.Services;
    using Ellavan.Common.Services.Text;

    using GPReportingLib;

    internal class SecurityFilteringChangeConvertor : GroupPolicyChangeConvertor
    {
        public SecurityFilteringChangeConvertor(IGroupPolicyReportGenerator reportGenerator)
            : base(reportGenerator)
        {
        }

        /// <summary>
        /// Set at the start of each ConvertTo call, together with the two properties below; the
        /// other methods read them, so they depend on ConvertTo running first.
        /// </summary>
        private IGpReportReader GpoReportReader { get; set; }

        private ISnapshotInformationManager SnapshotInformationManager { get; set; }

        private PolicySnapshotReader PolicySnapshotReader { get; set; }

        public override IEnumerable<GPChangeElem> ConvertTo(GpConvertorData gpConvertorData, ADChangeElem cee, ADChangeDetails changeDetails)
        {
            this.GpoReportReader = gpConvertorData.GpReportReader;
            this.SnapshotInformationManager = gpConvertorData.SnapshotManager;
            // Rebuilt on every call so that snapshot lookups use this call's reader and manager,
            // not those of an earlier event.
            this.PolicySnapshotReader = new PolicySnapshotReader(this.GpoReportReader, this.SnapshotInformationManager);

            var gpChange = this.InternalConvertTo(gpConvertorData, cee, changeDetails);

            byte[] newSdBytes;
            // A missing new descriptor is fatal: without it there is nothing to compare against,
            // so an exception is thrown instead of returning an empty result.
            if (!this.TryParseBytesFromText(changeDetails.strNewVal, out newSdBytes) || newSdBytes.Length == 0)
            {
                throw new ArgumentException(nameof(gpChange) + " - could not create " + nameof(GPChangeElem) + " instance for event into " + cee.ObjectPath + ", SecurityDescriptor.");
            }

            byte[] oldSdBytes;
            // An empty or malformed old value is not an error here; the old state is rebuilt from
            // the last snapshot that contains this GPO.
            if (!this.TryParseBytesFromText(changeDetails.strOldVal, out oldSdBytes))
            {
                // new Guid throws FormatException if strGPOGuid is not a GUID string.
                var snapshotIfno = this.FindPreviousSnapshotInformation(gpConvertorData, new Guid(gpChange.strGPOGuid));

                if (snapshotIfno == null)
                {
                    throw new ArgumentException(nameof(gpChange) + " - could not create " + nameof(GPChangeElem) + " instance for event into " + cee.ObjectPath + ", SecurityDescriptor.");
                }

                oldSdBytes = this.SerializePreviousSecFilterValue(gpChange, snapshotIfno);
            }

            return this.AddChangeElem(gpChange, oldSdBytes, newSdBytes);
        }

        /// <summary>
        /// Matches a container path, with ordinal case-insensitive comparison, against the
        /// localized general header joined by a backslash to either the security filtering or the
        /// delegation header. Passed to SaveToStream as the path predicate, so only these two
        /// sections count as the security descriptor.
        /// </summary>
        public bool IsSecurityDescriptor(string containerRelativePath)
        {
            return new string[]
                       {
                           GroupPolicyReportingResourceManagerConst.GeneralSecurityFilteringHeaderText,
                           GroupPolicyReportingResourceManagerConst.GeneralDelegationHeaderText
                       }.Any(x => containerRelativePath.EqualsOrdinalIgnoreCase(this.GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralHeaderText) + @"\" + this.GpReportingResourceManager.GetString(x)));
        }

        /// <summary>
        /// Returns true only when hex parsing succeeds and yields at least one byte. If parsing
        /// throws, the error is logged, the exception is not rethrown, and parsedValue stays an
        /// empty array.
        /// </summary>
        private bool TryParseBytesFromText(string text, out byte[] parsedValue)
        {
            bool isSuccess = false;

            parsedValue = new byte[0];
            try
            {
                parsedValue = StringUtils.HexStringToByteArray(text);
                isSuccess = parsedValue.Length != 0;
            }
            catch (Exception e)
            {
                var error = "Unable to parse text value '" + text + "', exception message: " + e.Message;
                Trace.TraceError(error);
                isSuccess = false;
            }

            return isSuccess;
        }

        private GPChangeDetails CreateGpChangeDetail(ChangeType ctChangeType, string strName)
        {
            return new GPChangeDetails { strName = strName, ctChangeType = ctChangeType };
        }

        /// <summary>
        /// Loads the GPO's backup from the named snapshot and serializes it through the report
        /// reader, passing a clone of the change rather than gpChange itself.
        /// </summary>
        private byte[] SerializePreviousSecFilterValue(GPChangeElem gpChange, SnapshotInformation previousPolicySnapshotInfo)
        {
            Trace.TraceInformation("Serializing previous configuration in snapshot : " + previousPolicySnapshotInfo.Name + ", SecurityDescriptor.");
            var gpoGuid = new Guid(gpChange.strGPOGuid);
            var previousPolicySnapshotHtml = this.GetPreviousBackupedGpo(previousPolicySnapshotInfo.Name, gpoGuid);
            return this.GpoReportReader.SaveToStream(gpChange.Clone() as GPChangeElem, previousPolicySnapshotHtml, this.IsSecurityDescriptor);
        }

        /// <summary>
        /// ReadChanges fills gpChange's containers from the difference between old and new bytes.
        /// Any exception it throws is logged and swallowed, so a failure shows up as an empty
        /// result, not an error.
        /// </summary>
        private IEnumerable<GPChangeElem> AddChangeElem(GPChangeElem gpChange, byte[] oldSdBytes, byte[] newSdBytes)
        {
            Trace.TraceInformation("ReadChanges " + nameof(SecurityFilteringChangeConvertor));
            try
            {
                var gpoGuid = new Guid(gpChange.strGPOGuid);
                var startVersionMessage = string.Format("Applying settings for GPO \"{0}\" ({1}).", "Delegation", gpoGuid);
                Trace.TraceInformation(startVersionMessage);
                this.GpoReportReader.ReadChanges(gpChange, oldSdBytes, newSdBytes);
            }
            catch (Exception e)
            {
                var error = "ReportingAddChangeElem";
                error += e == null ? "null" : e.ToString();
                Trace.TraceError(error);
            }

            Trace.TraceInformation("End ProcessProperty");

            // Returns a one-element sequence when at least one container was produced, otherwise
            // an empty one.
            return gpChange.arrGPChangeContainer.Any() ? new[] { gpChange } : new GPChangeElem[] { };
        }

        private BACKUPEDGPO GetPreviousBackupedGpo(string snapshotName, Guid gpoGuid)
        {
            // Each backup GUID is parsed before comparing, so the match is by value, not by string
            // format; First throws InvalidOperationException if the snapshot has no backup of this
            // GPO.
            return this.GpoReportReader.Read(snapshotName).First(x => gpoGuid.Equals(new Guid(x.m_strGUID)));
        }

        /// <summary>
        /// Starts from the last entry in Snapshots, which throws if the list is empty. If that
        /// snapshot lacks the policy, ReadPrevious searches back from it. A null result makes
        /// ConvertTo throw.
        /// </summary>
        private SnapshotInformation FindPreviousSnapshotInformation(GpConvertorData gpConvertorData, Guid gpGuid)
        {
            var previousSnapshot = gpConvertorData.SnapshotManager.Snapshots.Last();
            if (!this.PolicySnapshotReader.HasPolicy(previousSnapshot, gpGuid))
            {
                previousSnapshot = this.PolicySnapshotReader.ReadPrevious(previousSnapshot, gpGuid);
            }

            return previousSnapshot;
        }
    }
}
