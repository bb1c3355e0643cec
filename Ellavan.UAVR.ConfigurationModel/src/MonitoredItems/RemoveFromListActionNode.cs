/*
 * Wraps the node of a monitored item's remove action, exposing a NeedAction flag and an Id stored
 * as attributes on it. The constructor repairs the node in place before any property is read.
 * GetNode hands out deep copies, while Dispose releases the wrapped node.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.UAVR.ConfigurationModel;

namespace Ellavan.UAVR.ConfigurationModel.MonitoredItems
{
    public class RemoveFromListActionNode : IACNodeCompatible
    {
        public const string RemoveFromListActionName = "RemoveFromListAction";
        private readonly IACNode _acNode;

        /// <summary>
        /// Create an instance of RemoveFromListAction object from converted
        /// node provided by user
        /// </summary>
        /// <param name="node">converted node</param>
        public RemoveFromListActionNode(IACNode node)
        {
            _acNode = node;
            MakeCorrectNode();
        }

        private void MakeCorrectNode()
        {
            // Name and node type are both forced to RemoveFromListActionName; MonitoredItemNode
            // finds this child by that name, so a node under another name would not be found
            // again.
            if (!_acNode.Name.Equals(RemoveFromListActionName))
            {
                _acNode.Name = RemoveFromListActionName;
            }
            if (!_acNode.NodeType.Equals(RemoveFromListActionName))
            {
                _acNode.NodeType = RemoveFromListActionName;
            }
            // Missing attributes default to a NeedAction of false and an empty Id, so on a freshly
            // repaired node the getters below have a value to read.
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_Action_NeedAction) == null)
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Action_NeedAction, false);
            }
            if (_acNode.CheckAttribute(TemplateConstants.AttributeName_Action_RemoveId) == null)
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Action_RemoveId, string.Empty);
            }
        }
        /// <summary>
        /// Should the application remove said monitored item?
        /// </summary>
        public bool NeedAction
        {
            get
            {
                return _acNode.GetAttributeBool(TemplateConstants.AttributeName_Action_NeedAction);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Action_NeedAction, value);
            }
        }
        /// <summary>
        /// Monitored item id
        /// </summary>
        public string Id
        {
            get
            {
                return _acNode.GetAttributeString(TemplateConstants.AttributeName_Action_RemoveId);
            }
            set
            {
                _acNode.SetAttribute(TemplateConstants.AttributeName_Action_RemoveId, value);
            }
        }

        /// <summary>
        /// Get copy of node data.
        /// </summary>
        /// <returns></returns>
        public IACNode GetNode()
        {
            // A deep copy; MonitoredItemNode.SetChild renames a copy like this, adds it to the
            // parent and then disposes it.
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
