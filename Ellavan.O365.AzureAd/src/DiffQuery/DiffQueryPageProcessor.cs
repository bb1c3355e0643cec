/*
 * Turns one delta query page into AzureAdChange records, drops duplicates and writes the rest to a
 * dump. ProcessDiffQueryPage builds a fresh processor and filter for each page and parses the page
 * node by node. It then filters the collected changes, removes doubles against the changes kept
 * from before, commits the real-time storage, writes the dump and finally saves the delta link.
 * The dump writer and the dump listing share one folder, so the latest dump written here seeds the
 * duplicate check after a restart. The previousChanges cache carries that state from page to page
 * within one instance.
 */
namespace Ellavan.O365.AzureAd.DiffQuery
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Ellavan.Auditing.Services;
    using Ellavan.Common.AzureApi;
    using Ellavan.Common.AzureApi.Common;
    using Ellavan.Common.AzureApi.DiffQuery;
    using Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel;
    using Ellavan.Common.AzureApi.LicensingApi;
    using Ellavan.Common.AzureApi.ResourceApi.Models.ResourceApiDataModel;
    using Ellavan.Common.AzureAd;
    using Ellavan.Common.MicrosoftGraph;
    using Ellavan.Common.Services;
    using Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors;
    using Ellavan.O365.AzureAd.DiffQuery.Repository;
    using Ellavan.O365.AzureAd.Snapshot;
    using Ellavan.O365.AzureAdAuditDataModel;

    internal class DiffQueryPageProcessor
    {
        private readonly DeltaLinkStorage linkStorage;

        private readonly Action<string> setState;

        private readonly DateTime auditStartTime;

        private readonly DiffQuerySettings diffQuerySettings;

        private readonly DumpsWriter<AzureAdChange> changesWriter;

        private readonly AzureAdQueryHelper azureAdQueryHelper;

        private readonly IDumpsFileInfoProvider dumpsFileInfoProvider;

        private readonly DiffQueryWorkflowVersion workflowVersion;

        private readonly IExtendedDiffPropertyProcessor extraAuditDataProcessor;

        /// <summary>
        /// Stays null until the first LoadLastTimeChanges call; after that it holds the changes
        /// kept from the last page processed.
        /// </summary>
        private List<AzureAdChange> previousChanges;

        public DiffQueryPageProcessor(
            DeltaLinkStorage linkStorage,
            IAuthenticatedClient auth,
            Action<string> setState,
            Guid scopeItemId,
            string shortTermArchivePath,
            DateTime auditStartTime,
            DiffQuerySettings diffQuerySettings,
            IExtendedDiffPropertyProcessor extraAuditDataProcessor,
            ApiEndpointConfig apiEndpointConfig)
        {
            this.linkStorage = linkStorage;
            this.setState = setState;
            this.auditStartTime = auditStartTime;
            this.diffQuerySettings = diffQuerySettings;
            // Resource picks the policy subfolder under the managed object folder; for example,
            // Resource.users gives Azure\MSGraph\Users_Graph. An unknown value throws here, so
            // construction fails.
            var subPath = GetGraphPolicyFolderName(diffQuerySettings.Resource);

            this.changesWriter = DiffQueryDumpsFactory.CreateDumpsWriter(scopeItemId, shortTermArchivePath, subPath);


            this.azureAdQueryHelper = new AzureAdQueryHelper(GraphObjectsApiFactory.GraphObjectsApiFactoryInstance.CreateGraphApiConnection(auth, apiEndpointConfig, diffQuerySettings.GraphApiVersion));

            // Lists dumps in the same folder the writer uses, so LoadLastTimeChanges finds this
            // instance's own output.
            this.dumpsFileInfoProvider = DiffQueryDumpsFactory.GetRepositoryManagerAllDumps(scopeItemId, shortTermArchivePath, subPath);

            this.extraAuditDataProcessor = extraAuditDataProcessor;
        }

        private static string GetGraphPolicyFolderName(Resource resource)
        {
            switch (resource)
            {
                case Resource.Undefined:
                    // Undefined maps to no subfolder, so dumps go straight into the managed object
                    // folder.
                    return string.Empty;
                case Resource.aad:
                    return "Azure\\MSGraph\\AAD_Graph";
                case Resource.groups:
                    return "Azure\\MSGraph\\Groups_Graph";
                case Resource.users:
                    return "Azure\\MSGraph\\Users_Graph";
                case Resource.organization:
                    return "Organization_Graph";
                case Resource.directoryroles:
                    return "Directoryroles_Graph";
                default:
                    throw new ArgumentOutOfRangeException("resource is incorrect", resource, null);
            }
        }

        /// <summary>
        /// Reads the last dump from disk only once, and later calls return the cached list, which
        /// ProcessDiffQueryPage refills after each page. With no dumps on disk, the cache starts
        /// empty.
        /// </summary>
        private List<AzureAdChange> LoadLastTimeChanges()
        {
            if (previousChanges == null)
            {
                var dumps = dumpsFileInfoProvider.GetDumps();
                if (dumps.Any())
                {
                    // Whichever dump the provider lists last is taken as the latest one.
                    var lastDump = dumps.Last();
                    Trace.TraceInformation("loading last changes from " + lastDump.FilePath + " to respect old doubles");
                    previousChanges = new DumpFileReader<AzureAdChange>(DiffQueryDumpsFactory.GetSerializer())
                        .ReadItems(lastDump.FilePath)
                        .ToList();
                }
                else
                {
                    Trace.TraceInformation("No previous dumps found");
                    previousChanges = new List<AzureAdChange>();
                }
            }

            return previousChanges;
        }

        /// <summary>
        /// Returns what processor.Initialize reports for the page, or false if anything throws
        /// before that call. Parse errors inside the loop are logged and skipped. Any other error
        /// abandons the page's changes, but control still reaches the delta link save after the try
        /// block.
        /// </summary>
        public bool ProcessDiffQueryPage(RealTimeStorage realTimeStorage, DiffQueryPage diffQueryResponse,  DateTime nextLinkRetrievedAtTimeUtc)
        {
            DiffQueryToChangesProcessor processor = null;

            IDiffQueryChangesFilter filter = null;

            List<AzureAdChange> changesFromAudit;

            bool pagesExists = false;
            string nextLink = null;
            IEnumerable<AzureAdChange> changes;
            try
            {
                // Only the first 100 characters go to the log, with "..." appended.
                nextLink = diffQueryResponse.DeltaLink.SafeSubstringFromBegining(100) + "...";

                var message = "diffQuery, nextLink is: " + nextLink;
                Trace.TraceInformation(message);

                filter = GetFilter(azureAdQueryHelper, realTimeStorage);

                processor = new DiffQueryToChangesProcessor(
                            GetCommonChangesProcessor(azureAdQueryHelper, realTimeStorage),
                            new LinkChangesProcessor(azureAdQueryHelper, realTimeStorage),
                            extraAuditDataProcessor,
                            auditStartTime,
                            diffQuerySettings,
                            realTimeStorage);

                //initialize processor
                pagesExists = processor.Initialize(diffQueryResponse.DiffQueryValue);

                changesFromAudit = new List<AzureAdChange>();
                changes = null;

                // Keeps parsing until ParseNext returns null. ParseNext has already moved past a
                // node whose parse throws, so that node is skipped and parsing goes on.
                do
                {
                    try
                    {
                        changes = processor.ParseNext();

                        if (changes != null)
                        {
                            changesFromAudit.AddRange(changes);
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceError("Error parsing changes : delta link is {0}. Value is {1}. Exception: {2}", diffQueryResponse.DeltaLink ?? string.Empty, diffQueryResponse.DiffQueryValue ?? string.Empty, ex.ToString());
                        setState(ex.Message);
                        changes = Enumerable.Empty<AzureAdChange>();
                    }
                } while (changes != null);

                Trace.TraceInformation($"diff_query_chain before filter: {changesFromAudit.Count}");

                // The list passes through the filters before doubles removal, and its count is
                // traced between stages.
                filter.Filter(changesFromAudit);

                Trace.TraceInformation($"diff_query_chain before double filter: {changesFromAudit.Count}");

                // Doubles are checked against the previous page's changes, or against the last
                // dump on the first call.
                var doublesFilter = new DoublesFilter(LoadLastTimeChanges());

                doublesFilter.FilterChanges(changesFromAudit);

                Trace.TraceInformation($"diff_query_chain before dump write: {changesFromAudit.Count}");

                // The real-time storage is committed before the dump is written, so an exception
                // from the writer leaves the commit in place.
                realTimeStorage.Commit();

                // An empty page writes no dump file.
                if (changesFromAudit.Count > 0)
                {
                    changesWriter.WriteItems(changesFromAudit, DateTime.UtcNow);
                }
                

                // The cache is replaced even when nothing was written, so an empty page leaves an
                // empty doubles baseline for the next page.
                LoadLastTimeChanges().Clear();
                LoadLastTimeChanges().AddRange(changesFromAudit);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Error parsing changes : delta link is {0}. Value is {1}. Exception: {2}", diffQueryResponse.DeltaLink ?? string.Empty, diffQueryResponse.DiffQueryValue ?? string.Empty, ex.ToString());
                // Outer failures are reported through setState using the localized error format,
                // and execution goes on to save the delta link, so the next run starts from this
                // page's link.
                setState(string.Format(Ellavan.O365.AzureAd.Resources.Resources.AzureAuditDataProcessingError, ex.Message));
            }
            //commit
            linkStorage.Save(diffQueryResponse.DeltaLink);
            // Logs the truncated link when one was built, otherwise the full delta link.
            Trace.TraceInformation("diffQuery after processing, nextLinkSaved is: " + (nextLink ?? diffQueryResponse.DeltaLink ?? string.Empty));

            return pagesExists;
        }

        private ICommonChangesProcessor GetCommonChangesProcessor(AzureAdQueryHelper azureAdApiQueryHelper, RealTimeStorage realTimeStorage)
        {
            ICommonChangesProcessor commonChangesProcessor = null;

            // Azure AD Graph API versions use CommonChangesProcessor; any other version uses
            // MsGraphCommonChangesProcessor.
            if (GraphApiVersionHelper.IsAzureAdApi(diffQuerySettings.GraphApiVersion))
            {
                commonChangesProcessor = new CommonChangesProcessor(azureAdApiQueryHelper, realTimeStorage);
            }
            else
            {
                commonChangesProcessor = new MsGraphCommonChangesProcessor(azureAdApiQueryHelper, realTimeStorage);
            }

            return commonChangesProcessor;
        }

        private IDiffQueryChangesFilter GetFilter(AzureAdQueryHelper azureAdApiQueryHelper, RealTimeStorage realTimeStorage)
        {            

            // The composite holds only InitialFilter.
            return new DiffQueryCompositeChangesFilter(new List<IDiffQueryChangesFilter>
            {
                new InitialFilter(),
            });
        }
    }
}
