/*
 * Turns a change to an OU's gpLink attribute into Group Policy change records, one for each linked
 * GPO whose link was added, removed or matched in both the old and new values. ConvertTo unescapes
 * both values, parses them into link lists, splits them into modify, add and delete groups, and
 * builds one record per link in that group order. Each record is tagged as a modified GPO and
 * carries a single container for the General\Links report section, whose detail row holds the
 * link's enforced text, its enabled-state text and the OU's translated path. IsGpoLink recognizes
 * containers built this way, and ExceptPolicyGpoLinkChanges uses it to filter such changes out of
 * a change set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Utils;
using Ellavan.Common.Services;
using GroupPolicyReportingResourceManager = GPReportingLib.GroupPolicyReportingResourceManager;
using GroupPolicyReportingResourceManagerConst = GPReportingLib.GroupPolicyReportingResourceManagerConst;
using IGroupPolicyReportGenerator = GPReportingLib.IGroupPolicyReportGenerator;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
    internal class GpoLinkChangeConvertor : GroupPolicyChangeConvertor
    {
        /// <summary>
        /// Turns the OU's distinguished name into the path shown in each detail row.
        /// </summary>
        private readonly INameTranslator _nameTranslator;

        public GpoLinkChangeConvertor(IGroupPolicyReportGenerator groupPolicyReportGenerator, INameTranslator nameTranslator) : base(groupPolicyReportGenerator)
        {
            _nameTranslator = nameTranslator;
        }

        public override IEnumerable<GPChangeElem> ConvertTo(GpConvertorData convertorData, ADChangeElem gpoChange, ADChangeDetails details)
        {
            // Only the gpLink attribute is handled; any other property makes the call throw
            // NotImplementedException.
            if (!details.strPropName_Full.EqualsCaseInsensitive(OuAttributes.GpLink))
            {
                throw new NotImplementedException();
            }

            var oldValOriginLinks = CharacterEscaper.UnescapeString(details.strOldValOrigin);
            var newValOriginLinks = CharacterEscaper.UnescapeString(details.strNewValOrigin);

            var links = ToLinkStatusChanges(oldValOriginLinks, newValOriginLinks);

            var linkChanges = new List<GPChangeElem>();
            ChangeType[] changeTypes = { ChangeType.modify, ChangeType.add, ChangeType.delete };
            foreach (var changeType in changeTypes)
            {
                // The LINQ queries from ToLinkStatusChanges only run here; a modify link whose old
                // counterpart can't be found makes First throw during this enumeration.
                linkChanges.AddRange(links[changeType].Select(link => InternalConvertTo(convertorData, gpoChange, details, link.Item1, link.Item2, changeType)));
            }
            return linkChanges;
        }

        public bool IsGpoLink(GPChangeContainer gpoChangeContainer, GPChangeDetails gpoChangeDetails)
        {
            var headerPath = gpoChangeContainer.Path;
            // Compared ordinal and case-insensitive against the same resource-built
            // "General\Links" path that InternalConvertTo writes, so the two must stay in step.
            return headerPath.EqualsOrdinalIgnoreCase(GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralHeaderText) +
                    "\\" + GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralLinksHeaderText));
        }

        public static IEnumerable<GPChangeElem> ExceptPolicyGpoLinkChanges(GPChanges gpoChanges)
        {
            // Fetches the convertor registered for gpLink in the mapper and uses its IsGpoLink as
            // the exclusion test.
            var gpLinkConvertor = AdChangeDetailMapper.Convertor(OuAttributes.GpLink) as GpoLinkChangeConvertor;
            return ExceptPolicyChanges.Except(gpoChanges, gpLinkConvertor.IsGpoLink);
        }

        private GPChangeElem InternalConvertTo(GpConvertorData convertorData, ADChangeElem gpoChange, ADChangeDetails details, GroupPolicyLink link, GroupPolicyLink oldLink,ChangeType changeType)
        {
            var changeElem = base.InternalConvertTo(convertorData, gpoChange, details);
            // Both the display name and the GUID field get the link's policy id as a braced,
            // upper-case GUID string, since only the id is known here.
            changeElem.strGPODisplayName = link.PolicyId.ToString("B").ToUpper();
            changeElem.strGPOGuid = link.PolicyId.ToString("B").ToUpper();
            // The GPO itself is always reported as modified; whether the link was added, removed
            // or changed is carried by the container and detail change type.
            changeElem.ctChangeType = ChangeType.modify;
            changeElem.arrGPChangeContainer = new List<GPChangeContainer>()
            {
                new GPChangeContainer()
                {
                    ctChangeType = changeType,
                    Path = GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralHeaderText) +
                           "\\" + GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralLinksHeaderText),
                    Headers = new List<string>()
                    {
                        GpReportingResourceManager.GetString(
                            GroupPolicyReportingResourceManagerConst.GeneralLinksLocationText),
                        GpReportingResourceManager.GetString(
                            GroupPolicyReportingResourceManagerConst.GeneralLinksEnforcedText),
                        GpReportingResourceManager.GetString(
                            GroupPolicyReportingResourceManagerConst.GeneralLinksStatusText),
                        GpReportingResourceManager.GetString(
                            GroupPolicyReportingResourceManagerConst.GeneralLinksPathText),
                    },
                    arrGPChangeDetails = new List<GPChangeDetails>()
                    {
                        this.GetGPChangeDetails(gpoChange, changeType, link, oldLink)
                    }
                }
            };

            return changeElem;
        }

        private Dictionary<ChangeType, IEnumerable<Tuple<GroupPolicyLink, GroupPolicyLink>>> ToLinkStatusChanges(string oldValOriginLinks, string newValOriginLinks)
        {
            var oldV = GroupPolicyLinksManager.GetOULinkedPolicies(oldValOriginLinks);
            var newV = GroupPolicyLinksManager.GetOULinkedPolicies(newValOriginLinks);
            var linksChanges = new Dictionary<ChangeType, IEnumerable<Tuple<GroupPolicyLink, GroupPolicyLink>>>();
            var comparer = new GroupPolicyLinkComparer();
            // Link identity uses GroupPolicyLinkComparer: with old links A and B and new links B
            // and C, A is removed and C is added.
            var removed = oldV.Except(newV, comparer);
            var added = newV.Except(oldV, comparer);
            // Intersect yields elements of newV, so each modify pair holds the new link first and
            // the old link found in oldV second.
            var statusMayChanged = newV.Intersect(oldV, new GroupPolicyLinkStatusComparer());
            linksChanges.Add(ChangeType.modify, statusMayChanged.Select(policyLink =>Tuple.Create(policyLink, oldV.First(link => comparer.Equals(policyLink, link)))));
            // Added and deleted pairs carry null as the old link, which GetGPChangeDetails turns
            // into an empty OldValue list.
            linksChanges.Add(ChangeType.add, added.Select(policyLink => Tuple.Create(policyLink, (GroupPolicyLink)null)));
            linksChanges.Add(ChangeType.delete, removed.Select(policyLink => Tuple.Create(policyLink, (GroupPolicyLink)null)));

            return linksChanges;
        }

        private GPChangeDetails GetGPChangeDetails(ADChangeElem adChange, ChangeType changeType, GroupPolicyLink link,GroupPolicyLink oldLink)
        {
            // The path is derived from the changed OU, so all link rows from one gpLink change
            // share the same path.
            var gpPath = _nameTranslator.ConvertName(adChange.DistinguishedName);

            return new GPChangeDetails()
            {
                strName = adChange.Name,
                ctChangeType = changeType,
                Value = new List<string>()
                {
                    ConverEnabledString(link),
                    ConverGuidString(link),
                    gpPath,
                },
                OldValue = oldLink != null
                    ? new List<string>()
                    {
                        ConverEnabledString(oldLink),
                        ConverGuidString(oldLink),
                        gpPath
                    }
                    : new List<string>()
            };
        }

        private string ConverEnabledString(GroupPolicyLink link)
        {
            // Returns the Yes or No text from the link's Enforced flag, not from Enabled.
            if(!link.Enforced)
            {
                return GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.CommonNoText);
            }
            return GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.CommonYesText);
        }

        private string ConverGuidString(GroupPolicyLink link)
        {
            // Returns the Enabled or Disabled text from the link's Enabled flag.
            if (!link.Enabled)
            {
                return GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.CommonDisabledText);
            }
            return GpReportingResourceManager.GetString(GroupPolicyReportingResourceManagerConst.CommonEnabledText);
        }
    }
}
