/*
 * Types for Microsoft Graph calls: an error payload read through data contract names, a request
 * that bundles path, query, body and headers, and a response that carries content, a next-page
 * link or an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Ellavan.Common.AzureApi.MsGraph
{
    [DataContract]
    public class MicrosoftGraphError
    {
        [DataMember(Name = "error")]
        public string Error { get; set; }

        [DataMember(Name = "error_description")]
        public string ErrorDescription { get; set; }

        [DataMember(Name = "error_codes")]
        public List<string> ErrorCodes { get; set; }

        [DataMember(Name = "timestamp")]
        public string Timestamp { get; set; }

        /// <summary>
        /// Trace and correlation IDs are nullable, so a payload without them leaves these
        /// properties null.
        /// </summary>
        [DataMember(Name = "trace_id")]
        public Guid? TraceId { get; set; }

        [DataMember(Name = "correlation_id")]
        public Guid? CorrelationId { get; set; }

        [DataMember(Name = "error_uri")]
        public string ErrorUri { get; set; }
    }

    public class MsGraphRequest
    {
        /// <summary>
        /// Arguments are stored as given; the headers collection and body array stay shared with
        /// the caller.
        /// </summary>
        public MsGraphRequest(string queryParameters, byte[] body, string resourcePath, Collection<Header> headers)
        {
            this.QueryParameters = queryParameters;
            this.Body = body;
            this.ResourcePath = resourcePath;
            this.Headers = headers;
        }

        /// <summary>
        /// Header values are set once in the constructor and can only be changed from inside this
        /// assembly.
        /// </summary>
        public class Header
        {
            public Header(string name, string value)
            {
                this.Name = name;
                this.Value = value;
            }

            public string Name { get; internal set; }

            public string Value { get; internal set; }
        }

        public string ResourcePath { get; internal set; }

        public string QueryParameters { get; internal set; }

        public byte[] Body { get; internal set; }

        /// <summary>
        /// The setter is internal, but the collection itself can still be changed by any holder.
        /// </summary>
        public Collection<Header> Headers { get; internal set; }
    }

    public class MsGraphResponse
    {
        /// <summary>
        /// Every argument defaults to null, so an empty response can be created and filled in
        /// through the internal setters.
        /// </summary>
        public MsGraphResponse(string content = null, string nextLink = null, Exception exception = null)
        {
            Content = content;
            NextLink = nextLink;
            Error = exception;
        }

        public string Content { get; internal set; }

        /// <summary>
        /// A null NextLink can serve as the sign that no further page follows.
        /// </summary>
        public string NextLink { get; internal set; }

        /// <summary>
        /// Error holds an exception object rather than a MicrosoftGraphError payload.
        /// </summary>
        public Exception Error { get; internal set; }
    }
}
