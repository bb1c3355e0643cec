/*
 * Turns a Modified AD change into group policy changes, one per relevant attribute detail. A
 * detail on a GP container becomes a base change stamped with the attribute name and, for the
 * version attribute, the computer and user revisions. gpLink details on link or OU objects go to
 * GroupPolicyChangeCreator with unescaped old and new values. Other changes yield an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.GroupPolicy.Workflow;

namespace Ellavan.ADA.GroupPolicy.PolicyConverters
{
    internal class ModifiedPolicyConverter : PolicyConverter
    {
        private readonly GroupPolicyChangeCreator _changeCreator;

        /// <summary>
        /// The argument is handed only to the change creator.
        /// </summary>
        public ModifiedPolicyConverter(string nod)
        {
            _changeCreator = new GroupPolicyChangeCreator(nod);
        }

        public override IEnumerable<GroupPolicyObjectChange> Convert(ADChangeElem change)
        {
            List<GroupPolicyObjectChange> changes = new List<GroupPolicyObjectChange>();

            if (change.ctChangeType == ChangeType.Modified)
            {
                foreach (ADChangeDetails adDetail in change.arrDetails)
                {
                    if (!GroupPolicyChangeMatcher.IsGroupPolicyChange(change.strObjectType, adDetail.strPropName))
                    {
                        continue;
                    }

                    if (change.strObjectType.EqualsCaseInsensitive(ResourceStrings.GpContainerObjectClass))
                    {
                        // Each call to the base converter builds a new change with a new ChangeId,
                        // so several matching details give several separate changes.
                        GroupPolicyObjectChange changeNow = base.Convert(change).First();
                        if (adDetail.strPropName.EqualsCaseInsensitive(ResourceStrings.GpVersionNumberAttribute))
                        {
                            int number;
                            // A value that does not parse leaves number at 0, which is then parsed
                            // as version 0.
                            int.TryParse(adDetail.strNewVal, out number);
                            GroupPolicyVersion version = GroupPolicyVersion.Parse(number);
                            changeNow.VersionNumber.ComputerRevision = version.ComputerRevision;
                            changeNow.VersionNumber.UserRevision = version.UserRevision;
                        }
                        changeNow.ActiveDirectoryChange.AttributeName = adDetail.strPropName;
                        changes.Add(changeNow);
                    }
                    else if (change.strObjectType.EqualsCaseInsensitive(ResourceStrings.GpLinkObjectClass) || change.strObjectType.EqualsCaseInsensitive(ResourceStrings.OrganizationalUnitObjectClass))
                    {
                        // Other attributes on link or OU objects produce nothing.
                        if (adDetail.strPropName.EqualsCaseInsensitive(ResourceStrings.GpLinkAttribute))
                        {
                            changes.AddRange(_changeCreator.CreateLinkChange(new Guid(change.strObjectGuid), change.Name, CharacterEscaper.UnescapeString(adDetail.strOldValOrigin), CharacterEscaper.UnescapeString(adDetail.strNewValOrigin)));
                        }
                    }
                }
            }
            return changes;
        }
    }
}
