// Added: missing from the tree; written from its caller (102's EventCollector and the audit log
// converters): the content blobs of an active Management Activity API subscription
// (GET .../subscriptions/content?contentType=...&startTime=...&endTime=..., pages chained by the
// NextPageUri header; each blob fetched from its contentUri).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using Ellavan.Common.AzureAd;

namespace Ellavan.Common.AzureApi.ManagementApi
{
    /// <summary>
    /// One content blob: its JSON array of audit records and the time the service created it.
    /// </summary>
    public class SubscriptionContent
    {
        public SubscriptionContent(string content, DateTime timeWritten)
        {
            Content = content;
            TimeWritten = timeWritten;
        }

        public string Content { get; }

        public DateTime TimeWritten { get; }
    }

    /// <summary>
    /// One page of a content listing: the blobs read, and the errors met reading it (null if none).
    /// </summary>
    public class SubscriptionContentResponse
    {
        public SubscriptionContentResponse(ReadOnlyCollection<SubscriptionContent> content, Ellavan.Common.Powershell.AggregateException error)
        {
            Content = content;
            Error = error;
        }

        public ReadOnlyCollection<SubscriptionContent> Content { get; }

        public Ellavan.Common.Powershell.AggregateException Error { get; }
    }

    /// <summary>
    /// How a content listing is read; ConnectionsCount is how many blobs are fetched at once.
    /// </summary>
    public class SubscriptionDiscoveryOptions
    {
        public int ConnectionsCount { get; set; } = 1;
    }

    [DataContract]
    internal class ContentBlob
    {
        [DataMember(Name = "contentUri")]
        public string ContentUri { get; set; }

        [DataMember(Name = "contentCreated")]
        public string ContentCreated { get; set; }
    }

    public partial class SubscriptionContext
    {
        /// <summary>The helper that listed or started this subscription; it lists its content.</summary>
        internal SubscriptionHelper Helper { get; set; }

        /// <summary>
        /// Lists the content made available from <paramref name="startTime"/> to
        /// <paramref name="endTime"/>, in windows of at most 24 hours (the most the service
        /// takes at once), and hands every page to <paramref name="callback"/>. A page that can't
        /// be listed is handed on with no content and the error; a blob that can't be read is
        /// left out and its error handed on with the page.
        /// </summary>
        public void ListContents(DateTime startTime, DateTime endTime, Action<SubscriptionContentResponse> callback, SubscriptionDiscoveryOptions options = null)
        {
            var type = SubscriptionTypeConverter.FromString(Subscription.ContentType);
            for (var from = startTime; from < endTime; from = from.AddHours(24))
            {
                var to = from.AddHours(24) < endTime ? from.AddHours(24) : endTime;
                string url = Helper.CreateContentUri(type, from, to);
                while (url != null)
                {
                    var errors = new List<Exception>();
                    var contents = new List<SubscriptionContent>();
                    string next = null;
                    try
                    {
                        foreach (var blob in Helper.ListBlobs(url, out next))
                        {
                            try
                            {
                                contents.Add(new SubscriptionContent(Helper.ReadBlob(blob.ContentUri), ParseTime(blob.ContentCreated)));
                            }
                            catch (Exception e)
                            {
                                errors.Add(e);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        errors.Add(e);
                        next = null;
                    }

                    callback(new SubscriptionContentResponse(
                        new ReadOnlyCollection<SubscriptionContent>(contents),
                        errors.Count == 0 ? null : new Ellavan.Common.Powershell.AggregateException("The subscription content could not be read completely.", errors)));
                    url = next;
                }
            }
        }

        private static DateTime ParseTime(string value)
        {
            return DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out var time)
                ? time
                : DateTime.UtcNow;
        }
    }

    internal partial class SubscriptionHelper
    {
        internal string CreateContentUri(SubscriptionType type, DateTime from, DateTime to)
        {
            return UriHelper.CreateUri("content", type, from, to, _usePublisherIdentifier, _hostUrl);
        }

        /// <summary>
        /// Reads one page of the listing; <paramref name="nextPage"/> is its NextPageUri header, or null.
        /// </summary>
        internal ContentBlob[] ListBlobs(string url, out string nextPage)
        {
            using (var response = _connection.Get(url))
            {
                nextPage = response.Headers?["NextPageUri"];
                if (string.IsNullOrEmpty(nextPage))
                    nextPage = null;
                return (ContentBlob[])new DataContractJsonSerializer(typeof(ContentBlob[])).ReadObject(response.GetResponseStream()) ?? new ContentBlob[0];
            }
        }

        internal string ReadBlob(string contentUri)
        {
            using (var response = _connection.Get(contentUri))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
