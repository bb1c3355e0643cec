/*
 * Console configuration: the common configuration and lock policy contracts joined with one host
 * item configuration keyed by HostItemKey.
 */
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.ReflectionLogger;
using Ellavan.O365.Spa.DcLib.Core;

namespace Ellavan.O365.Spa.Core.Configurations
{
    public interface IConsoleConfiguration : ICommonConfiguration, ILockPolicy
    {
        HostItemConfiguration<HostItemKey> Item { get; }
    }
}
