/*
 * Builds AND-composed filter chains over service records for each report. Each chain built here
 * starts with an omit-list filter loaded for the given domain, then adds either provider, status
 * and uniqueness checks or a summary error or warning check. Each call returns a new chain, so one
 * caller's uniqueness filter never remembers another caller's records. The database summary and
 * event logger filters use the same four statuses; the footer filter leaves out critical errors,
 * and the critical filter keeps only them.
 */
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    /// <summary>
    /// Factory methods to create filters for the traversal of ServiceRecords
    /// to create corresponding reports
    /// </summary>
    public class ServiceRecordFilterFactory
    {
        public static IFilter<ServiceRecord> GetDatabaseSummaryReportFilter(ChangeProviderType changeProviderType, string domainName)
        {
            return GetServiceRecordFilter(changeProviderType,
                                          Status.StatusError | Status.StatusWarning | Status.StatusSuccess | Status.StatusCriticalError,
                                          domainName);
        }

        public static IFilter<ServiceRecord> GetCriticalSummaryReportFilter(ChangeProviderType changeProviderType, string domainName)
        {
            return GetServiceRecordFilter(changeProviderType,
                                          Status.StatusCriticalError,
                                          domainName);
        }

        public static IFilter<ServiceRecord> GetFooterSummaryReportFilter(ChangeProviderType changeProviderType, string domainName)
        {
            return GetServiceRecordFilter(changeProviderType,
                                          Status.StatusError | Status.StatusWarning | Status.StatusSuccess,
                                          domainName);
        }

        public static IFilter<ServiceRecord> GetEllavanEventLoggerFilter(ChangeProviderType providerType, string domainName)
        {
            return GetServiceRecordFilter(providerType,
                                          Status.StatusError | Status.StatusWarning | Status.StatusSuccess | Status.StatusCriticalError,
                                          domainName);
        }

        private static IFilter<ServiceRecord> GetServiceRecordFilter(ChangeProviderType type, Status status, string domainName)
        {
            // The composite combines the added filters with a fresh AndOperation from this lambda,
            // so the status bit mask, provider, omit list and uniqueness checks all apply to each
            // record.
            var filter = new CompositeFilter<ServiceRecord, AndOperation>(() => new AndOperation());
            filter.Add(GetOmitServiceRecordFilter(type, domainName));
            filter.Add(new ProviderSourceFilter(type));
            filter.Add(new StatusFilter(status));
            filter.Add(new UniqueServiceRecordFilter());

            return filter;
        }

        /// <summary>
        /// Reads the domain's list containers on every call; Exchange servers use their own omit
        /// list for report errors, and every other provider type uses the shared one.
        /// </summary>
        public static IFilter<ServiceRecord> GetOmitServiceRecordFilter(ChangeProviderType providerType, string domainName)
        {
            var listContainerLoader = new Common.EllavanLists.ListContainersLoader(domainName, null);

            return new OmitServiceRecordFilter(providerType == ChangeProviderType.ExchangeServers
                ? listContainerLoader.OmitExchangeReportErrorsContainer()
                : listContainerLoader.OmitReportErrorsContainer());
        }

        /// <summary>
        /// Unlike the report filters, these summary filters add no status bit mask or uniqueness
        /// check; the error or warning filter itself checks source and status.
        /// </summary>
        public static IFilter<ServiceRecord> GetSummaryReportErrorStatusFilter(ChangeProviderType providerType, string domainName)
        {
            var filter = new CompositeFilter<ServiceRecord, AndOperation>(() => new AndOperation());
            filter.Add(GetOmitServiceRecordFilter(providerType, domainName));
            filter.Add(new SummaryReportErrorStatusFilter(providerType));
            return filter;
        }

        public static IFilter<ServiceRecord> GetSummaryReportWarningStatusFilter(ChangeProviderType providerType, string domainName)
        {
            var filter = new CompositeFilter<ServiceRecord, AndOperation>(() => new AndOperation());
            filter.Add(GetOmitServiceRecordFilter(providerType, domainName));
            filter.Add(new SummaryReportWarningStatusFilter(providerType));
            return filter;
        }
    }
}
