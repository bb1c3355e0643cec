/*
 * Reads a web response body as JSON into T, typically a report page such as ReportEntityCollection
 * of LogonEvent.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;

namespace Ellavan.Common.AzureApi.GraphApi.GraphReports.ReportsAPI
{
    public static partial class GraphReportsHelper
    {
        private static T ReadStream<T>(WebResponse response)
        {
            Type requestType = typeof(T);
            T result = default(T);
            // The response stream is disposed after reading, but the WebResponse itself is left
            // for the caller to close.
            using (Stream stream = response.GetResponseStream())
            {
                DataContractJsonSerializer deserializer = new DataContractJsonSerializer(requestType);
                result = (T) deserializer.ReadObject(stream);
            }
            return result;
        }
    }
}
