/*
 * Converts XML text to IACNode trees and back, and runs one request against the "DataNodeReader"
 * service in the Begin/End async pattern. BeginRead builds a ReadAsyncResult, which opens the
 * service client and starts a long-running task. That task deserializes the request text, sends
 * it, and turns the response node into an XmlDocument stored as the result. EndRead retrieves that
 * result through AsyncResultBase, and Abort disposes the client.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;
using Ellavan.Common.SitLib.AsyncUtil;

namespace Ellavan.Common.DcLib.Ixdevo.ClApi
{
    public static class RequestProcessorHelper
    {
        public static XmlDocument ReadDocument(IACNode resp)
        {
            // Serializes with the shared static XML serializer, decodes the bytes as UTF-8 and
            // parses them into a new XmlDocument.
            var text = System.Text.Encoding.UTF8.GetString(sm_serializer.Serialize(resp, NodeSerializationOpts.None, true).GetData());
            var res = new XmlDocument();
            res.LoadXml(text);
            return res;
        }

        public static IACNode WriteDocument(string req)
        {
            IACNode res = null;
            // A new deserializer is made and disposed on each call; the returned node is left to
            // the caller, and process disposes it with using.
            using (var deserizlier = ACNodeFactory.MakeDeserializer(NodeSerializationFormat.Xml))
            {
                var node = deserizlier.DeserializeNode(System.Text.Encoding.UTF8.GetBytes(req), NodeDeSerializationOpts.None);
                res = node;
            }
            return res;
        }
        
        public static IAsyncResult BeginRead(string req, AsyncCallback cb, object state)
        {
            return new ReadAsyncResult(req, cb, state);
        }

        public static XmlDocument EndRead(IAsyncResult iar)
        {
            return AsyncResultBase<XmlDocument>.End<ReadAsyncResult>(iar);
        }

        public static void Abort(IAsyncResult iar)
        {
            AsyncResultBase.Abort<ReadAsyncResult>(iar);
        }

        private static readonly IACNodeSerializer sm_serializer = ACNodeFactory.MakeSerializer(NodeSerializationFormat.Xml);

        private sealed class ReadAsyncResult : AsyncResultBase<XmlDocument>
        {
            public ReadAsyncResult(string req, AsyncCallback cb, object state)
                :
            base(cb, state)
            {
                try
                {
                    // The client is opened before the task starts so process can use it; if either
                    // step throws, whatever was already created is disposed and the exception
                    // rethrown.
                    m_client = CServiceClient.OpenACService("DataNodeReader");
                    m_task = Task.Factory.StartNew(() => process(req), TaskCreationOptions.LongRunning);
                }
                catch (Exception)
                {
                    if (m_client != null)
                    {
                        m_client.Dispose();
                    }

                    if (m_task != null)
                    {
                        m_task.Dispose();
                    }

                    throw;
                }
            }

            /// <summary>
            /// Any exception is stored in AsyncException instead of escaping the task, and
            /// OnComplete runs after both success and failure.
            /// </summary>
            private void process(string req)
            {
                try
                {
                    using (var request = RequestProcessorHelper.WriteDocument(req))
                    using (var response = m_client.ProcessRequest(request))
                    {
                        Result = RequestProcessorHelper.ReadDocument(response);
                    }
                }
                catch (Exception exc)
                {
                    AsyncException = exc;
                }

                OnComplete(false);
            }

            protected override void InvokeCallback()
            {
                // The user callback runs on a thread-pool thread rather than on the task's thread.
                ThreadPool.QueueUserWorkItem(cb => base.InvokeCallback(), null);
            }

            /// <summary>
            /// Only the client is disposed here; the task is not waited for.
            /// </summary>
            public override void Abort()
            {
                m_client.Dispose();
            }

            /// <summary>
            /// The task is waited for before it is disposed, because Task.Dispose throws while the
            /// task has not finished.
            /// </summary>
            public override void Close()
            {
                base.Close();
                m_client.Dispose();
                m_task.Wait();
                m_task.Dispose();
            }

            private readonly IRequestProcessor m_client ;
            private readonly Task m_task ;
        }
    }
}
