/*
 * Turns a change to a GPO's WMI filter link into one report element that shows the filter's
 * display name before and after the change. The base class's InternalConvertTo builds the element,
 * and ConvertTo then overwrites its container list with a single container. That container sits
 * under the general-settings and WMI-filtering header path and has one detail row. Both raw values
 * are unescaped first. Each value that is not empty is split on ';', its second field is parsed as
 * a GUID, and the resolver maps that GUID to a display name using the scope's domain name.
 */
using System;
using System.Collections.Generic;
using GPReportingLib;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal class WmiFilteringChangeConvertor : GroupPolicyChangeConvertor
    {
        /// <summary>
        /// Assigned only through the constructor and read through the private property;
        /// ConvertWmiFilterIdToName calls it without a null check.
        /// </summary>
        private IWmiFilterNameResolver wmiFilterNameResolver;

        public WmiFilteringChangeConvertor(IGroupPolicyReportGenerator groupPolicyReportGenerator, IWmiFilterNameResolver wmiFilterNameResolver)
            : base(groupPolicyReportGenerator)
        {
            SetWmiFilterNameResolver(wmiFilterNameResolver);
        }

        private IWmiFilterNameResolver WmiFilterNameResolver
        {
            get { return wmiFilterNameResolver; }
        }

        private void SetWmiFilterNameResolver(IWmiFilterNameResolver value)
        {
            wmiFilterNameResolver = value;
        }

        public override IEnumerable<GPChangeElem> ConvertTo(GpConvertorData data, ADChangeElem adChangeElem, ADChangeDetails adChangeDetails)
        {
            var result = InternalConvertTo(data, adChangeElem, adChangeDetails);
            // Unescaping runs before the ';' split in ParseWmiFilterIdToGuid, so the split sees
            // the plain text rather than its escaped form.
            var newValue = CharacterEscaper.UnescapeString(adChangeDetails.strNewVal);
            var oldValue = CharacterEscaper.UnescapeString(adChangeDetails.strOldVal);
            result.arrGPChangeContainer = new List<GPChangeContainer>
                                              {
                                                   new GPChangeContainer
                                                       {
                                                           // The same change type goes on both the container
                                                           // and its single detail row, so the two always
                                                           // agree.
                                                           ctChangeType = adChangeElem.ctChangeType,
                                                           Path =
                                                               GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst
                                                                        .GeneralHeaderText) + @"\" +
                                                               GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst
                                                                        .GeneralWmiFilteringHeaderText),
                                                           arrGPChangeDetails =
                                                               new List<GPChangeDetails>
                                                                   {
                                                                       new GPChangeDetails
                                                                           {
                                                                               // Value and OldValue each hold exactly one entry; a
                                                                               // null or empty side is passed through unresolved,
                                                                               // so an added filter shows an empty old value.
                                                                               strName =
                                                                                   GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst
                                                                                       .GpoWmiFilterNameText),
                                                                               ctChangeType = adChangeElem.ctChangeType,
                                                                               Value =
                                                                                   new List<string>
                                                                                       {
                                                                                           ConvertWmiFilterIdToName(
                                                                                               data.GpSettings.ScopeSettings.Name,
                                                                                               newValue)
                                                                                       },
                                                                               OldValue =
                                                                                   new List<string>
                                                                                       {
                                                                                           ConvertWmiFilterIdToName(
                                                                                               data.GpSettings.ScopeSettings.Name,
                                                                                               oldValue)
                                                                                       }
                                                                           }
                                                                   }
                                                       }
                                              };

            // The result is always a one-element sequence; a parse failure throws from the
            // initializer above instead of returning an empty sequence.
            return new[] { result };
        }

        private string ConvertWmiFilterIdToName(string domainNameFromRootDse, string wmiFilterId)
        {
            // Null or empty means no filter on that side of the change; the input is returned
            // unchanged and the resolver is not called.
            if (string.IsNullOrEmpty(wmiFilterId))
            {
                return wmiFilterId;
            }

            // The domain name comes from the scope settings in the convertor data, and the GUID is
            // taken from the second ';' field of the value.
            return WmiFilterNameResolver.DisplayName(domainNameFromRootDse, ParseWmiFilterIdToGuid(wmiFilterId));
        }

        private Guid ParseWmiFilterIdToGuid(string s)
        {
            // RemoveEmptyEntries drops blank fields before indexing: "a;{guid};0" gives three
            // fields and field [1] is the GUID, but ";;{guid}" collapses to one field and fails
            // the length check.
            var values = s.Split(new[] { ';' },
                                 StringSplitOptions.RemoveEmptyEntries);
            // Fewer than two non-empty fields cannot hold a GUID, so an ArgumentException is
            // thrown whose message wraps the raw value in localized text; it propagates out of
            // ConvertTo.
            if (values.Length < 2)
            {
                throw new ArgumentException(GpReportingResourceManager.GetString(
                    GroupPolicyReportingResourceManagerConst.GpoWmiFilterFromGroupPolicyIdText)
                                            + s +
                                            GpReportingResourceManager.GetString(
                                                GroupPolicyReportingResourceManagerConst
                                                    .GpoWmiFilterFromGroupPolicyIdCantParseText));
            }
            Guid wmiFilterId;
            // TryParse accepts the standard GUID formats, with or without braces; any other second
            // field raises the same exception as a short value.
            if (!Guid.TryParse(values[1], out wmiFilterId))
            {
                throw new ArgumentException(GpReportingResourceManager.GetString(
                    GroupPolicyReportingResourceManagerConst.GpoWmiFilterFromGroupPolicyIdText)
                                            + s +
                                            GpReportingResourceManager.GetString(
                                                GroupPolicyReportingResourceManagerConst
                                                    .GpoWmiFilterFromGroupPolicyIdCantParseText));
            }
            return wmiFilterId;
        }
    }
}
