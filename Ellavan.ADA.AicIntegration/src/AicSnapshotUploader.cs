/*
 * Writes the groups of a domain snapshot, and each group's members, as text lines into a
 * compressed snapshot file for AIC. Append keeps only groups, optionally only those allowed by the
 * uploaded group type setting. It writes each group once and then writes each of its members that
 * has not been written yet. One hash algorithm instance is handed to the member convertor and read
 * again in Dispose. There the dirty validator decides whether the new file replaces the stored
 * snapshot or is discarded. Dispose must come after all Append calls; it also records the hash and
 * runs retention.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Auditing.Services;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.MembershipTracking;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Tracing;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.Utilities;
using Ellavan.AuditCore;
using Ellavan.AuditCore.ObjectStores.Repository;
using Ellavan.AuditCore.ObjectStores.Snapshot;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.Services;
using Ellavan.Common.StateInTimeUpload;

namespace Ellavan.ADA.AicIntegration
{
    public class AicSnapshotUploader : ISnapshotUploader
    {
        private readonly SnapshotInformation information;
        private readonly IAicSnaphotMemberConvertor convertor;
        private readonly DomainSnapshot snapshot;
        private readonly AicSnapshotRepositoryManager repositoryManager;
        private readonly IAicSnapshotWriter writer;
        private readonly IAicDirtySnapshotValidator dirtyValidator;
        private readonly IAicMemberHashAlgorithm hashAlgorithm;
        private readonly IRetentionPolicy retentionPolicy;
        private readonly AicIntegrationSettings integrationSettings;
        /// <summary>
        /// Guids of every group and member already written in this snapshot; a member found here is
        /// not written again.
        /// </summary>
        private readonly HashSet<Guid> groupCache;
        /// <summary>
        /// Holds only groups written through Append; a guid that reached GroupCache as a member
        /// line is not in this set.
        /// </summary>
        private readonly HashSet<Guid> appendedGroups = new HashSet<Guid>();

        /// <summary>
        /// The writer targets a new file that the repository manager names for the snapshot time,
        /// and the retention period comes from the audit archive settings. Integration settings are
        /// read once here, so a change to the uploaded group types applies only to instances
        /// created afterwards.
        /// </summary>
        public AicSnapshotUploader(
            SnapshotInformation information,
            DomainSnapshot snapshot,
            CommonSettings commonSettings,
            Repository repository)
        {
            this.information = information;
            this.snapshot = snapshot;

            // The same instance is passed to the convertor and later read in Dispose and
            // TraceCacheInfo.
            hashAlgorithm = new AicMemberHashAlgorithm();
            convertor = new AicSnaphotMemberConvertor(this.snapshot, hashAlgorithm);
            repositoryManager = new AicSnapshotRepositoryManager(repository.BaseDirectory);
            dirtyValidator = new AicDirtySnapshotValidator(repositoryManager);
            writer = new AicSnapshotWriter(repositoryManager.GetNew(information.TimeOfSnapshot));
            groupCache = new HashSet<Guid>();

            retentionPolicy = new AicSnapshotRetentionPolicy(
                repository,
                CommonRetentionPolicySettingsFactory.CreateSettings(commonSettings.AuditArchive).StaRetentionPeriod,
                repositoryManager);

            var settingsReader = new AicSettingsReader();
            integrationSettings = settingsReader.ReadSettings();
        }

        private SnapshotInformation Information => information;

        private IAicSnaphotMemberConvertor Convertor => convertor;

        private DomainSnapshot Snapshot => snapshot;

        private AicSnapshotRepositoryManager RepositoryManager => repositoryManager;

        private IAicSnapshotWriter Writer => writer;

        private IAicDirtySnapshotValidator DirtyValidator => dirtyValidator;

        private IAicMemberHashAlgorithm HashAlgorithm => hashAlgorithm;

        private IRetentionPolicy RetentionPolicy => retentionPolicy;

        private AicIntegrationSettings IntegrationSettings => integrationSettings;

        private HashSet<Guid> GroupCache => groupCache;


        private void WriteToStream(string data)
        {
            Writer.Write(data);
        }

        public void Append(IConfRepObject confObject)
        {
            // Objects that are not groups return without writing anything.
            if (!confObject.ObjectType.Equals(Data.ObjectClass_Group, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // In Security mode a group whose parsed group type is positive is skipped. A group with
            // no group type value, or one that does not parse, is still written.
            if ((UploadedGroupTypes)IntegrationSettings.UploadedGroupTypes == UploadedGroupTypes.Security)
            {
                var groupTypeValue = confObject.PropertyValues.FirstOrDefault(
                    p => p.ObjectProperty.ObjectPropertyName.EqualsOrdinalIgnoreCase(Data.GroupType));

                if (groupTypeValue != null && int.TryParse(groupTypeValue.Value, out int intGroupType) && intGroupType > 0)
                {
                    return;
                }
            }
           
            var guid = new Guid(confObject.ObjectGUID);
            // Each group is written only once per snapshot as a group, even when it was already
            // written as a member of another group.
            if (appendedGroups.Contains(guid))
            {
                return;
            }

            // The group line is written before any of its members; the convertor also returns
            // foreign security principals, which are written as members afterwards.
            string data = Convertor.ConvertGroupTo(guid, out var personifiedForeignSecurityPrincipals);
            WriteToStream(data);
            // Caching the group guid here keeps it from being written again as a member line of a
            // later group.
            GroupCache.Add(guid);
            appendedGroups.Add(guid);


            // Members come from the group's extended member data first, then the foreign
            // principals returned by the convertor are processed in a second pass.
            var securityPrincipals = MemberExtendedParser.ParseSecurityPrincipals(
                AicSnaphotMemberConvertor.ReadMemberExtended(confObject));
            AppendMembers(confObject, securityPrincipals);
            AppendMembers(confObject, personifiedForeignSecurityPrincipals);
        }

        /// <summary>
        /// Writes one line per member not yet in GroupCache. For example, if groups A and B both
        /// list user U, U is written while A is appended and skipped while B is appended.
        /// </summary>
        private void AppendMembers(IConfRepObject obj, IEnumerable<SecurityPrincipal> members)
        {
            foreach (SecurityPrincipal member in members)
            {
                if (GroupCache.Contains(member.Guid))
                {
                    continue;
                }

                var securityPrincipal = Convertor.ConvertMemberTo(member.Guid, member.Sid);
              
                // An empty result means the convertor found no such object; it is traced and left
                // out of GroupCache, so another group listing it will try again.
                if (string.IsNullOrEmpty(securityPrincipal))
                {
                    TraceHelper.TraceVerbose(
                        $"Object {member.Guid} is not found while scanning {obj.ObjectName}");
                    continue;
                }

                WriteToStream(securityPrincipal);
                GroupCache.Add(member.Guid);
            }
        }

        public void Append(HierarchicalData data)
        {
            // Hierarchical data is not accepted by this uploader.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Left empty; the snapshot file is finished in Dispose instead.
        /// </summary>
        public void Commit()
        {
        }


        private static bool TryGetMemberPropertyFromGroup(string member, IConfRepObject obj, out IConfRepPropertyValue residedMember)
        {
            residedMember = obj.PropertyValues.FirstOrDefault(
                p => string.Equals(p.ObjectProperty.ObjectOriginalPropertyName, member, StringComparison.OrdinalIgnoreCase));

            return residedMember != null;
        }
        
        /// <summary>
        /// Traces how many guids were written and the current hash value.
        /// </summary>
        private void TraceCacheInfo()
        {
            Trace.TraceInformation($"Members processed: {GroupCache.Count}");
            Trace.TraceInformation($"Current hash: {HashAlgorithm.Hash}");
        }

        public void Dispose()
        {
            // Records whether Writer.Commit finished, so the finally block undoes the temp file in
            // every other case, including an exception from IsDirty or Commit.
            bool commit = false;
            TraceCacheInfo();
            try
            {
                // The file is committed only when the validator reports the hash as changed; an
                // unchanged snapshot falls through to Undo.
                if (DirtyValidator.IsDirty(HashAlgorithm.Hash))
                {
                    using (new TimeDiagnostic("Commit changes"))
                    {
                        Writer.Commit();
                        commit = true;
                    }
                }

                // The snapshot time and hash are recorded whether or not the file was committed.
                DirtyValidator.Update(Information.TimeOfSnapshot, HashAlgorithm.Hash);
                try
                {
                    RetentionPolicy.PerformRetention();
                }
                catch (Exception e)
                {
                    Trace.TraceError("Failed to perform retention: {0}", e);
                }
            }
            finally
            {
                if (!commit)
                {
                    Writer.Undo();
                }

                // The convertor is disposed last, whatever happened in the try block.
                Convertor.Dispose();   
            }
        }

    }
}
