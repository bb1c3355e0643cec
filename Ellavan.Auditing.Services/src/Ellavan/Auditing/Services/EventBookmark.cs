/*
 * Pairs an event date-time with an identity string as two mutable properties, with no validation
 * and no defaults beyond the type defaults.
 */
using System;

namespace Ellavan.Auditing.Services
{
    public class EventBookmark
    {
        private DateTime eventDateTime;
        private string identity;

        public DateTime EventDateTime
        {
            get
            {
                return eventDateTime;
            }
            set
            {
                eventDateTime = value;
            }
        }

        public string Identity
        {
            get
            {
                return identity;
            }
            set
            {
                identity = value;
            }
        }
    }
}
