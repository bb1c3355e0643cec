/*
 * Builds request trees of NODE elements that carry name and value attributes, and uploads them to
 * the AuditJournalService. The static formatters turn identifiers, string details and counter
 * columns into one frame each, and CreateNode converts each counter value to an attribute by its
 * runtime type. Send gathers frames under a STUFFRAMES root and raises BeforeUploadEvent. It then
 * sends the tree through a client opened for the call and raises AfterUploadEvent with the
 * response. Any exception on that path goes to OnSendExceptionEvent instead of the caller.
 */
using Ellavan.AuditCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.Common.UsageStatistics.Aggregators;

namespace Ellavan.Common.UsageStatistics
{
    /// <summary>
    /// A named group of counters: Name becomes a child node and each item a name/value node under
    /// it, with values limited to the types CreateNode accepts.
    /// </summary>
    public struct CounterColumn
    {
        public string Name;
        public IEnumerable<KeyValuePair<string, object>> Items;
    }
    public interface IUsageStatisticSender
    {
        void Send(IEnumerable<IACNode> frameNodes);
    }

    public class UsageStatisticSender : IUsageStatisticSender
    {
        public delegate void BeforeUpload(IACNode requestNode);
        public delegate void AfterUpload(IACNode repsonseNode);
        public delegate void OnSendException(IACNode requestNode, Exception exception);


        private BeforeUpload beforeUploadEvent;
        /// <summary>
        /// Receives the complete STUFFRAMES tree just before it is sent. The add and remove
        /// accessors here and below swap the delegate with a compare-exchange loop, retrying while
        /// another thread changed it, so subscribing needs no lock.
        /// </summary>
        public event BeforeUpload BeforeUploadEvent
        {
            add
            {
                BeforeUpload me = beforeUploadEvent;
                BeforeUpload comparand;
                do
                {
                    comparand = me;
                    var src =
                        (BeforeUpload)Delegate.Combine(comparand, value);
                    me = Interlocked.CompareExchange(ref beforeUploadEvent,
                        src, comparand);
                } while ((object)me != (object)comparand);
            }
            remove
            {
                BeforeUpload me = beforeUploadEvent;
                BeforeUpload comparand;
                do
                {
                    comparand = me;
                    var src =
                        (BeforeUpload)Delegate.Remove(comparand, value);
                    me = Interlocked.CompareExchange(ref beforeUploadEvent, src,
                        comparand);
                } while ((object)me != (object)comparand);
            }
        }

        private AfterUpload afterUploadEvent;
        /// <summary>
        /// Receives the service response, raised while the client is still open.
        /// </summary>
        public event AfterUpload AfterUploadEvent
        {
            add
            {
                AfterUpload me = afterUploadEvent;
                AfterUpload comparand;
                do
                {
                    comparand = me;
                    var src = (AfterUpload) Delegate.Combine(comparand, value);
                    me = Interlocked.CompareExchange(ref afterUploadEvent, src,
                        comparand);
                } while ((object)me != (object)comparand);
            }
            remove
            {
                AfterUpload me = afterUploadEvent;
                AfterUpload comparand;
                do
                {
                    comparand = me;
                    var src = (AfterUpload) Delegate.Remove(comparand, value);
                    me = Interlocked.CompareExchange(ref afterUploadEvent, src,
                        comparand);
                } while ((object)me != (object)comparand);
            }
        }

        private static readonly object sendFrameLock = new object();
        /// <summary>
        /// Because this is false, Send neither takes nor releases sendFrameLock, so concurrent
        /// sends are not serialized.
        /// </summary>
        private static readonly bool ENABLE_SENDING_LOCK_FLAG = false;

        private OnSendException onSendExceptionEvent;
        /// <summary>
        /// Receives the exception together with the partial request tree, or null if the root was
        /// not yet created; without subscribers the exception is dropped.
        /// </summary>
        public event OnSendException OnSendExceptionEvent
        {
            add
            {
                OnSendException me = onSendExceptionEvent;
                OnSendException comparand;
                do
                {
                    comparand = me;
                    var src = (OnSendException) Delegate.Combine(comparand, value);
                    me = Interlocked.CompareExchange(ref onSendExceptionEvent,
                        src, comparand);
                } while ((object)me != (object)comparand);
            }
            remove
            {
                OnSendException me = onSendExceptionEvent;
                OnSendException comparand;
                do
                {
                    comparand = me;
                    var src = (OnSendException) Delegate.Remove(comparand, value);
                    me = Interlocked.CompareExchange(ref onSendExceptionEvent,
                        src, comparand);
                } while ((object)me != (object)comparand);
            }
        }

