/*
 * Describes a directory object affected by a change: its GUID, type, path, URI and Exchange
 * identity, each a plain settable property.
 */
using System;

namespace Ellavan.O365.AzureAd.DiffQuery
{
    public class AdObject
    {
        /// <summary>
        /// No value is checked: Id stays Guid.Empty and the strings stay null until they are set.
        /// </summary>
        private Guid _id;
        private string _path;
        private string _uri;
        private string _type;
        private string _exchangeIdentity;

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string Uri
        {
            get { return _uri; }
            set { _uri = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string ExchangeIdentity
        {
            get { return _exchangeIdentity; }
            set { _exchangeIdentity = value; }
        }
    }
}
