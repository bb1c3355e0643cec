/*
 * Turns JSON web response bodies into XmlDocument objects through the JSON-to-XML reader. The
 * synchronous path reads the whole response stream into a byte array and then parses that array.
 * The asynchronous path has three steps. BeginRead wraps the request in WebResponseAsyncResult.
 * EndRead gets the WebResponse through AsyncResultBase, parses it and disposes it. Abort cancels
 * an operation that is still pending.
 */
using System;
using System.Xml;
using System.Net;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Json;
using Ellavan.Common.SitLib.AsyncUtil;

namespace Ellavan.Common.SitLib.WebUtil
{
    public static class JsonResponseHelper
    {
        #region Reading
        public static XmlDocument ReadDocument(WebResponse wr)
        {
            return ReadDocument(ReadResponseToEnd(wr));
        }

        public static XmlDocument ReadDocument(byte[] data)
        {
            var res = new XmlDocument();
            // The Max quotas lift the reader's size and depth limits, so large or deeply nested
            // JSON bodies are not rejected.
            res.Load(JsonReaderWriterFactory.CreateJsonReader(data, XmlDictionaryReaderQuotas.Max));
            return res;
        }

        public static byte[] ReadResponseToEnd(WebResponse wr)
        {
            using (var ms = new MemoryStream())
            {
                // Only the response stream is disposed here. Disposing the WebResponse itself is
                // left to the caller.
                using (var stream = wr.GetResponseStream())
                    stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
        #endregion

        #region Asynchronious
        public static IAsyncResult BeginRead(WebRequest wr, AsyncCallback cb, object state)
        {
            // Callers pass the returned handle to EndRead to get the document, or to Abort to
            // cancel.
            return new WebResponseAsyncResult(wr, new byte[0], cb, state);
        }
        public static XmlDocument EndRead(IAsyncResult iar)
        {
            // The using block disposes the response once parsing has finished.
            using (var wr = get_respone(iar))
                return ReadDocument(get_respone(iar));
        }
        public static void Abort(IAsyncResult iar)
        {
            AsyncResultBase.Abort<WebResponseAsyncResult>(iar);
        }
        private static WebResponse get_respone(IAsyncResult iar)
        {
            return AsyncResultBase<WebResponse>.End<WebResponseAsyncResult>(iar);
        }
        #endregion
    }
}
