/*
 * Extends the base dump manager with group policy handling: the constructor installs two
 * callbacks, one for changes before they are applied and one for changes after, and ProcessChanges
 * wraps the base run. While the base run executes, the callbacks add the display name to removed
 * policy targets. They also collect extra change elements in a shared list for removed containers
 * and for newly added containers. That list is cleared at the start of each ProcessChanges call
 * and appended to the caller's change list at the end, so the extra elements belong only to the
 * batch that produced them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.ActiveDirectory.Services.Probe;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.GroupPolicy.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCore.ActiveDirectory;
using ADChangeDetails = Ellavan.ADA.Common.ADChangeDetails;
using ADChangeElem = Ellavan.ADA.Common.ADChangeElem;
using ADProp = Ellavan.ADA.Common.ADProp;
using Repository = Ellavan.ADA.Common.Repository.Repository;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// Object changes collector
    /// </summary>
    internal class GpAlertDumpManager : AlertDumpManager
    {
        /// <summary>
        /// Holds the extra change elements gathered during one ProcessChanges call; it is read and
        /// replaced only through the two accessor methods below.
        /// </summary>
        private List<ADChangeElem> _modifiedGroupPolicyRootObjects;

        public GpAlertDumpManager(ActiveDirectoryCommonSettings activeDirectoryCommonSettings, string domainPath,
            Repository repository, ILogger logger, IObjectPropertiesStorage objectPropertiesStorage,
            DataCollectionType dataCollectionType)
            : base(domainPath, repository, objectPropertiesStorage)
        {
            // The list must exist before the handlers run, since both add to it without a null
            // check.
            SetModifiedGroupPolictyRootObjects(new List<ADChangeElem>());
            OnProcessChangingFunc = ProcessChangingHandler;
            OnProcessChangedFunc = ProcessChangedHandler;
        }

        private List<ADChangeElem> GetModifiedGroupPolictyRootObjects()
        {
            return _modifiedGroupPolicyRootObjects;
        }

        private void SetModifiedGroupPolictyRootObjects(List<ADChangeElem> groupPolicyRootObjects)
        {
            _modifiedGroupPolicyRootObjects = groupPolicyRootObjects;
        }

        private void ProcessChangingHandler(ADChangeElem change, IObjectPropertiesContext context)
        {
            // For a removed policy target, the display name is taken from the properties context
            // and added to the change's properties; empty or null values are not added.
            if (change.strObjectType.EqualsCaseInsensitive(GpObjectClasses.GroupPolicyTargetType) &&
                change.ctChangeType == ChangeType.Removed)
            {
                var propertyValue = context.GetPropertyValue(ActiveDirectoryAttributes.DisplayNameAttribute);
                if (!string.IsNullOrEmpty(propertyValue))
                {
                    change.htRWObjProps.Add(ActiveDirectoryAttributes.DisplayNameAttribute,
                        new ADProp(ActiveDirectoryAttributes.DisplayNameAttribute, propertyValue));
                }
            }

            if (change.strObjectType.EqualsCaseInsensitive(GpObjectClasses.GroupPolicyContainer) &&
                change.ctChangeType == ChangeType.Removed)
            {
                // A removed container yields an extra element whose detail records its CN as the
                // old value, with the distinguished name read from the context.
                GetModifiedGroupPolictyRootObjects().Add(CollectGroupPolicyRoots(change,
                    CreateDeletedCnModificationChangeDetails(change, context), context));
            }
        }

        private void ProcessChangedHandler(ADChangeElem change, IObjectPropertiesContext context)
        {
            if (change.strObjectType.EqualsCaseInsensitive(GpObjectClasses.GroupPolicyContainer))
            {
                if (change.ctChangeType == ChangeType.Added &&
                    HasAtLeastOneGpTarget(change))
                {
                    // First cannot fail here because HasAtLeastOneGpTarget has already found such
                    // a detail; only that first matching detail becomes an extra element.
                    var changeDetails = change.arrDetails.Cast<ADChangeDetails>().First(details =>
                        HasAtLeastOneGpTarget(change, details));
                    GetModifiedGroupPolictyRootObjects().Add(CollectGroupPolicyRoots(change, changeDetails));
                }
            }
            AddSecurityDescriptorDetail(change, context);
        }

        private void AddSecurityDescriptorDetail(ADChangeElem change, IObjectPropertiesContext context)
        {
            GpAlertDumpSecurityDescriptorReader.HasSecurityDescriptor(change);
        }

        private static bool HasAtLeastOneGpTarget(ADChangeElem change, ADChangeDetails changeDetails)
        {
            return GroupPolicyChangeMatcher.IsGroupPolicyChange(change.strObjectType, changeDetails.strPropName);
        }

        private static bool HasAtLeastOneGpTarget(ADChangeElem change)
        {
            // True when any detail of the change names a property that GroupPolicyChangeMatcher
            // accepts for the object's type, and false for a change with no details.
            return change.arrDetails.Cast<ADChangeDetails>().Any(changeDetails =>
                HasAtLeastOneGpTarget(change, changeDetails));
        }

        private ADChangeElem CollectGroupPolicyRoots(ADChangeElem change, ADChangeDetails changeDetails)
        {
            ADChangeElem groupPolicyChange =
                ChangeViewHelper.CreateElemDetailAndAddToElem(change, changeDetails);
            return groupPolicyChange;
        }

        private ADChangeElem CollectGroupPolicyRoots(ADChangeElem change, ADChangeDetails changeDetails,
            IObjectPropertiesContext objectPropertiesContext)
        {
            var groupPolicyChange =
                ChangeViewHelper.CreateElemDetailAndAddToElem(change,
                    CreateDeletedCnModificationChangeDetails(change, objectPropertiesContext));
            groupPolicyChange.DistinguishedName = objectPropertiesContext.GetPropertyValue(ActiveDirectoryAttributes.DistinguishedNameAttribute);
            return groupPolicyChange;
        }

        /// <summary>
        /// Builds a detail that describes the CN as an old value only, with no new value, timed
        /// with the change's WhenChanged and when values.
        /// </summary>
        private ADChangeDetails CreateDeletedCnModificationChangeDetails(ADChangeElem change,
            IObjectPropertiesContext context)
        {
            var cn = context.GetPropertyValue(ActiveDirectoryAttributes.CommonNameAttribute);
            Trace.TraceInformation($"Group Policy Change Matcher with {change.ObjectPath} was deleted.");
            Trace.TraceInformation($"Could not get CN {cn} in removed object!");
            return new ADChangeDetails()
            {
                strPropName = ActiveDirectoryAttributes.CommonNameAttribute,
                strPropName_Full = ActiveDirectoryAttributes.CommonNameAttribute,
                strOldValOrigin = cn,
                strOldVal_Full = cn,
                WhenChanged = change.WhenChanged,
                when = change.when
            };
        }

        public override void ProcessChanges(IList<ADChangeElem> changes)
        {
            // Clearing first keeps elements from an earlier batch from being appended again.
            GetModifiedGroupPolictyRootObjects().Clear();
            base.ProcessChanges(changes);
            // These are appended after the base run has finished, so the collected elements are
            // not themselves passed through the base processing of this batch.
            changes.AddRange(GetModifiedGroupPolictyRootObjects());
        }
    }
}
