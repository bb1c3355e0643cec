using System;
using Ellavan.AuditCore;

namespace Ellavan.Auditing.Services.UsageStatistics
{
    /// <summary>
    /// Missing from the tree; written from its caller (AuditCoreSender). Builds the store request
    /// for a frame in the layout 039's StatisticsSenderToAuditCore sends for the same records: a
    /// "Service" root, the frame as a "UsageActivityFrame" child named by its Name attribute, and
    /// one such child per value with a Value attribute, nested frames as nested children.
    /// </summary>
    public class StoreRequestCreator
    {
        private const string FrameNodeType = "UsageActivityFrame";
        private readonly Func<string, IACNode> nodeFactory;

        public StoreRequestCreator(Func<string, IACNode> nodeFactory)
        {
            this.nodeFactory = nodeFactory;
        }

        public IACNode Create(UsageActivityFrame frame)
        {
            var request = nodeFactory("Service");
            AddFrame(request, frame.Name, frame);
            return request;
        }

        private static void AddFrame(IACNode parent, string name, UsageActivityFrame frame)
        {
            var node = AddNamedChild(parent, name);
            foreach (var value in frame.Values)
            {
                if (value.Value is UsageActivityFrame nested)
                {
                    AddFrame(node, value.Key, nested);
                    continue;
                }

                var child = AddNamedChild(node, value.Key);
                if (value.Value == null)
                    child.SetEmptyAttribute("Value");
                else
                    child.SetAttribute("Value", Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        private static IACNode AddNamedChild(IACNode parent, string name)
        {
            var child = parent.AddChild(Guid.NewGuid().ToString(), FrameNodeType);
            child.SetAttribute("Name", name);
            return child;
        }
    }
}
