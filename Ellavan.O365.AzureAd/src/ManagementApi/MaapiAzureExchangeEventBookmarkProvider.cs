/*
 * Builds a resume bookmark from two locations, both under one short-term root: the audit log path
 * of the managed object and the Exchange short-term path of the tenant. The files from both are
 * read as one collection, and the bookmark takes the latest LastEventTimeWritten found across
 * them, together with the LastEventGuid of that file.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd.ManagementApi
{
    public class MaapiAzureExchangeEventBookmarkProvider : IEventBookmarkProvider
    {
        private readonly ExchangeAuditLogRepositoryPathManager auditLogRepositoryPathManager;
        private readonly RepositoryExchangeTenantPathManager repositoryTenantPathManager;

        public MaapiAzureExchangeEventBookmarkProvider(
            Guid managedObjectId,
            string shortTermPath,
            string tenant)
        {
            this.auditLogRepositoryPathManager =
                new ExchangeAuditLogRepositoryPathManager(managedObjectId, shortTermPath);
            this.repositoryTenantPathManager = new RepositoryExchangeTenantPathManager(
                shortTermPath,
                tenant);
        }

        public EventBookmark ProvideBookmark()
        {
            // Created on each call, so both paths are resolved and the files are listed when the
            // bookmark is requested, not at construction.
            var repositoryManager = new CompositeRepositoryManager(
                new List<IEventFileRepositoryManager>
                {
                    new MaapiRepositoryManager(
                        this.auditLogRepositoryPathManager.GetAuditLogPath()),
                    new MaapiRepositoryManager(this.repositoryTenantPathManager.GetExchangeTenantShortTermPath())
                });

            var files = repositoryManager.GetFiles();

            var bookmark = new EventBookmark();

            // If neither location holds files, the returned bookmark keeps its default values.
            if (files.Any())
            {
                bookmark.EventDateTime = files.Max(e => e.LastEventTimeWritten);

                // Ties on the latest time are settled by whichever file the composite manager
                // returns first.
                var lastFile = files.First(e => e.LastEventTimeWritten == bookmark.EventDateTime);

                bookmark.Identity = lastFile.LastEventGuid.ToString();
            }

            return bookmark;
        }
    }
}
