/*
 * Wraps a caller-supplied IACNode as one monitored item, reading and writing its name, status,
 * details and last-update attributes directly on that node. The constructor first repairs the
 * node: it sets the type, adds a RemoveFromListAction child if none exists and fills missing
 * attributes. Only then does it wrap that child in the RemoveFromListActionNode kept in a field.
 * Replacing the action goes through SetChild, which swaps a copy into the tree before the child is
 * wrapped again. GetNode hands out a deep copy, while Dispose releases the wrapped node itself.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;

namespace Ellavan.UAVR.ConfigurationModel.MonitoredItems
{
    public class MonitoredItemNode : IACNodeCompatible
    {
        /// <summary>
        /// The node passed to the constructor is edited in place by every setter and disposed by
        /// Dispose, so the caller gives up ownership of it.
        /// </summary>
        private readonly IACNode _acNode;
        private RemoveFromListActionNode _removeFromListActionNode;

        /// <summary>
        /// Create an instance of MonitoredItemNode object from converted
        /// node provided by user
        /// </summary>
        /// <param name="node">converted node</param>
        public MonitoredItemNode(IACNode node)
        {
            _acNode = node;
            // Must run before the next line, because it adds the RemoveFromListAction child when
            // that child is missing, so the lookup by name that follows finds one to wrap.
            MakeCorrectNode();
            _removeFromListActionNode = new RemoveFromListActionNode(_acNode.GetChildByName(RemoveFromListActionNode.RemoveFromListActionName));
        }

        private void MakeCorrectNode()
        {
            if (!_acNode.NodeType.Equals(TemplateConstants.NodeType_MonitoredItem))
            {
                _acNode.NodeType = TemplateConstants.NodeType_MonitoredItem;
            }
            if (_acNode.CheckIfNoChildWithName(RemoveFromListActionNode.RemoveFromListActionName))
            {
                _acNode.AddChildNoReturnValue(RemoveFromListActionNode.RemoveFromListActionName);
            }
            // Name, Status and Details default to empty strings when absent, while LastUpdate gets
            // no default, which is why its getter can return null.
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_MonitoredItem_Name) == null)
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_MonitoredItem_Name, string.Empty);
            }
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_MonitoredItem_Status) == null)
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_MonitoredItem_Status, string.Empty);
            }
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_MonitoredItem_Details) == null)
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_MonitoredItem_Details, string.Empty);
            }
        }

        /// <summary>
        /// RemoveFromList action of the MonitoredItem node
        /// </summary>
        public RemoveFromListActionNode RemoveFromListAction
        {
            get
            {
                return _removeFromListActionNode;
            }
            set
            {
                // Releases the wrapper around the child that SetChild is about to remove.
                _removeFromListActionNode.Dispose();
                // The child node is replaced with a copy of the new value's data, and the field
                // then wraps that stored child so later edits through the getter reach the tree.
                SetChild(RemoveFromListActionNode.RemoveFromListActionName, value);
                _removeFromListActionNode = new RemoveFromListActionNode(_acNode.GetChildByName(RemoveFromListActionNode.RemoveFromListActionName));
            }
        }

        private void SetChild(string childName, IACNodeCompatible rules)
        {
            // Each handle from CheckChildByName and GetNode is disposed once used; when no child
            // of that name exists the lookup gives null and nothing is removed.
            using (var ruleListActionNode = _acNode.CheckChildByName(childName))
            {
                if (ruleListActionNode != null)
                {
                    _acNode.RemoveChild(ruleListActionNode);
                }
            }
            using (var ruleListActionNode = rules.GetNode())
            {
                // Renaming the copy makes it findable under childName whatever name the source
                // node carried.
                ruleListActionNode.Name = childName;
                _acNode.AddChild(ruleListActionNode);
            }
        }

        /// <summary>
        /// Name attribute of monitored item
        /// </summary>
        public string Name
        {
            get
            {
                return _acNode.GetAttributeString(TemplateConstants.AttributeName_MonitoredItem_Name);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_MonitoredItem_Name, value);
            }
        }
        /// <summary>
        /// Status attribute of monitored item
        /// </summary>
        public string Status
        {
            get
            {
                return _acNode.GetAttributeString(TemplateConstants.AttributeName_MonitoredItem_Status);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_MonitoredItem_Status, value);
            }
        }
        /// <summary>
        /// Last_Update attribute of monitored item Null - if LastUpdate attribute is not set
        /// </summary>
        public DateTime? LastUpdate
        {
            get
            {
                // An absent attribute gives null; otherwise the stored Int64 is a Windows file
                // time in 100-nanosecond ticks, turned back into a UTC DateTime.
                var lastUpdater = _acNode.CheckAttribute(TemplateConstants.AttributeName_MonitoredItem_LastUpdate);
                if (lastUpdater == null)
                {
                    return null;
                }
                return DateTime.FromFileTimeUtc(lastUpdater.GetInt64());
            }
            set
            {
                // Assigning null is ignored rather than removing the attribute, so once written,
                // LastUpdate does not read null again through this class; ToFileTimeUtc converts a
                // Local-kind value to UTC before storing it.
                if (value != null)
                {
                    _acNode.SetAttribute(TemplateConstants.AttributeName_MonitoredItem_LastUpdate, value.Value.ToFileTimeUtc());
                }
            }
        }
        /// <summary>
        /// Details attribute of monitored item
        /// </summary>
        public string Details
        {
            get
            {
                return _acNode.GetAttributeString(TemplateConstants.AttributeName_MonitoredItem_Details);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_MonitoredItem_Details, value);
            }
        }

        /// <summary>
        /// Get copy of node data.
        /// </summary>
        /// <returns></returns>
        public IACNode GetNode()
        {
            // A deep copy, so edits to the result do not reach this node; MonitoredItemsNode.Add
            // and SetChild dispose such copies after AddChild.
            return _acNode.CloneNode(true);
        }

        public void Dispose()
        {
            if (_acNode != null)
            {
                _acNode.Dispose();
            }
        }
    }
}
