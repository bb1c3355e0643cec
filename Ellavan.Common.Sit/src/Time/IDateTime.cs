/*
 * Clock abstraction giving the current local and UTC time.
 */
using System;

namespace Ellavan.Common.Sit.Time
{
    public interface IDateTime
    {
        DateTime Now { get; }

        DateTime UtcNow { get; }
    }
}
