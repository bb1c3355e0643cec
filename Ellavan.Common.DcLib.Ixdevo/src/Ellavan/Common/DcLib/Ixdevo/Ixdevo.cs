/*
 * Defines two types: BusyException, which may carry a suggested delay, and ChildPage, an immutable
 * id, URL and optional page type.
 */
using System;

namespace Ellavan.Common.DcLib.Ixdevo
{
    public class BusyException : Exception
    {
        private readonly TimeSpan? delay;

        /// <summary>
        /// Delay is nullable but this constructor always sets it, and the base message stays the
        /// default.
        /// </summary>
        /// <summary>Busy with no delay to suggest; Delay is null.</summary>
        public BusyException()
        {
        }

        /// <summary>
        /// Delay returns exactly this value; a zero or negative TimeSpan is stored unchanged.
        /// </summary>
        public BusyException(TimeSpan delay)
        {
            this.delay = delay;
        }

        public TimeSpan? Delay
        {
            get
            {
                BusyException h = this;
                return h.delay;
            }
        }
    }

    public class ChildPage
    {
        private readonly int id;
        private readonly string url;
        private readonly int? pageType;

        public ChildPage(int id, string url, int? pageType)
        {
            this.id = id;
            this.url = url;
            this.pageType = pageType;
        }

        /// <summary>
        /// Name returns the url passed to the constructor; there is no separate name field.
        /// </summary>
        public string Name
        {
            get
            {
                ChildPage h = this;
                return h.url;
            }
        }

        public int Id
        {
            get
            {
                ChildPage h = this;
                return h.id;
            }
        }

        /// <summary>
        /// Null when the constructor was given no page type.
        /// </summary>
        public int? Type
        {
            get
            {
                ChildPage h = this;
                return h.pageType;
            }
        }
    }
}
