/*
 * Declares a single TimeSpan setting, CreationPeriod, for Lts sessions.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces
{
    using System;

    public interface ILtsSessionSettings
    {
        TimeSpan CreationPeriod { get; }
    }
}
