/*
 * Turns management API audit events (MaapiAzureAdEvent) into AzureAdChange records that carry a
 * list of change details. Entry points pick a path by comparing the event's operation name
 * case-insensitively. Member and manager style operations go through one shared builder that reads
 * a linked object's name and id from prefixed properties. Other operations are converted property
 * by property: a chain of detail builders is tried first, and a generic detail is the fallback.
 * Apart from logon events, every change starts from BuildBaseChange, which fills name, initiator,
 * time, object type and object guid. Most paths end by switching the change to on-premise
 * origination when the properties show a sync.
 */
using Ellavan.Auditing.Services.Lists;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    internal partial class MaapiBasedChangeCreator
    {
        /// <summary>
        /// Matched case-insensitively in CreateChangeFromMatchingEvent to pick the add/remove
        /// member path.
        /// </summary>
        internal const string OpAddMemberToGroup = "Add member to group";
        internal const string OpRemoveMemberFromGroup = "Remove member from group";
        /// <summary>
        /// The two operations treated as simple changes with no properties; it also seeds
        /// groupEventNames.
        /// </summary>
        private static readonly List<string> retentionEventNames;

        /// <summary>
        /// Built with OrdinalIgnoreCase, unlike changeNames and nonAliasPropertyNames, which use
        /// the default case-sensitive comparer.
        /// </summary>
        private static readonly HashSet<string> groupEventNames;

        /// <summary>
        /// An alias property whose Alias is in this set is skipped when details are generated from
        /// properties.
        /// </summary>
        private static readonly HashSet<string> changeNames;

        /// <summary>
        /// A property with any of these names is skipped whatever its type; every entry is also in
        /// changeNames.
        /// </summary>
        private static readonly HashSet<string> nonAliasPropertyNames;

        /// <summary>
        /// Stays null if loading fails in the constructor; BuildBaseChange then falls back to the
        /// default object type.
        /// </summary>
        private INameContainer itemNameContainer;

        /// <summary>
        /// Order matters: for each property, the first builder whose TryBuild succeeds supplies the
        /// details.
        /// </summary>
        private IEnumerable<MaapiChangeDetailBuilder> propToDetailBuilders;

        /// <summary>
        /// Fills the static sets before any static method such as IsSimpleChangeWithNoProps can
        /// read them.
        /// </summary>
        static MaapiBasedChangeCreator()
        {
            retentionEventNames = new List<string>{ OpRetentionRuleCreated, OpRetentionRuleUpdated };
            groupEventNames = new HashSet<string>(retentionEventNames, StringComparer.OrdinalIgnoreCase);

            changeNames = new HashSet<string>
                          {
                              ManagerAdded,
                              ManagerRemoved,
                              OpLicenseCreated,
                              OpLicenseUpdated,
                              OpLicenseTemplateCreated,
                              OpLicenseTemplateCreatedFromOnPremise,
                              OpLicenseTemplateModified
                          };

            nonAliasPropertyNames = new HashSet<string>
                          {
                              ManagerAdded,
                              ManagerRemoved,
                              OpLicenseCreated,
                              OpLicenseUpdated
                          };
        }

        /// <summary>
        /// A null event gives false; otherwise the result is true only when the operation matches
        /// one of the two retention operation names, ignoring case.
        /// </summary>
        public static bool IsSimpleChangeWithNoProps(MaapiAzureAdEvent maapiEvent)
        {
            if (maapiEvent == null) return false;

            return retentionEventNames.Any(it => it.EqualsOrdinalIgnoreCase(maapiEvent.Operation));
        }

        /// <summary>
        /// Builders are tried in this order: license, new manager, then the group add-member and
        /// remove-member multi-string builders. The name container loads last, and a failure there
        /// does not stop construction.
        /// </summary>
        public MaapiBasedChangeCreator(IEnumerable<Sku> skuList)
        {
            this.propToDetailBuilders = new List<MaapiChangeDetailBuilder>
            {
                new AssignedLicenseDetailsBuilder(skuList),
                new NewManagerDetailBuilder(),
                new MultiStringDetailBuilder(MaapiEvent.Operation.GroupAddMember, LinkedGroupMemberAdded),
                new MultiStringDetailBuilder(MaapiEvent.Operation.GroupRemoveMember, LinkedGroupMemberRemoved)
            };

            this.LoadItemNameConatiner();
        }

        /// <summary>
        /// Any exception while locating or loading the name container is only traced as a warning,
        /// so the field keeps its previous value, which is null on first load.
        /// </summary>
        private void LoadItemNameConatiner()
        {
            try
            {
                string path = ListsUtils.GetFilePathByExecModule("AzureAd");
                ObjectNameContainer result = PropNamesContainersLoader.LoadObjectContainer(path);
                this.itemNameContainer = result;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Error while load '*.nc' for all categories: " + ex.ToString());
            }
        }

        /// <summary>
        /// The &amp;&amp; binds tighter than ||, so the result is true for a non-null property
        /// whose name is in nonAliasPropertyNames, or for an alias property whose Alias is in
        /// changeNames.
        /// </summary>
        private static bool IsAliasProperty(ManagementApi.MaapiProperty property)
        {
            return property != null && (nonAliasPropertyNames.Contains(property.Name) || property is ManagementApi.MaapiAliasProperty maapiAliasProperty && changeNames.Contains(maapiAliasProperty.Alias));
        }

        /// <summary>
        /// Removes every MaapiAliasProperty from the event's own property list in place and returns
        /// the removed ones. Walking backwards keeps the unvisited indexes valid after each
        /// RemoveAt. The result is in reverse order: aliases at positions 1 and 3 come back as [3,
        /// 1].
        /// </summary>
        public static IEnumerable<ManagementApi.MaapiProperty> CutAliasProperties(ManagementApi.MaapiAzureAdEvent maapiEvent)
        {
            var aliasProps = new List<ManagementApi.MaapiProperty>();
            for(int pos = maapiEvent.Properties.Count-1; pos >= 0; pos--)
            {
                var aliasProperty = maapiEvent.Properties[pos] as ManagementApi.MaapiAliasProperty;
                if (aliasProperty == null) continue;

                maapiEvent.Properties.RemoveAt(pos);
                aliasProps.Add(aliasProperty);
            }
            return aliasProps;
        }

        /// <summary>
        /// MaapiPropProcessor sees the full list and the change before any details are added. Each
        /// property that is not skipped then yields exactly one set of details.
        /// </summary>
        public AzureAdChange CreateChangeFromProperties(ManagementApi.MaapiAzureAdEvent maapiEvent, IList<ManagementApi.MaapiProperty> properties)
        {
            AzureAdChange change = this.BuildBaseChange(maapiEvent);
            ManagementApi.MaapiPropProcessor.ProcessMaapiAzureEventProperties(properties, change);

            foreach (var prop in properties)
            {
                // Skipped properties still reach MaapiPropProcessor and the origination check;
                // only detail generation ignores them.
                if (IsAliasProperty(prop)) continue;

                bool isAdded = false;
                foreach (var builder in this.propToDetailBuilders)
                {
                    if (builder.TryBuild(prop, out var details))
                    {
                        change.ChangeDetails.AddRange(details);
                        isAdded = true;
                        // Stops at the first accepting builder so that a property is never
                        // described twice.
                        break;
                    }
                }

                if (!isAdded)
                {
                    // The fallback detail uses prop.Name as both display and internal name, with
                    // type NotApplicable, and copies current and previous values in their existing
                    // order.
                    var changeDetail = this.BuildChangeDetail(prop.Name);
                    AddValues(changeDetail.CurrentValues, prop.CurrentValue);
                    AddValues(changeDetail.PreviousValues, prop.PreviousValue);
                    change.ChangeDetails.Add(changeDetail);
                }
            }

            // Runs on the list passed in, which may differ from maapiEvent.Properties when the
            // caller cut aliases out first.
            SetOriginationIfRequired(properties, change);

            return change;
        }

        /// <summary>
        /// Only ever upgrades to OnPremise and never resets it; a null change or list does nothing.
        /// </summary>
        private static void SetOriginationIfRequired(IList<ManagementApi.MaapiProperty> allProperties, AzureAdChange change)
        {
            if (change == null || allProperties == null) return;
            if (change.Origination == Origination.OnPremise) return;

            if(ManagementApi.AzureAdEventOriginationHelper.IsSyncedFromOnPrem(allProperties))
                change.Origination = Origination.OnPremise;
        }

        /// <summary>
        /// Unmatched events read the linked member from properties named with the linked-event
        /// prefix.
        /// </summary>
        public AzureAdChange CreateChangeFromNotMatchedEvent(MaapiAzureAdEvent maapiEvent)
        {
            return this.CreateChangeFromMatchingEvent(maapiEvent, TechnicalResources.LinkedEventPropertyPrefix);
        }

        /// <summary>
        /// Matched group events read the member from properties named with the group-event prefix;
        /// otherwise the path is the same as for unmatched events.
        /// </summary>
        public AzureAdChange CreateChangeFromEvent(ManagementApi.MaapiAzureAdEvent maapiEvent)
        {
            return this.CreateChangeFromMatchingEvent(maapiEvent, TechnicalResources.GroupEventPropertyPrefix);
        }

        /// <summary>
        /// Any exception is traced and swallowed, so callers get whatever change had been assigned,
        /// usually null.
        /// </summary>
        private AzureAdChange CreateChangeFromMatchingEvent(ManagementApi.MaapiAzureAdEvent maapiEvent, string eventPropertyPrefix)
        {
            AzureAdChange change = null;

            try
            {
                if (maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpAddMemberToGroup) || maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpRemoveMemberFromGroup))
                {
                    // Always uses ClearManager as the detail name for both member operations. This
                    // builder can return null, and SetOriginationIfRequired then does nothing.
                    change = this.CreateChangeFromAddRemoveMemberEvent(maapiEvent, eventPropertyPrefix, ClearManager);

                }
                else
                {
                    // Uses the event's full property list, alias properties included.
                    change = this.CreateChangeFromProperties(maapiEvent, maapiEvent.Properties);
                }
                SetOriginationIfRequired(maapiEvent?.Properties, change);

            }
            catch (Exception ex)
            {
                Trace.TraceError("Unexpected error: {0}", ex.ToString());
            }
            return change;
        }

        /// <summary>
        /// Case-insensitive membership test against the two retention operation names.
        /// </summary>
        public bool MatchingEventBased(ManagementApi.MaapiAzureAdEvent maapiEvent)
        {
            return groupEventNames.Contains(maapiEvent.Operation);
        }

        /// <summary>
        /// The first branch whose operation matches wins. An unlisted operation, or an exception
        /// thrown before a change was assigned, leaves change null, so the method returns false.
        /// </summary>
        public bool TryCreateEventBasedChange(ManagementApi.MaapiAzureAdEvent maapiEvent, out AzureAdChange change)
        {
            change = null;
            try
            {
                if (maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpRetentionRuleCreated))
                {
                    change = this.CreateChangeFromExternalAccessRoleChangeEvent(maapiEvent);
                }
                else if (maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpRetentionRuleUpdated))
                {
                    change = this.CreateChangeFromLogonInfo(maapiEvent);
                }
                else if (maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpLicenseRemoved) || maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpLicenseAdded))
                {
                    change = this.CreateChangeFromManagerWasRemovedEvent(maapiEvent);
                }
                else if (maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpAddExternalAccessRoleToDirectoryObjects) || maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpRemoveExternalAccessRoleFromDirectoryObjects))
                {
                    change = this.CreateChangeFromManagerWasRemovedEvent(maapiEvent);
                }
                else if (maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpSetManager) || maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpChangeManager))
                {
                    change = this.CreateChangeFromManagerChangedEvent(maapiEvent);
                }
                else if (maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpReplaceManager) || maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpReassignManager))
                {
                    change = this.CreateChangeFromManagerReplacedEvent(maapiEvent);
                }
                else if (maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpAccountLicensesAssigned))
                {
                    // Unlike the CutAliasProperties flow, all properties are passed here, so alias
                    // filtering relies only on IsAliasProperty.
                    change = this.CreateChangeFromProperties(maapiEvent, maapiEvent.Properties);
                }
                else if (maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpLicenseReprocessing))
                {
                    change = this.CreateChangeFromEventWithProperties(maapiEvent);
                }
                else if (maapiEvent.Operation.EqualsOrdinalIgnoreCase(OpCompanyInformationChanged))
                {
                    change = this.CreateChangeFromCompanyInfo(maapiEvent);
                }

                SetOriginationIfRequired(maapiEvent?.Properties, change);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Unexpected error: {0}", ex.ToString());
            }

            return change != null;
        }
        /// <summary>
        /// Handles only UserLogon events and builds the change directly, without BuildBaseChange,
        /// so it gets no object-type lookup, no guid and no origination check. The initiator falls
        /// back to UserId when the actor is missing or its account is empty. Each property becomes
        /// a LogonProperty whose current values are joined with single spaces, so ["a","b"] gives
        /// "a b"; previous values are ignored.
        /// </summary>
        public bool TryCreateLogonChange(ManagementApi.MaapiAzureAdEvent maapiEvent, out AzureAdChange change)
        {
            change = null;
            if(maapiEvent.EventType == MaapiEvent.EventType.UserLogon)
            {
                change = new AzureAdChange();
                change.ObjectType = TechnicalResources.UserLogon;
                change.ObjectPath = maapiEvent.Workload.ToString();
                change.Subject.OriginatingServer = maapiEvent.Workload.ToString();

                change.Subject.Initiator = maapiEvent.Actor?.AccountIdentity;      
                if(string.IsNullOrEmpty(change.Subject.Initiator))
                {
                    change.Subject.Initiator = maapiEvent.UserId;
                }
                change.Subject.ModificationTime = maapiEvent.TimeGenerated;

                change.Action = maapiEvent.Succeeded ? ActionType.Success: ActionType.Failed;

                foreach(var prop in maapiEvent.Properties)
                {
                    change.LogonInfo.Properties.Add(new LogonProperty { IntName =prop.Name , Value = string.Join(" ",prop.CurrentValue.ToArray())});
                }
            }
            return change != null;
        }
        /// <summary>
        /// Property names are the prefix plus a fixed suffix. A parsable id overrides the guid from
        /// BuildBaseChange. If the name property is absent, the id text is used as the name: with
        /// only an id property holding a GUID, ObjectGuid gets that GUID and Name and ObjectPath
        /// get its text. With neither property, or with an empty target account, the error is
        /// traced and the result is null.
        /// </summary>
        private AzureAdChange CreateChangeFromAddRemoveMemberEvent(ManagementApi.MaapiAzureAdEvent maapiEvent, string eventPropertyPrefix, string operation)
        {
            AzureAdChange change = this.BuildBaseChange(maapiEvent);

            var memberName = GetEventPropertyValue(maapiEvent.Properties, eventPropertyPrefix + TechnicalResources.GroupMemberNameSuffix);

            var memberIdProp = GetEventPropertyValue(maapiEvent.Properties, eventPropertyPrefix + TechnicalResources.ObjectIdSuffix);

            if (memberIdProp != null && Guid.TryParse(memberIdProp.GetSingleValue(true), out Guid memberId))
            {
                change.ObjectGuid = memberId;
            }

            string linkedMemberName;

            if (memberName != null)
                linkedMemberName = memberName.GetSingleValue(true);
            else
                linkedMemberName = memberIdProp?.GetSingleValue(true);

            if (linkedMemberName == null)
            {
                Trace.TraceError(string.Format(StringResourceKey.Error_UnableToGetLinkedObjectNameFromEvent, maapiEvent.Id, maapiEvent.Operation));
                return null;
            }

            string memberAccount = maapiEvent.Target.AccountIdentity;
            if (string.IsNullOrEmpty(memberAccount))
            {
                Trace.TraceError(string.Format(StringResourceKey.Error_UnableToGetLinkedObjectAccountFromEvent, maapiEvent.Id, maapiEvent.Operation));
                return null;
            }

            change.Name = linkedMemberName;
            change.ObjectPath = linkedMemberName;

            // The detail is added even when the checks below match neither prefix; it then has no
            // values.
            var changeDetail = this.BuildChangeDetail(operation, DetailValueType.SingleString);
            change.ChangeDetails.Add(changeDetail);

            // StartsWith with no comparison argument is case-sensitive and culture-sensitive,
            // unlike the ignore-case checks used elsewhere. A changed manager's account becomes a
            // current value, and a removed one becomes a previous value.
            if (IsManagerChangedOperation(maapiEvent.Operation))
            {
            	changeDetail.CurrentValues.Add(new AzureAdValue { Value = memberAccount });
            }
            else if(IsManagerRemovedOperation(maapiEvent.Operation))
            {
                changeDetail.PreviousValues.Add(new AzureAdValue { Value = memberAccount });
            }

            return change;
        }

        private AzureAdChange CreateChangeFromManagerChangedEvent(MaapiAzureAdEvent maapiEvent)
        {
            return this.CreateChangeFromAddRemoveMemberEvent(maapiEvent, IdPropertyName, ChangeManager);
        }

        private AzureAdChange CreateChangeFromManagerWasRemovedEvent(MaapiAzureAdEvent maapiEvent)
        {
            return this.CreateChangeFromAddRemoveMemberEvent(maapiEvent, OldIdPropertyName, ClearManager);
        }

        private AzureAdChange CreateChangeFromManagerReplacedEvent(MaapiAzureAdEvent maapiEvent)
        {
            // Passes OldIdPropertyName as the detail name, not as a property prefix.
            return this.CreateChangeFromAddRemoveMemberEvent(maapiEvent, IdPropertyName, OldIdPropertyName);
        }

        private static bool IsManagerChangedOperation(string operation)
        {
            return operation.StartsWith(MaapiEvent.Operation.UpdateUserManager);
        }

        private static bool IsManagerRemovedOperation(string operation)
        {
            return operation.StartsWith(MaapiEvent.Operation.RemoveUserManager);
        }

        /// <summary>
        /// Looks for the first alias property with Alias ManagerAdded and name
        /// OldLicenseTypePropertyName, both compared ignoring case. If one is found, each of its
        /// values is mapped through GetSkuName, with the value passed as both arguments, into a
        /// PreviousLicense detail. The empty internal name falls back to PreviousLicense. Without
        /// such a property, the change has no details.
        /// </summary>
        private AzureAdChange CreateChangeFromEventWithProperties(MaapiAzureAdEvent maapiEvent)
        {
            AzureAdChange change = this.BuildBaseChange(maapiEvent);

            var prevProp = maapiEvent.Properties.FirstOrDefault(_ => _ is ManagementApi.MaapiAliasProperty aliasProp && aliasProp.Alias.EqualsOrdinalIgnoreCase(ManagerAdded) && _.Name.EqualsOrdinalIgnoreCase(OldLicenseTypePropertyName));
            if (prevProp != null)
            {
                var changeDetail = this.BuildChangeDetail(PreviousLicense, DetailValueType.NotApplicable, string.Empty);
                prevProp.CurrentValue.ForEach(_ => changeDetail.CurrentValues.Add(new AzureAdValue { Value = AzureAdHelper.ServicePlanNamesContainer.GetSkuName(_, _) }));
                prevProp.PreviousValue.ForEach(_ => changeDetail.PreviousValues.Add(new AzureAdValue { Value = AzureAdHelper.ServicePlanNamesContainer.GetSkuName(_, _) }));
                change.ChangeDetails.Add(changeDetail);
            }

            return change;
        }

        /// <summary>
        /// Picks one message that serves as both display and internal name of a value-less detail.
        /// An empty actor guid, or an account ending with the app id, gives UserUnknown; anything
        /// else gives MaapiLogin_Unknown.
        /// </summary>
        private AzureAdChange CreateChangeFromExternalAccessRoleChangeEvent(MaapiAzureAdEvent maapiEvent)
        {
            string accessRoleModifiedDirecrtoryObjectsIds = string.Empty;
            AzureAdChange change = this.BuildBaseChange(maapiEvent);
            if (maapiEvent.Actor.Guid == Guid.Empty || maapiEvent.Actor.AccountIdentity.EndsWith(TechnicalResources.NextGenMailBoxSupportAppId, StringComparison.OrdinalIgnoreCase))
            {
                accessRoleModifiedDirecrtoryObjectsIds = ChangeValue.UserUnknown;
            }
            else
            {
                accessRoleModifiedDirecrtoryObjectsIds = ConfigurationMessage.MaapiLogin_Unknown;
            }

            var changeDetail = this.BuildChangeDetail(accessRoleModifiedDirecrtoryObjectsIds, DetailValueType.MultiString, accessRoleModifiedDirecrtoryObjectsIds);
            change.ChangeDetails.Add(changeDetail);

            return change;
        }

        /// <summary>
        /// Sets origination explicitly both ways. The caller's later SetOriginationIfRequired
        /// checks the same properties, so it cannot flip the result.
        /// </summary>
        private AzureAdChange CreateChangeFromLogonInfo(ManagementApi.MaapiAzureAdEvent maapiEvent)
        {
            var change = this.BuildBaseChange(maapiEvent);
            string userInfo = string.Empty;

            bool isSyncFromOnPremise = false;
            if (ManagementApi.AzureAdEventOriginationHelper.IsSyncedFromOnPrem(maapiEvent?.Properties))
            {
                userInfo = ChangeValue.SuccessfulSyncFromOnPremUser;
                isSyncFromOnPremise = true;
            }
            else
            {
                userInfo = ConfigurationMessage.MaapiLogin_Message;
            }
            var changeDetail = this.BuildChangeDetail(userInfo, DetailValueType.MultiString, userInfo);
            change.ChangeDetails.Add(changeDetail);
            change.Origination = isSyncFromOnPremise ? Origination.OnPremise : Origination.AzureAd;
            return change;
        }

        /// <summary>
        /// The detail is built before the base change; the order has no effect because the two do
        /// not interact until the detail is added.
        /// </summary>
        private AzureAdChange CreateChangeFromCompanyInfo(ManagementApi.MaapiAzureAdEvent maapiEvent)
        {
            var changeDetail = this.BuildChangeDetail(ConfigurationMessage.BasicCompanyInformationChanged, DetailValueType.MultiString, CompanyInfoPropertyNameInternal);
            var change = this.BuildBaseChange(maapiEvent);
            change.ChangeDetails.Add(changeDetail);
            change.Origination = Origination.AzureAd;
            return change;
        }

        /// <summary>
        /// Appends one AzureAdValue per string, keeping the input order.
        /// </summary>
        private static void AddValues(List<AzureAdValue> values, IEnumerable<string> newValues)
        {
            values.AddRange(newValues.Select(_ => new AzureAdValue { Value = _ }));
        }

        /// <summary>
        /// Returns the first property whose name matches ignoring case, or null when none matches.
        /// </summary>
        private static ManagementApi.MaapiProperty GetEventPropertyValue(IEnumerable<ManagementApi.MaapiProperty> properties, string propertyName)
        {
            return properties.FirstOrDefault(_ => _.Name.EqualsOrdinalIgnoreCase(propertyName));
        }

        /// <summary>
        /// The object type comes from the name container, keyed by operation, with AzureADObject
        /// used when the container is missing or has no entry. The type must be set before the guid
        /// lookup because the fallback property name is built from it.
        /// </summary>
        private AzureAdChange BuildBaseChange(ManagementApi.MaapiAzureAdEvent maapiEvent)
        {
            AzureAdChange change = new AzureAdChange();
            string objectName = maapiEvent.Target.AccountIdentity;
            change.Name = objectName;
            change.ObjectPath = objectName;
            change.Action = OperationTypeConverter.ConvertToChange(maapiEvent.OperationType);
            change.Subject.Initiator = maapiEvent.Actor.AccountIdentity;
            change.Subject.ModificationTime = maapiEvent.TimeGenerated;
            change.Subject.OriginatingServer = maapiEvent.Workload.ToString();  
            string objectType = this.itemNameContainer?.ItemName(maapiEvent.Operation);
            change.ObjectType = string.IsNullOrEmpty(objectType) ? TechnicalResources.AzureADObject : objectType;
            // Guid sources in priority order: the event's ObjectId, then the property named
            // ObjectType plus ObjectIdSuffix, then a non-empty target guid. If all three fail,
            // ObjectGuid keeps its default.
            if(Guid.TryParse(maapiEvent.ObjectId, out Guid objectId))
            {
                change.ObjectGuid = objectId;
            }
            else
            {
                var objectIdProp = GetEventPropertyValue(maapiEvent.Properties, change.ObjectType+TechnicalResources.ObjectIdSuffix);
                if(objectIdProp!=null && Guid.TryParse(objectIdProp.GetSingleValue(true), out objectId))
                {
                    change.ObjectGuid = objectId;
                }
                else
                if(maapiEvent.Target!= null && maapiEvent.Target?.Guid is Guid targetGuid && targetGuid != Guid.Empty)
                {
                    change.ObjectGuid = maapiEvent.Target.Guid;
                }
            }
         
            return change;
        }

        /// <summary>
        /// When the internal name is null or empty, it falls back to the display name, so
        /// BuildChangeDetail("X") gives "X" for both names.
        /// </summary>
        private AzureAdChangeDetail BuildChangeDetail(string propName, DetailValueType detailValueType = DetailValueType.NotApplicable, string propNameInternal = null)
        {
            AzureAdChangeDetail changeDetail = new AzureAdChangeDetail();
            changeDetail.PropertyType = detailValueType;
            changeDetail.PropertyName = propName;
            changeDetail.PropertyNameInternal = string.IsNullOrEmpty(propNameInternal) ? propName : propNameInternal;
            return changeDetail;
        }
    }
}
