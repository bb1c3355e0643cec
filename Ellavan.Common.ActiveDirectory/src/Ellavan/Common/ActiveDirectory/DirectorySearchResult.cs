/*
 * Holds one page of DirSync search output: the entries, the cookie to resume from, and whether the
 * server has more data. Only code in this assembly can create instances. Cookie and MoreData are
 * set once at construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.DirectoryServices.Protocols;

namespace Ellavan.Common.ActiveDirectory
{
    public class DirectorySearchResult
    {
        #region Helper methods

        /// <summary>
        /// Creates an empty instance of DirectorySearchResult class.
        /// </summary>
        /// <returns>DirectorySearchResult instance.</returns>
        internal static DirectorySearchResult CreateEmpty()
        {
            // The empty instance has no entries, a null cookie and MoreData set to false.
            return new DirectorySearchResult();
        }

        #endregion
        /// <summary>
        /// Each instance owns its own list. Callers can still add or remove items through Entries.
        /// </summary>
        private readonly Collection<SearchResultEntry> _entries = new Collection<SearchResultEntry>();
        
        private DirectorySearchResult()
        {
        }

        private DirectorySearchResult(Cookie cookie, bool moreData)
        {
            SetCookie(cookie);
            SetMoreData(moreData);
        }

        internal DirectorySearchResult(SearchResultEntryCollection entries, Cookie cookie, bool moreData)
            : this(cookie, moreData)
        {
            // supporting IDispose, could not use ForEach
            foreach (SearchResultEntry entry in entries)
            {
                // Copies the entry references into this instance's own list, so the list does not
                // depend on the response's collection.
                Entries.Add(entry);
            }
        }

        internal DirectorySearchResult(IEnumerable<SearchResultEntry> entries, Cookie cookie, bool moreData)
            : this(cookie, moreData)
        {
            foreach (SearchResultEntry entry in entries)
            {
                Entries.Add(entry);
            }
        }

        public Collection<SearchResultEntry> Entries
        {
            get { return _entries; }
        }

        private Cookie _cookie;

        public Cookie Cookie
        {
            get { return _cookie; }
        }

        private void SetCookie(Cookie value)
        {
            _cookie = value;
        }

        private bool _isLastReached;

        public bool MoreData
        {
            // Returns the moreData value passed at construction. True means the server has more
            // changes waiting.
            get { return _isLastReached; }
        }

        private void SetMoreData(bool value)
        {
            _isLastReached = value;
        }
    }
}