        /// <summary>
        /// Builds one frame named frameName. Children are keyed by name in childCache, so the first
        /// node with a given name wins. Null ids are omitted, a detail reusing an earlier name is
        /// skipped, and a column matching an existing child adds its items under that child.
        /// Example: details x=1 and x=2 yield one x node with value 1, and a column named x then
        /// nests its items beneath it. Null keys or names make the dictionary throw, and CreateNode
        /// throws for an unsupported item value.
        /// </summary>
        public static IACNode FormatStoreRequestFrame(string frameName, 
                                                      string auditSystemId, 
                                                      string monitoringPlanId, 
                                                      IEnumerable<KeyValuePair<string, string>> details,
                                                      params CounterColumn[] columns)
        {
            Dictionary<string, IACNode> childCache = new Dictionary<string, IACNode>();

            IACNode rootNode = CreateNode(frameName);

            if (auditSystemId != null)
            {
                IACNode auditSystemIdNode = CreateNode("auditSystemId", auditSystemId);
                rootNode.AddChild(auditSystemIdNode);
                childCache.Add("auditSystemId", auditSystemIdNode);
            }

            if (monitoringPlanId != null)
            {
                IACNode monitoringPlanIdNode = CreateNode("monitoringPlanId", monitoringPlanId);
                rootNode.AddChild(monitoringPlanIdNode);
                childCache.Add("monitoringPlanId", monitoringPlanIdNode);
            }

            if (details != null)
            {
                foreach (var detail in details)
                {
                    if (!childCache.ContainsKey(detail.Key))
                    {
                        IACNode detailNode = CreateNode(detail.Key, detail.Value);
                        rootNode.AddChild(detailNode);
                        childCache.Add(detail.Key, detailNode);
                    }
                }
            }

            if (columns != null)
            {
                foreach (var column in columns)
                {
                    IACNode columnMark;
                    if (!childCache.TryGetValue(column.Name, out columnMark))
                    {
                        columnMark = CreateNode(column.Name);
                        rootNode.AddChild(columnMark);
                        childCache.Add(column.Name, columnMark);
                    }
                    // Items are not deduplicated; a repeated key adds another sibling node.
                    if (column.Items != null)
                    {
                        foreach (var item in column.Items)
                        {
                            IACNode itemCounterNode = CreateNode(item.Key, item.Value);
                            columnMark.AddChild(itemCounterNode);
                        }
                    }
                }
            }
            
            return rootNode;
        }

