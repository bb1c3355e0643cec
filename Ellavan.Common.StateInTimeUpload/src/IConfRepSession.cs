/*
 * A capture session: numeric id, date, and a ZeroSession flag.
 */
using System;

namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepSession
    {
        long SessionId { get; set; }
        DateTime SessionDate { get; set; }
        bool ZeroSession { get; set; }
    }
}
