/*
 * Turns an Active Directory change to a Group Policy object's nTSecurityDescriptor attribute into
 * a report change element. ConvertTo records the owner name from the scope settings, has the
 * descriptor reader read the change, traces the old and new ACLs, and hands both to
 * GpAceAccessDetailReader to pair them into per-trustee details. Those details feed two
 * containers: a security filtering table, holding only entries whose Apply Group Policy right
 * changed, and a delegation table, holding every entry. The owner name is kept in a field because
 * GetName, deep in the detail conversion, passes it to the name resolver for each trustee.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.GroupPolicy.ChangeProviderEngine;
using Ellavan.Common.Services;

namespace Ellavan.ADA.GroupPolicy
{
    internal class GpSecurityDescriptorChangeConvertor : GroupPolicyChangeConvertor
    {
        /// <summary>
        /// Maps each permission level to the resource key of its delegation text. EditDeleteModify
        /// and EditDeleteModifyApplyGroupPolicy share one key, so the delegation table shows the
        /// same permission text whether or not Apply Group Policy is granted. GetPermissionName
        /// indexes this map directly, so an Access value with no entry here throws
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<GpPermissionAccess, string> rAccessMap =
                new Dictionary<GpPermissionAccess, string>
                {
                    { GpPermissionAccess.Read, GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralDelegationReadText },
                    { GpPermissionAccess.ReadApplyGroupPolicy, GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralDelegationReadFromSecurityFilteringText },
                    { GpPermissionAccess.EditDeleteModify, GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralDelegationEditSettingsText },
                    { GpPermissionAccess.EditDeleteModifyApplyGroupPolicy, GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralDelegationEditSettingsText },
                    { GpPermissionAccess.EditDeleteModifySecurity, GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralDelegationEditDeleteModifySecurityText },
                    { GpPermissionAccess.Custom, GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralDelegationCustomText },
                };

        private static readonly IEqualityComparer<GpAceAccess> rSecurityIdentifierComparer = new GpSecurityIdentifierEqualityComparer();
        private static readonly IEqualityComparer<GpAceAccess> rAceAccessComparer = new GpAceAccessEqualityComparer();

        private readonly ISecurityIdentifierNameResolver rSecurityIdentifierNameResolver;
        private readonly IGpSecurityDescriptorReader rGpSecurityDescriptorReader;
        private readonly GpAceAccessDetailReader rGpAceAccessDetailReader;
        /// <summary>
        /// Set at the start of each ConvertTo call and read by GetName as the context for resolving
        /// trustee display names.
        /// </summary>
        private string rStrOwner;

        private ISecurityIdentifierNameResolver SecurityIdentifierNameResolver()
        {
            return rSecurityIdentifierNameResolver;
        }

        private IGpSecurityDescriptorReader GpSecurityDescriptorReader()
        {
            return rGpSecurityDescriptorReader;
        }

        private GpAceAccessDetailReader GpAceAccessDetailReader()
        {
            return rGpAceAccessDetailReader;
        }

        private string StrOwner()
        {
            return rStrOwner;
        }

        private void StrOwner(string strOwner)
        {
            rStrOwner = strOwner;
        }

        /// <summary>
        /// The descriptor reader and name resolver are supplied by the caller, but the ACE detail
        /// reader is always created here.
        /// </summary>
        public GpSecurityDescriptorChangeConvertor(GPReportingLib.IGroupPolicyReportGenerator reportHelper, ISecurityIdentifierNameResolver securityIdentifierNameResolver, IGpSecurityDescriptorReader gpSecurityDescriptorReader)
            : base(reportHelper)
        {
            rSecurityIdentifierNameResolver = securityIdentifierNameResolver;
            rGpSecurityDescriptorReader = gpSecurityDescriptorReader;
            rGpAceAccessDetailReader = new GpAceAccessDetailReader();

        }

        /// <summary>
        /// Only nTSecurityDescriptor changes are handled; a detail for any other attribute throws
        /// NotImplementedException. Exactly one change element is returned per call.
        /// </summary>
        public override IEnumerable<GPChangeElem> ConvertTo(GpConvertorData gpConvertorData, ADChangeElem adChangeElem, ADChangeDetails adChangeDetail)
        {

            if (!adChangeDetail.strPropName_Full.EqualsCaseInsensitive(RawBackupManager.AdObjectAttributes.NtSecurityDescriptor))
                throw new NotImplementedException();

            StrOwner(gpConvertorData.GpSettings.ScopeSettings.Name);
            // The owner is stored before anything else so that names resolved later use this
            // policy's scope. OldAcl and NewAcl are fetched from the reader only after Read has
            // received this change detail.
            GpSecurityDescriptorReader().Read(adChangeDetail);
            
            var vOldAceAccess = GpSecurityDescriptorReader().OldAcl;
            Trace.TraceInformation("#####>Listing out the vOldAceAccess start <#####");
            ListingAces(vOldAceAccess);
            var vNewAceAccess = GpSecurityDescriptorReader().NewAcl;
            Trace.TraceInformation("#####>Listing out the vNewAceAccess start <#####");
            ListingAces(vNewAceAccess);

            var vAceAccessDetail = GetAceAccessDetail(vOldAceAccess, vNewAceAccess);

            var oGpChangeElem = ConvertToGPChangeElem(gpConvertorData, adChangeElem, adChangeDetail, vAceAccessDetail);

            return new[] { oGpChangeElem };
        }

        /// <summary>
        /// Traces every access entry in the list, one by one, through the single-entry overload.
        /// </summary>
        private void ListingAces(IEnumerable<GpAceAccess> acess)
        {
            foreach (var access in acess)
            {
                var thisAccess = access;
                ListingAces(thisAccess);
            }
        }

        /// <summary>
        /// Writes the trustee and its permission level as information, then each underlying ACE's
        /// mask, flags, type and inheritance as verbose output.
        /// </summary>
        private void ListingAces(GpAceAccess access)
        {
            Trace.TraceInformation($"GpAceAccess: {access.Identifier} ({access.Access})");
            foreach (var mAces in access.Acies)
            {
                var thisAces = mAces;
                TraceHelper.TraceVerbose(string.Format("AccessMask: {0}, AceFlags: {1}, AceType: {2}, InheritanceFlags: {3}, IsInherited: {4}, PropagationFlags: {5}",
                    thisAces.AccessMask, thisAces.AceFlags, thisAces.AceType, thisAces.InheritanceFlags, thisAces.IsInherited, thisAces.PropagationFlags));
            }
        }

        /// <summary>
        /// Delegates the pairing of old and new entries to the detail reader; each resulting detail
        /// carries OldAce, NewAce and a ChangeType.
        /// </summary>
        private IEnumerable<GpAceAccessDetail> GetAceAccessDetail(IEnumerable<GpAceAccess> oldAceAccess, IEnumerable<GpAceAccess> newAceAccess)
        {
            var reader = GpAceAccessDetailReader();

            var enmOldAceAccess = oldAceAccess;
            var enmNewAceAccess = newAceAccess;
            return reader.ConvertTo(enmOldAceAccess, enmNewAceAccess);
        }

        /// <summary>
        /// The base class builds the element; then both containers are attached. OfType drops the
        /// null that the security filtering step returns when nothing applies, so the list holds
        /// either the delegation container alone or security filtering followed by delegation.
        /// </summary>
        private GPChangeElem ConvertToGPChangeElem(GpConvertorData gpConvertorData, ADChangeElem adChangeElem, ADChangeDetails adChangeDetail, IEnumerable<GpAceAccessDetail> aceAccessDetail)
        {
            var oGpChangeElem = InternalConvertTo(gpConvertorData, adChangeElem, adChangeDetail);
            var oPermissionDelegationSecurityFiltering = ConvertToPermissionDelegationSecurityFiltering(adChangeElem, aceAccessDetail);
            var oPermissionDelegationACHardOrSoft = ConvertToPermissionDelegationACHardOrSoft(adChangeElem, aceAccessDetail);
            oGpChangeElem.arrGPChangeContainer = new List<GPChangeContainer> { oPermissionDelegationSecurityFiltering, oPermissionDelegationACHardOrSoft }.OfType<GPChangeContainer>().ToList();
            return oGpChangeElem;
        }

        /// <summary>
        /// True when at least one paired detail has Apply Group Policy on its old or its new side.
        /// </summary>
        private bool HasChanges(IEnumerable<GpAceAccessDetail> aceAccessDetail)
        {
            var result = aceAccessDetail.Any(HasChanges);
            return result;
        }

        private bool HasChanges(GpAceAccessDetail acessDetail)
        {
            if (HasChanges(acessDetail.NewAce) || HasChanges(acessDetail.OldAce))
                return true;
            return false;
        }

        /// <summary>
        /// An entry counts for security filtering only when its level includes Apply Group Policy,
        /// that is ReadApplyGroupPolicy or EditDeleteModifyApplyGroupPolicy. A null entry, such as
        /// the missing side of a pair, counts as false.
        /// </summary>
        private bool HasChanges(GpAceAccess access)
        {
            if (access == null)
                return false;
            if (access.Access == GpPermissionAccess.ReadApplyGroupPolicy || access.Access == GpPermissionAccess.EditDeleteModifyApplyGroupPolicy)
                return true;
            return false;
        }

        /// <summary>
        /// Keeps details where either side has Apply Group Policy. Null is returned twice: when no
        /// detail qualifies, and when every qualifying detail is a modification that keeps the
        /// right on both sides, such as ReadApplyGroupPolicy to EditDeleteModifyApplyGroupPolicy,
        /// since conversion then yields nothing.
        /// </summary>
        private GPChangeContainer ConvertToPermissionDelegationSecurityFiltering(ADChangeElem adChangeElem, IEnumerable<GpAceAccessDetail> aceAccessDetail)
        {
            var aveAceAccessDetail = aceAccessDetail.Where(GetSecurityFilteringChanges);
            if (!aveAceAccessDetail.Any())
                return null;
            var changeDetail = ConvertToSecurityFilteringChangeDetail(adChangeElem, aveAceAccessDetail).ToList();
            if (!changeDetail.Any())
                return null;
            var oGpChangeContainer = new GPChangeContainer
            {
                ctChangeType = adChangeElem.ctChangeType,
                Path = $"{GpReportingResourceManager.GetString(GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralHeaderText)} -> {GpReportingResourceManager.GetString(GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralSecurityFilteringHeaderText)}",
                Headers = new List<string> { GpReportingResourceManager.GetString(GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralSecurityFilteringTableTitlesName) },
                arrGPChangeDetails = changeDetail
            };

            return oGpChangeContainer;
        }

        /// <summary>
        /// Unlike the security filtering container, this one is always built, even when the detail
        /// list is empty. Its three headers match the trustee name and the two values produced for
        /// each row.
        /// </summary>
        private GPChangeContainer ConvertToPermissionDelegationACHardOrSoft(ADChangeElem adChangeElem, IEnumerable<GpAceAccessDetail> aceAccessDetail)
        {
            var oGpChangeContainer = new GPChangeContainer
            {
                ctChangeType = adChangeElem.ctChangeType,
                Path = $"{GpReportingResourceManager.GetString(GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralHeaderText)} -> {GpReportingResourceManager.GetString(GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralDelegationHeaderText)}",
                Headers = new List<string>
                        {
                            GpReportingResourceManager.GetString(GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralDelegationTableTitlesHeaderText),
                            GpReportingResourceManager.GetString(GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralDelegationAllowedPermissionsHeaderText),
                            GpReportingResourceManager.GetString(GPReportingLib.GroupPolicyReportingResourceManagerConst.GeneralDelegationInheritedHeaderText)
                        },
                arrGPChangeDetails = ConvertToGPChangeDetail(adChangeElem, aceAccessDetail).ToList()
            };

            return oGpChangeContainer;
        }

        /// <summary>
        /// Reports changes to the Apply Group Policy right itself rather than to the whole
        /// permission level.
        /// </summary>
        private IEnumerable<GPChangeDetails> ConvertToSecurityFilteringChangeDetail(ADChangeElem adChangeElem, IEnumerable<GpAceAccessDetail> acessDetail)
        {
            
            var changeDetails = new List<GPChangeDetails>();

            foreach (var thisAceDetail in acessDetail)
            {
                var aceDetail = thisAceDetail;
                // Details that are not modifications are reported from NewAce with their own
                // change type.
                if(aceDetail.Type != ChangeType.Modified)
                {
                    changeDetails.Add(ConvertToGPChangeDetail(aceDetail.NewAce, aceDetail.Type));
                    continue;
                }

                // For a modification only a change to the right is reported: Read to
                // ReadApplyGroupPolicy becomes Added under the new entry,
                // EditDeleteModifyApplyGroupPolicy to EditDeleteModify becomes Removed under the
                // old entry, and a pair with the right on both sides or on neither side adds no
                // row.
                if (HasChanges(aceDetail.NewAce) && !HasChanges(aceDetail.OldAce))
                    changeDetails.Add(ConvertToGPChangeDetail(aceDetail.NewAce, ChangeType.Added));
                else if (HasChanges(aceDetail.OldAce) && !HasChanges(aceDetail.NewAce))
                    changeDetails.Add(ConvertToGPChangeDetail(aceDetail.OldAce, ChangeType.Removed));
            }

            return changeDetails;
        }

        /// <summary>
        /// Security filtering rows carry only the trustee name and a change type, with no
        /// permission values.
        /// </summary>
        private GPChangeDetails ConvertToGPChangeDetail(GpAceAccess access, ChangeType changeType)
        {
            var gpChangeDetail = new GPChangeDetails
            {
                strName = GetName(access),
                ctChangeType = changeType
            };

            return gpChangeDetail;
        }

        /// <summary>
        /// Every paired detail becomes one delegation row, in the order the detail reader produced
        /// them.
        /// </summary>
        private IEnumerable<GPChangeDetails> ConvertToGPChangeDetail(ADChangeElem adChangeElem, IEnumerable<GpAceAccessDetail> acessDetail)
        {
            var changeDetails = new List<GPChangeDetails>();

            foreach (var thisAceDetail in acessDetail)
            {
                var aceDetail = thisAceDetail;
                changeDetails.Add(ConvertToGPChangeDetail(adChangeElem, aceDetail));
            }

            return changeDetails;
        }

        /// <summary>
        /// NewAce is dereferenced unconditionally for the name and the new values. OldValue is an
        /// empty list when there is no old entry; otherwise it holds permission text and inherited
        /// text, the same order as Value. For example, Read to EditDeleteModify gives OldValue of
        /// read text and No, and Value of edit-settings text and No.
        /// </summary>
        private GPChangeDetails ConvertToGPChangeDetail(ADChangeElem adChangeElem, GpAceAccessDetail acessDetail)
        {
            GpAceAccess newAceAccess = acessDetail.NewAce;
            GpAceAccess oldAceAccess = acessDetail.OldAce;
            var gpChangeDetail = new GPChangeDetails
            {
                strName = GetName(newAceAccess),
                ctChangeType = acessDetail.Type,
                Value = new List<string>
                        {
                            GetPermissionName((newAceAccess)),
                            GetInheritedValue((newAceAccess)),
                        },
                OldValue = (oldAceAccess == null) ? new List<string>() : new List<string>
                        {
                            GetPermissionName((oldAceAccess)),
                            GetInheritedValue((oldAceAccess)),
                        }

            };

            return gpChangeDetail;
        }

        private string GetName(GpAceAccess oAceAccess)
        {
            // Resolves the entry's identifier to a display name, passing the owner stored by
            // ConvertTo as context.
            return SecurityIdentifierNameResolver().DisplayName(oAceAccess.Identifier, StrOwner());
        }

        private string GetPermissionName(GpAceAccess oAceAccess)
        {
            // Two lookups: permission level to resource key through rAccessMap, then key to
            // localized string.
            return GpReportingResourceManager.GetString(rAccessMap[oAceAccess.Access]);
        }
 
        private string GetInheritedValue(GpAceAccess oAceAccess)
        {
            // Only a value equal to true produces the Yes text; any other value produces No.
            return GpReportingResourceManager.GetString(oAceAccess.IsInherited == true? GPReportingLib.GroupPolicyReportingResourceManagerConst.CommonYesText :GPReportingLib.GroupPolicyReportingResourceManagerConst.CommonNoText);
        }
 
        /// <summary>
        /// Predicate form of HasChanges, passed to Where when filtering security filtering details.
        /// </summary>
        private bool GetSecurityFilteringChanges(GpAceAccessDetail gpAceAccessDetail)
        {
            var hasChanges = HasChanges(gpAceAccessDetail);
            return hasChanges;
        }
    }

}
