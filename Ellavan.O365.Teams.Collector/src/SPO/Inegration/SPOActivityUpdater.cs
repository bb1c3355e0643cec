/*
 * Post-processes an SPO activity node after the base updater has run. It relabels actor-recipient
 * activities, moves user targets into the SharingTarget attribute, and relabels resource targets.
 * Update first calls ActivityUpdater.Update and keeps working on the node that call returns. User
 * target children are collected in a list and removed only after the index loop has finished. Any
 * exception is logged together with a dump of the node, and the node is returned in whatever state
 * it has reached.
 */
using System;
using System.Collections.Generic;

using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Collector.SPO.Inegration
{
	public class SPOActivityUpdater : ActivityUpdater
	{
        public SPOActivityUpdater(Common.Configuration.Model.ScopeItem scopeItem, string monitoringPlanId, string monitoringPlanName)
            : base(scopeItem, monitoringPlanId, monitoringPlanName)
        {
        }

        public override IACNode Update(IACNode activityNode) 
		{
			StringComparison comparison;
            try
            {
                // The base result replaces the caller's node, so all later steps and the catch
                // block work on the node the base returned.
                var retVal = base.Update(activityNode);

                activityNode = retVal;

                List<IACNode> removeNodeList = new List<IACNode>();
                if (activityNode.TryFindChildByType(ACObjectTypes.ActorRecipients, out IACNode actorRecipients))
                {
                    IACNodeAttribute activityLabelAttribute = actorRecipients.GetAttribute(EventAttribute.ActivityLabel);
                    var activityLabel = activityLabelAttribute.GetString();
                    comparison = StringComparison.OrdinalIgnoreCase;
                    // Labels that start with "Request" or "Accept" in any case, or that equal
                    // "Expire", are switched to the create action. For example, "RequestAccess"
                    // matches, while "Expired" does not because "Expire" is checked with Equals.
                    if (activityLabel.StartsWith("Request", comparison)
                        || activityLabel.StartsWith("Accept", comparison) || activityLabel.Equals("Expire", comparison))
                    {
                        activityLabelAttribute.SetValue(ActionUsing.CreateActionUsing);
                    }
                }

                 string targetUsers = string.Empty;
                // The plural TargetUsers child is tried first, and TargetUser is used only when
                // TargetUsers is absent.
                if (activityNode.ChildrenDict.TryGetValue(ACObjectTypes.TargetUsers, out IACNode targetUserList)
                    || activityNode.ChildrenDict.TryGetValue(ACObjectTypes.TargetUser, out targetUserList))
                {
                    uint count = targetUserList.GetChildCount();

                    // Children are only marked for removal here, because deleting inside this
                    // index loop would shift the later indices and skip nodes.
                    for(uint i = 0; i < count; ++i)
                    {
                        IACNode node = targetUserList.GetChildByIndex(i);

                        var nodeType = node.GetAttributeString(EventAttribute.NodeType);
                        if (nodeType.Equals(AttributeValues.AreaUser, StringComparison.OrdinalIgnoreCase))
                        {
                            // The name falls back from ObjectUPN to ObjectName to ObjectValue, and
                            // each step runs only when the previous attribute is missing or yields
                            // null.
                            var targetUser = node.CheckAttribute(EventAttribute.ObjectUPN)?.GetString();
                            if (targetUser == null)
                            {
                                targetUser = node.CheckAttribute(EventAttribute.ObjectName)?.GetString() ??
                                 node.CheckAttribute(EventAttribute.ObjectValue)?.GetString();
                            }
                            // Each matching user overwrites the previous value, so with two area
                            // users only the second one's name reaches SharingTarget.
                            targetUsers = targetUser;

                            removeNodeList.Add(node);
                        }
                        else if (nodeType.Equals(AttributeValues.ActionUserResource, StringComparison.OrdinalIgnoreCase))
                        {
                            node.SetAttribute(EventAttribute.ActivityLabel, AttributeValues.ActiveUserRequestAccessTo);
                        }
                        else if (nodeType.Equals(AttributeValues.ActionEveryoneResource, StringComparison.OrdinalIgnoreCase))
                        {
                            node.SetAttribute(EventAttribute.ActivityLabel, AttributeValues.EveryoneRequestAccessTo);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(targetUsers))
                {
                    activityNode.GetAttribute(EventAttribute.SharingTarget).SetValue(targetUsers);
                }

                // removeNodeList is filled only in the branch that found targetUserList, so when
                // no target list exists the loop body never runs.
                foreach (IACNode removeNode in removeNodeList)
                {
                    targetUserList.RemoveChild(removeNode);
                }
            } catch (Exception ex)
            {
                // The exception is not rethrown, so the caller still gets the node back, possibly
                // only partly updated.
                Logger.Warning("Failed to update activity.", ex);
                Logger.Debug(activityNode.ToStringPresentation(true));
            }
            return activityNode;
        }
    }
}
