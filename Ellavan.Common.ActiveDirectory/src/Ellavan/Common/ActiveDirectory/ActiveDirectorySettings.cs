/*
 * Keeps process-wide timeouts in static fields, defaulting to five minutes for operations and two
 * minutes for requests; the setters store any value unchecked, and every later reader sees the
 * change.
 */
using System;

namespace Ellavan.Common.ActiveDirectory
{
    public static class ActiveDirectorySettings
    {
        private static TimeSpan _operationTimeout = TimeSpan.FromMinutes(5);
        private static TimeSpan _requestTimeout = TimeSpan.FromMinutes(2);

        public static TimeSpan OperationTimeout
        {
            get { return _operationTimeout; }
            set { _operationTimeout = value; }
        }

        public static TimeSpan RequestTimeout
        {
            get { return _requestTimeout; }
            set { _requestTimeout = value; }
        }
    }
}
