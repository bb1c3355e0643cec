/*
 * Turns an object marked with StatisticsRootAttribute into an AuditCore node tree and sends it
 * through a request processor. Send first builds a "Service" root and adds one child for the
 * object, carrying the root attribute's name and type. It then adds a child for each
 * StatisticsValueAttribute property, recursing into nested objects. Finally it sends the root and
 * passes the request and response text to the optional log callbacks.
 */
using System;
using System.Linq;
using System.Reflection;
using Ellavan.AuditCore;

namespace Ellavan.Common.CollectorStatistics
{
    using Interface;

    public class StatisticsSenderToAuditCore : IStatisticsSender
    {
        readonly Func<string, string, IACNode> _nodeFactory;
        readonly Func<IRequestProcessor> _processorFactory;
        readonly Action<string> _resultLogAction;
        readonly Action<string> _requestLogAction;

        internal StatisticsSenderToAuditCore(
            Func<string, string, IACNode> actionNodeFactory,
            Func<IRequestProcessor> processorFactory,
            Action<string> resultLogAction,
            Action<string> requestLogAction)
        {
            _nodeFactory = actionNodeFactory;
            _processorFactory = processorFactory;
            _resultLogAction = resultLogAction;
            _requestLogAction = requestLogAction;
        }

        public void Send(object statisticsObject)
        {
            // The root and the statistics element are disposed only after SendRequest returns, so
            // the request is built and sent while both are alive. If validation throws, the using
            // blocks still dispose whatever was already created.
            using(var node = _nodeFactory("Service", string.Empty))
            using(var child = CreateStatisticsElement(node, statisticsObject))
            {
                FillChildNode(child, statisticsObject);
                SendRequest(node);
            }
        }

        /// <summary>
        /// This check runs for the top object and again for each nested property value. A non-null
        /// value that is not a string, int or bool reaches it through ProcessProperty, so a
        /// value-type property such as a double is rejected here with ArgumentException.
        /// </summary>
        private void CheckInput(object statisticsObject)
        {
            if(statisticsObject == null)
                throw new ArgumentNullException(nameof(statisticsObject));

            var objType = statisticsObject.GetType();
            if(!objType.IsClass)
                throw new ArgumentException(
                    nameof(statisticsObject) + " should be a class, but class type presented: " + objType.FullName);
        }

        IACNode CreateStatisticsElement(IACNode node, object statisticsObject)
        {
            CheckInput(statisticsObject);

            var attr = (StatisticsRootAttribute)Attribute.GetCustomAttribute(
                statisticsObject.GetType(), typeof(StatisticsRootAttribute));
            if(attr == null)
                throw new ArgumentException(
                    $"{nameof(statisticsObject)} should be marked with {nameof(StatisticsRootAttribute)}");

            // Each element's node name is a fresh GUID, so sibling names never clash; the readable
            // name is stored in the Name attribute instead.
            var stats = node.AddChild(Guid.NewGuid().ToString(), attr.Type);
            stats.SetAttribute("Name", attr.Name);

            return stats;
        }

        private void FillChildNode(IACNode parent, object statisticsObject)
        {
            CheckInput(statisticsObject);

            var props = statisticsObject.GetType().GetProperties();
            // Only public properties that carry StatisticsValueAttribute are written; all other
            // properties are ignored.
            var statsProps = props.Where(
                p => p.GetCustomAttributes(typeof(StatisticsValueAttribute)).Count() == 1);

            foreach(var prop in statsProps.ToList())
            {
                var statsAttr = prop.GetCustomAttribute<StatisticsValueAttribute>();
                ProcessProperty(
                    parent,
                    statsAttr.Name,
                    statsAttr.Type,
                    prop.GetValue(statisticsObject));
            }
        }

        void SendRequest(IACNode node)
        {
            using(var processor = _processorFactory())
            {
                _requestLogAction?.Invoke(node.ToStringPresentation(true));
                using(var response = processor.ProcessRequest(node))
                {
                    // When the processor returns no response, a fixed message is logged instead of
                    // nothing.
                    _resultLogAction?.Invoke(response?.ToStringPresentation(true) ?? "No response was returned.");
                }
            }
        }

        void ProcessProperty(IACNode node, string name, string type, object value)
        {
            using(var child = node.AddChild(Guid.NewGuid().ToString(), type))
            {
                child.SetAttribute("Name", name);
                // The order of the cases matters. A string, int or bool becomes a text Value: an
                // int 5 gives "5" and a bool true gives "True". Any other non-null value becomes a
                // nested subtree through FillChildNode, and only null falls through to an empty
                // Value attribute.
                switch(value)
                {
                    case string s:
                        child.SetAttribute("Value", s);
                        break;
                    case int i:
                        child.SetAttribute("Value", i.ToString());
                        break;
                    case bool b:
                        child.SetAttribute("Value", b.ToString());
                        break;
                    case object o:
                        FillChildNode(child, o);
                        break;
                    default:
                        child.SetEmptyAttribute("Value");
                        break;
                }
            }
        }
    }
}
