/*
 * Post-processes an activity record node after the base updater has run, and rewrites it in place.
 * It merges the two team-update operation names into one label and picks an object ID for
 * SystemObjectId. It then runs a collector, chosen by the record's ActionType, over the children
 * of the poll-options or extended-general-information node. Each collector sees every child in
 * turn and marks nodes to drop or builds details to add; only after the walk are those nodes
 * removed and the details appended. Any exception is logged, and the node is returned with
 * whatever changes were already made to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using Ellavan.O365.Teams.Changes.Delivery.AuditCore;
using Ellavan.O365.Teams.Changes.Model;
using Ellavan.AuditCore;

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
    public class AzureActivityUpdater : ActivityUpdater
    {
        public AzureActivityUpdater(Common.Configuration.Model.ScopeItem scopeItem, string monitoringPlanId, string monitoringPlanName)
            : base(scopeItem, monitoringPlanId, monitoringPlanName)
        {
        }

        /// <inheritdoc />
        public override IACNode Update(IACNode activityNode)
        {
            // Holds the value later written to SystemObjectId; while it is null or empty,
            // SystemObjectId is left as it is.
            string objectObjectId = null;
            try
            {
                // The base update runs first, and all the steps below work on the node it returns.
                activityNode = base.Update(activityNode);
                var generalAttrsNode = activityNode.GetAttribute("GeneralInformation");
                var operationTypeAttr = generalAttrsNode.GetString();
                // Both operation names are folded into "Update team" and written back to
                // GeneralInformation, so every later comparison, including those inside the
                // collectors, sees a single label.
                if (operationTypeAttr.Equals("Update team", StringComparison.OrdinalIgnoreCase) || operationTypeAttr.Equals("Update team settings", StringComparison.OrdinalIgnoreCase))
                {
                    operationTypeAttr = "Update team";
                    generalAttrsNode.SetValue(operationTypeAttr);
                }
                // For "Update team" the ID comes from ObjectContext; for any other operation it
                // starts empty and may be filled from a Target child inside the loop.
                objectObjectId = operationTypeAttr.Equals("Update team") ? activityNode.GetAttributeString("ObjectContext") : string.Empty;

                IACNode extendedGeneralAttrsNode;
                // PollOptions is looked up first; when it exists, ExtendedGeneralInformation is
                // not consulted.
                if (activityNode.ChildrenDict.TryGetValue(SubNodeName.PollOptions.GetDescription(), out extendedGeneralAttrsNode)
                || activityNode.ChildrenDict.TryGetValue(SubNodeName.ExtendedGeneralInformation.GetDescription(), out extendedGeneralAttrsNode))
                {
                    // Whichever child matched is renamed to the extended-general-information type,
                    // so a poll-options node ends up under the same type name.
                    extendedGeneralAttrsNode.NodeType = SubNodeName.ExtendedGeneralInformation.GetDescription();
                    IChangeCollector updater = CreateOperationUpdater(
                        (Ellavan.O365.Teams.Changes.Model.ActionType) activityNode.GetAttributeInt32("ActionType"));
                    var arrtsCount = extendedGeneralAttrsNode.GetChildCount();
                    for (uint i = 0; i < arrtsCount; i++)
                    {
                        IACNode subNode = extendedGeneralAttrsNode.GetChildByIndex(i);
                        // The two "no role changes" placeholders are replaced with the Owner and
                        // Guest role texts before the collector sees the node.
                        if (subNode.GetAttributeString("_Text").Equals("No team member role changes", StringComparison.OrdinalIgnoreCase))
                            subNode.SetAttribute("_Text", TeamMemberRole.Owner.GetDescription());
                        else if (subNode.GetAttributeString("_Text").Equals("No guest role changes", StringComparison.OrdinalIgnoreCase))
                            subNode.SetAttribute("_Text", TeamMemberRole.Guest.GetDescription());
                        updater.CollectNode(subNode, operationTypeAttr);
                        // Fallback ID taken from Target children, trying TargetTargetId, then
                        // DisplayName, then Value; a Target that yields null or empty leaves the
                        // ID empty, so the next Target is tried.
                        if (string.IsNullOrEmpty(objectObjectId) && subNode.GetAttributeString("_AttrDef").Equals("Target"))
                            objectObjectId = subNode.CheckAttribute("TargetTargetId")?.GetString()
                                ?? (subNode.CheckAttribute("DisplayName")?.GetString()
                                    ?? subNode.CheckAttribute("Value")?.GetString());
                    }
                    // Removal waits until the indexed walk is over, because removing children
                    // during it would shift the indexes still being read.
                    foreach (var nodeToRemove in updater.GetNodes())
                    {
                        extendedGeneralAttrsNode.RemoveChild(nodeToRemove);
                    }
                    foreach (var detail in updater.GetDetails())
                    {
                        ActivityRecordNodeHelper.AddDetail(extendedGeneralAttrsNode, detail);
                    }
                }
                if (!string.IsNullOrEmpty(objectObjectId))
                    activityNode.GetAttribute("SystemObjectId").SetValue(objectObjectId);
            }
            catch (Exception ex)
            {
                // An exception at any step stops further updates; edits already made to the node
                // are not rolled back, and the node is still returned.
                Logger.Warning("Unable to update azure activity record. Activity record node has been collected wo any updates.", ex);
                Logger.Debug(activityNode.ToStringPresentation(true));
            }
            return activityNode;
        }

        private IChangeCollector CreateOperationUpdater(ActionType actionType)
        {
            switch (actionType)
            {
                case ActionType.Added:
                    return new TeamPropertyCollector();
                case ActionType.Removed:
                    return new ValueChangeCollector();
                case ActionType.Modified:
                    return new TeamPropertyFilterCollector();
                default:
                    return new ChangeCollector();
            }
        }

        /// <summary>
        /// Default collector: GetDetails and GetNodes return the same two list instances every
        /// time, so subclasses append through them; its own CollectNode does nothing.
        /// </summary>
        private class ChangeCollector : IChangeCollector
        {
            private readonly List<IDetail> _details;
            private readonly List<IACNode> _nodes;

            public ChangeCollector()
            {
                _details = new List<IDetail>();
                _nodes = new List<IACNode>();
            }

            public List<IDetail> GetDetails()
            {
                return _details;
            }

            public List<IACNode> GetNodes()
            {
                return _nodes;
            }

            public virtual void CollectNode(IACNode node, string operation)
            {
            }
        }

        /// <summary>
        /// Used for Added records: turns ModifiedProperty children that carry only one of
        /// DisplayName and Value into details, and drops approval-requestor action nodes.
        /// </summary>
        private sealed class TeamPropertyCollector : ChangeCollector
        {
            public override void CollectNode(IACNode node, string operation)
            {
                if (node.NodeType == "ModifiedProperty")
                {
                    if (operation == "Update team")
                        FillTeamProperyValues(node);

                    // A node that has both DisplayName and Value is kept untouched; a node that
                    // lacks either one is replaced by a detail for each value it does have.
                    if (!node.AttributesDict.ContainsKey("DisplayName") || !node.AttributesDict.ContainsKey("Value"))
                    {
                        var oldValue = node.CheckAttribute("DisplayName");
                        if (oldValue != null)
                        {
                            var oldTextValue = oldValue.GetString();
                            var attrDef = node.GetAttributeString("_AttrDef");
                            var propName = node.GetAttributeString("_Text");
                            // DisplayName text goes into the third constructor argument with the
                            // second left null; the Value branch below does the reverse.
                            GetDetails().Add(new PropertyMultipleChange(attrDef, null, oldTextValue, propName));
                        }
                        var newValue = node.CheckAttribute("Value");
                        if (newValue != null)
                        {
                            var newTextValue = newValue.GetString();
                            var attrDef = node.GetAttributeString("_AttrDef");
                            var propName = node.GetAttributeString("_Text");
                            GetDetails().Add(new PropertyMultipleChange(attrDef, newTextValue, null, propName));
                        }
                        GetNodes().Add(node);
                    }
                }
                else if (node.NodeType == "Action"
                         && node.GetAttributeString("_Text").Equals(SubNodeName.ApprovalRequestor.GetDescription(),
                             StringComparison.OrdinalIgnoreCase))
                {
                    // Approval-requestor action nodes are dropped without adding any detail.
                    GetNodes().Add(node);
                }
            }

            /// <summary>
            /// Replaces _Text with the readable label for a known _AttrDef, for example AllowGiphy
            /// becomes "Allow Giphy"; an unknown name leaves _Text unchanged.
            /// </summary>
            private void FillTeamProperyValues(IACNode node)
            {
                if (PropertyNameMapping.Team.TryGetValue(node.GetAttributeString("_AttrDef"), out var propertyName))
                {
                    node.SetAttribute("_Text", propertyName);
                }
            }
        }

        /// <summary>
        /// Used for Removed records: keeps only nodes that still hold a new value and turns
        /// old-value-only properties into name/value details.
        /// </summary>
        private sealed class ValueChangeCollector : ChangeCollector, IChangeCollector
        {
            /// <summary>
            /// For "Update team", this set works as a keep-list: a node whose _AttrDef is not in it
            /// (case-insensitive) is dropped at once.
            /// </summary>
            private HashSet<string> _filteredPropertyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "Access",
                "No team member role changes",
                "No guest role changes"
            };

            public override void CollectNode(IACNode node, string operation)
            {
                var propertyName = node.GetAttributeString("_AttrDef");
                if (operation == "Update team")
                {
                    if (!_filteredPropertyNames.Contains(propertyName))
                    {
                        GetNodes().Add(node);
                        return;
                    }
                }
                if (node.NodeType == "ModifiedProperty")
                {
                    var oldTextValue = node.CheckAttribute("DisplayName")?.GetString();
                    var newTextValue = node.CheckAttribute("Value")?.GetString();
                    // Example: a node with DisplayName "Public" and an empty Value yields a detail
                    // with "Public" and is dropped; with both empty, it is just dropped.
                    if (string.IsNullOrEmpty(oldTextValue) && string.IsNullOrEmpty(newTextValue))
                    {
                        GetNodes().Add(node);
                        return;
                    }
                    if (string.IsNullOrEmpty(newTextValue))
                    {
                        var name = node.GetAttributeString("_Text");
                        GetDetails().Add(new PropertyNameValue(propertyName, oldTextValue, name));
                        GetNodes().Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Used for Modified records: the same keep-list idea, with the visibility names added,
        /// plus reformatting of the old value for "Update team".
        /// </summary>
        private sealed class TeamPropertyFilterCollector : ChangeCollector, IChangeCollector
        {
            private HashSet<string> _filteredPropertyNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                TeamVisibility.Private.GetDescription(),
                TeamVisibility.Public.GetDescription(),
                "Access",
                "Visibility",
                "No team member role changes",
                "No guest role changes"
            };

            public override void CollectNode(IACNode node, string operation)
            {
                var propertyName = node.GetAttributeString("_AttrDef");
                if (operation == "Update team")
                {
                    if (!_filteredPropertyNames.Contains(propertyName))
                    {
                        GetNodes().Add(node);
                        return;
                    }
                }
                if (node.NodeType == "ModifiedProperty")
                {
                    var oldValue = node.CheckAttribute("DisplayName");
                    var newValue = node.CheckAttribute("Value");
                    if (string.IsNullOrEmpty(oldValue?.GetString()) && string.IsNullOrEmpty(newValue?.GetString()))
                    {
                        GetNodes().Add(node);
                    }
                    // The old value runs through PropertyValueMapping, which only changes
                    // "Visibility" entries, and is written back only when the text differs.
                    if (operation == "Update team")
                    {
                        var oldTextValue = oldValue?.GetString();
                        var updatedValue = PropertyValueMapping.FormatTeamPropertyValue(propertyName, oldTextValue);
                        if (!string.Equals(oldTextValue, updatedValue))
                        {
                            oldValue.SetValue(updatedValue);
                        }
                    }
                }
            }
        }

        private interface IChangeCollector
        {
            List<IDetail> GetDetails();
            List<IACNode> GetNodes();
            void CollectNode(IACNode node, string operation);
        }
    }
}