        /// <summary>
        /// Lazily yields one data-collection-time frame per counter, holding the data source name
        /// and the duration truncated to whole seconds, e.g. 90.7 seconds becomes "90". Each
        /// enumeration builds new frames, so Send, which counts the sequence before attaching it,
        /// builds them twice.
        /// </summary>
        public static IEnumerable<IACNode> FormatDataCollectionTimeStoreRequestFrames(string auditSystemId,
            string monitoringPlanId, IEnumerable<KeyValuePair<string, TimeSpan>> durationCounters)
        {
            foreach (var counter in durationCounters)
            {
                yield return FormatStoreRequestFrame(
                    Ellavan.AuditCore.Constants.EventConstants.attr_counterNameDataCollectionTime,
                    auditSystemId: auditSystemId,
                    monitoringPlanId: monitoringPlanId,
                    details: new[]
                    {
                        new KeyValuePair<string, string>("dataSourceName", counter.Key),
                        new KeyValuePair<string, string>("duration",
                            ((int) counter.Value.TotalSeconds).ToString()),
                    });
            }
        }        
        /// <summary>
        /// Builds the operational-counters frame: monitoringPlanId, then productId, then a Counters
        /// node holding one child per column. Unlike FormatStoreRequestFrame, same-named columns
        /// become separate siblings; counters must not be null.
        /// </summary>
        public static IACNode FormatDataCollectorCountersStoreRequestFrame(string productId, 
                                                                           string monitoringPlanId, 
                                                                           CounterColumn[] counters)
        {
            IACNode rootNode = FormatStoreRequestFrame(Ellavan.AuditCore.Constants.EventConstants.attr_counterNameOperationalCounters,
                auditSystemId: null, monitoringPlanId: monitoringPlanId, details: null);

            rootNode.AddChild(CreateNode("productId", productId));
            IACNode countersNode = CreateNode("Counters");
            rootNode.AddChild(countersNode);

            foreach (CounterColumn counter in counters)
            {
                IACNode counterNode = CreateNode(counter.Name);
                countersNode.AddChild(counterNode);

                if (counter.Items != null)
                {
                    foreach (KeyValuePair<string, object> item in counter.Items)
                    {
                        IACNode itemCounterNode = CreateNode(item.Key, item.Value);
                        counterNode.AddChild(itemCounterNode);
                    }
                }
            }

            return rootNode;
        }
        /// <summary>
        /// Returns at once for a null or empty sequence; Count enumerates the frames once before
        /// they are attached. The new STUFFRAMES root is stored before the loop, so the exception
        /// handler sees whatever was built.
        /// </summary>
        public void Send(IEnumerable<IACNode> frameNodes)
        {
            if (frameNodes == null || frameNodes.Count() == 0)
                return;

            IACNode rootNode = null;
            try
            {
                if (ENABLE_SENDING_LOCK_FLAG)
                    Monitor.Enter(sendFrameLock);

                IACNode frameRootNode = ACNodeFactory.CreateNode("STUFFRAMES");
                rootNode = frameRootNode;

                foreach (var frame in frameNodes)
                {
                    frameRootNode.AddChild(frame);
                }

                beforeUploadEvent?.Invoke(rootNode);
                // AfterUploadEvent runs before the client is disposed. An exception from any
                // handler, the connection or the request ends in the catch below and skips the
                // remaining steps.
                using (Ellavan.AuditCore.IRequestProcessor client = Ellavan.AuditCore.CServiceClient.OpenACService("AuditJournalService"))
                {
                    IACNode response = client.ProcessRequest(rootNode);                    
                    afterUploadEvent?.Invoke(response);
                }
            }
            catch (Exception ex)
            {
                onSendExceptionEvent?.Invoke(rootNode, ex);
            }
            finally
            {
                if (ENABLE_SENDING_LOCK_FLAG)
                    Monitor.Exit(sendFrameLock);
            }
        }

        /// <summary>
        /// Every node is an element named NODE whose name attribute carries the logical name;
        /// frame, column and counter nodes differ only in attributes and children.
        /// </summary>
        static IACNode CreateNode(string name)
        {

            IACNode node = ACNodeFactory.CreateNode((string)null, "NODE");
            node.SetAttribute("name", name);

            return node;
        }

        /// <summary>
        /// Writes value as the value attribute, chosen by runtime type. Strings, ints and their
        /// arrays are written directly, a TimeSpan counter as whole seconds in a string (125.9 s
        /// gives "125"), and an int counter as its int value. Anything else, including null, throws
        /// ArgumentException, whose message shows an empty type name for null.
        /// </summary>
        static IACNode CreateNode(string name, object value)
        {
            IACNode node = CreateNode(name);

            if (value is string)
            {
                node.SetAttribute("value", (string)value);
            }
            else if (value is int)
            {
                node.SetAttribute("value", (int)value);
            }
            else if (value is int[])
            {
                node.SetAttribute("value", (int[])value);
            }
            else if (value is string[])
            {
                node.SetAttribute("value", (string[])value);
            }
            else if (value is IUsageStatisticCounter<TimeSpan>)
            {
                node.SetAttribute("value", ((int)((IUsageStatisticCounter<TimeSpan>)value).CounterValue.TotalSeconds).ToString());
            }
            else if (value is IUsageStatisticCounter<int>)
            {
                node.SetAttribute("value", ((int)(((IUsageStatisticCounter<int>)(value)).CounterValue)));
            }
            else
            {
                throw new ArgumentException(string.Format("'{0}' is unsupported type for node's value", value?.GetType()));
            }

            return node;
        }
    }
}
