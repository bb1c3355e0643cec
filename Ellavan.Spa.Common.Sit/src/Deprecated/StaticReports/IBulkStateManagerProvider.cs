/*
 * Declares a provider that returns a StaticReports bulk initiator built for given reporting
 * settings.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.StaticReports
{
    using Ellavan.Spa.Common.Sit.Deprecated.Configuration.Interfaces;

    public interface IBulkStateManagerProvider
    {
        IBulkInitiator GetBulkInitiator(IReportingSettings reportingSettings);
    }
}
