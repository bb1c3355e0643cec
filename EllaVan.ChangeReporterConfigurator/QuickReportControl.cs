// Part of EllaVan.ChangeReporterConfigurator, written from the providers' quick-report pages (092, 027,
// 155): the page the console shows for a quick report, on the provider it was opened for.
namespace EllaVan.ChangeReporterConfigurator
{
    public interface IQuickReportControl
    {
        ProviderReference ProviderReference { get; }
    }
}
