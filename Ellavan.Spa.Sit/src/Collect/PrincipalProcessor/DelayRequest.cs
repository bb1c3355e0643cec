/*
 * Holds a RequestInfo together with a DateTime in a read-only object, and groups page size, thread
 * count and retry timeout settings as settable integers.
 */
using System;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor
{
    internal class DelayRequest
    {
        private readonly RequestInfo _info;
        private readonly DateTime _time;

        public DelayRequest(RequestInfo info, DateTime dt)
        {
            _info = info;
            _time = dt;
        }

        public RequestInfo Info => _info;

        public DateTime Time => _time;
    }

    internal class MConfig
    {
        public int PageSize { get; set; }
        public int MaxThreads { get; set; }
        public int RetryTimeout { get; set; }
    }
}
