/*
 * Turns audited AD changes into Group Policy change records, then fills in each record's policy
 * display name. Read converts every convertible detail of each change through a convertor chosen
 * by AdChangeDetailMapper. It passes the shared settings, report reader and snapshot manager to
 * that convertor in a GpConvertorData. It then resets the display-name resolver's cache for each
 * container that had a displayName detail, and resolves a name for every record. Last, it copies
 * names from deleted-policy changes onto records whose name still parses as a GUID. A failing
 * conversion is traced and skipped and does not stop the batch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.Services;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal class GpContainerChangeReader
    {
        private readonly GroupPolicySettings _settings;
        private readonly ISnapshotInformationManager _snapshotManager;
        private readonly IGpReportReader _gpReportReader;
        private readonly IGroupPolicyDisplayNameResolver _gpDisplayNameResolver;

        public GpContainerChangeReader(GroupPolicySettings settings, ISnapshotInformationManager snapshotManager, IGpReportReader gpReportReader)
        {
            _settings = settings;
            _snapshotManager = snapshotManager;
            _gpReportReader = gpReportReader;
            // The resolver is built here and is not passed in. Only FillContainerChanges uses it,
            // through ResetCache and DisplayName.
            _gpDisplayNameResolver = new GroupPolicyDisplayNameResolver();
        }

        private GroupPolicySettings Settings
        {
            get { return _settings; }
        }

        private ISnapshotInformationManager SnapshotManager
        {
            get { return _snapshotManager; }
        }

        private IGpReportReader GpReportReader
        {
            get { return _gpReportReader; }
        }

        private IGroupPolicyDisplayNameResolver GpDisplayNameResolver
        {
            get { return _gpDisplayNameResolver; }
        }

        /// <summary>
        /// Conversion must finish before FillContainerChanges, because that step overwrites
        /// strGPODisplayName on every converted record. An empty input list yields an empty
        /// GPChanges.
        /// </summary>
        public GPChanges Read(IList<ADChangeElem> adChanges)
        {
            var gPChangeElems = new GPChanges();

            foreach (ADChangeElem adChange in adChanges)
            {
                // Only ADChangeDetails entries accepted by AdChangeDetailMapper.IsConvertible are
                // converted, and the filtered details are copied into a new list before the loop
                // starts.
                foreach (ADChangeDetails adChangeDetail in new List<ADChangeDetails>(adChange.arrDetails.OfType<ADChangeDetails>().Where(AdChangeDetailMapper.IsConvertible)))
                {
                    gPChangeElems.AddRange(ConvertChange(adChange, adChangeDetail));
                }
            }

            FillContainerChanges(gPChangeElems, adChanges, GetGpContainersGuids(adChanges));
            return gPChangeElems;
        }

        /// <summary>
        /// Each call picks its own convertor from the detail. Any exception from the mapper or the
        /// convertor is traced with the change and the exception text, then swallowed, so the
        /// remaining details are still converted.
        /// </summary>
        private IEnumerable<GPChangeElem> ConvertChange(ADChangeElem adChange, ADChangeDetails detail)
        {
            var result = new List<GPChangeElem>();
            try
            {
                IGroupPolicyChangeConvertor convertor = AdChangeDetailMapper.Convertor(detail);
                var convertorData = new GpConvertorData
                                    {
                                        GpSettings = Settings,
                                        GpReportReader = GpReportReader,
                                        SnapshotManager = SnapshotManager
                                    };

                result.AddRange(convertor.ConvertTo(convertorData, adChange, detail));
            }
            catch (Exception ex)
            {
                Trace.TraceError(string.Format("Can not convert change {0}, details {1}", adChange, ex));
            }
            return result;
        }

        /// <summary>
        /// Collects the GUID parsed from the change's Name for every detail whose full property
        /// name is displayName, compared ordinally with case ignored. A change with two such
        /// details adds its GUID twice.
        /// </summary>
        private IEnumerable<Guid> GetGpContainersGuids(IEnumerable<ADChangeElem> adChanges)
        {
            var result = new List<Guid>();
            foreach (ADChangeElem change in adChanges)
            {
                foreach (ADChangeDetails detail in change.arrDetails.OfType<ADChangeDetails>())
                {
                    if ("displayName".EqualsOrdinalIgnoreCase(detail.strPropName_Full))
                    {
                        Guid changedId;
                        if (!TryParsAdContainerId(change.Name, out changedId))
                        {
                            Trace.TraceError("Can not find changed Group Policy ID for " + change.Name + ".");
                            // Skips only this detail; later details and changes are still scanned.
                            continue;
                        }
                        result.Add(changedId);
                    }
                }
            }
            return result;
        }

        private bool TryParsAdContainerId(string adContainerIdString, out Guid adContainerGuid)
        {
            return Guid.TryParse(adContainerIdString, out adContainerGuid);
        }

        /// <summary>
        /// The cache resets run before any lookup, so containers whose displayName changed are
        /// resolved after their entries are reset. Deleted-policy names are applied last, so they
        /// override only what the resolver left as a GUID.
        /// </summary>
        private void FillContainerChanges(GPChanges gpChanges, IEnumerable<ADChangeElem> adChanges, IEnumerable<Guid> gpContainersGuids)
        {
            foreach (Guid gpContainersGuid in gpContainersGuids)
            {
                GpDisplayNameResolver.ResetCache(gpContainersGuid);
            }
            foreach (GPChangeElem gpChangeElem in gpChanges.OfType<GPChangeElem>())
            {
                // new Guid throws FormatException when strGPOGuid is not a GUID string; nothing
                // here catches it, so the exception propagates out of Read.
                gpChangeElem.strGPODisplayName = GpDisplayNameResolver.DisplayName(Settings.ScopeSettings.Name, new Guid(gpChangeElem.strGPOGuid));
            }

            fillGpDisplayNameFromDelete(gpChanges, adChanges);
        }

        private void fillGpDisplayNameFromDelete(GPChanges gpChanges, IEnumerable<ADChangeElem> adChanges)
        {
            // For each deleted-policy change, the GUID comes from the converted record and the
            // name comes from TryGetDisplayName, even when that name is null.
            foreach (ADChangeElem deletedPolicyChange in adChanges.Where(GpTemplateDeletedPolicyChangeReader.IsDeletedPolicyChange))
            {
                GPChangeElem deletedPolicy = GroupPolicyChangeConvertor.ConvertTo(deletedPolicyChange);
                string displayName = GpTemplateDeletedPolicyChangeReader.TryGetDisplayName(deletedPolicyChange);

                // GUIDs are compared as Guid values and not as strings, so a brace-wrapped
                // upper-case form and a bare lower-case form of the same GUID match. Only records
                // whose current name parses as a GUID are overwritten.
                foreach (GPChangeElem gpChange in gpChanges.OfType<GPChangeElem>().Where(c => new Guid(c.strGPOGuid).Equals(new Guid(deletedPolicy.strGPOGuid))).Where(NotValidGroupPolicyDisplayName))
                {
                    gpChange.strGPODisplayName = displayName;
                }
            }
        }

        /// <summary>
        /// Returns true when the display name parses as a GUID. Guid.TryParse returns false for
        /// null, so a null name is never replaced.
        /// </summary>
        private bool NotValidGroupPolicyDisplayName(GPChangeElem gpChangeElem)
        {
            Guid parsed;
            return TryParsAdContainerId(gpChangeElem.strGPODisplayName, out parsed);
        }
    }
}
