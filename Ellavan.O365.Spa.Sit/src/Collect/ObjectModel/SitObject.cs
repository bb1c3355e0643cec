/*
 * Base for collected objects: each instance keeps a fixed identity and an id, either passed in or
 * taken from the identity by GetId, plus a settable name and URL.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public abstract class SitObject
    {
        private readonly string identity;
        private readonly string id;
        private string name;
        private string url;

        protected SitObject(string identity)
        {
            this.identity = identity;
            id = GetId(identity);
        }

        protected SitObject(string identity, string id)
        {
            this.identity = identity;
            this.id = id;
        }

        public string Identity
        {
            get { return identity; }
        }

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Returns the text after the last colon, so "a:b:c" gives "c"; with no colon, or a colon
        /// only at index 0, the whole identity comes back. The identity must not be null.
        /// </summary>
        protected static string GetId(string identity)
        {
            var idx = identity.LastIndexOf(':');
            return idx > 0 ? identity.Substring(idx + 1) : identity;
        }
    }
}
