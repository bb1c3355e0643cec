using System;

namespace Ellavan.Auditing.Services
{
    /// <summary>
    /// Missing from the tree; written from its implementation (EveryTimeIntervalTrigger).
    /// </summary>
    public interface ITrigger
    {
        DateTime GetNextFireTimeUtc(DateTime previousFireTime);
    }
}
