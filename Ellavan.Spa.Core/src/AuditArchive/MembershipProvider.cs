// Written from its callers (AuditArchiveHelper.GetMembershipProviderFactory, which 171's
// DefaultDataCollectionTask and StoreEventsTask call when the instance collects group memberships;
// the archive's event copier): the SharePoint groups an archive record is given.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using ILog = global::Common.Logging.ILog;
using LogManager = global::Common.Logging.LogManager;

namespace Ellavan.Spa.Core.Membership
{
    /// <summary>The group memberships of one move to the archive; disposed when the move ends.</summary>
    public interface IMembershipProvider : IDisposable
    {
        /// <summary>The SharePoint groups (with their members) of the site collection; empty when they cannot be read.</summary>
        ICollection<SharePointGroup> GetGroups(Guid siteId);
    }

    /// <summary>
    /// Asks the SharePoint data service once per site collection and keeps the answer for the move; the
    /// service is opened at the first question. A site whose groups cannot be read is logged and gets none.
    /// </summary>
    internal sealed class SharePointGroupMembershipProvider : IMembershipProvider
    {
        private static readonly ILog Log = LogManager.GetCurrentClassLogger();

        private readonly ISharePointServiceProvider serviceProvider;
        private readonly IDataSetWriter<LogEventInfo> logWriter;
        private readonly Dictionary<Guid, ICollection<SharePointGroup>> groups = new Dictionary<Guid, ICollection<SharePointGroup>>();
        private CustomResourceWrapper<ISharePointDataService> dataService;

        public SharePointGroupMembershipProvider(ISharePointServiceProvider serviceProvider, IDataSetWriter<LogEventInfo> logWriter)
        {
            this.serviceProvider = serviceProvider;
            this.logWriter = logWriter;
        }

        public ICollection<SharePointGroup> GetGroups(Guid siteId)
        {
            if (!groups.TryGetValue(siteId, out var result))
            {
                result = ReadGroups(new SiteKey { Id = siteId });
                groups.Add(siteId, result);
            }
            return result;
        }

        private ICollection<SharePointGroup> ReadGroups(SiteKey key)
        {
            try
            {
                if (dataService == null)
                    dataService = serviceProvider.GetDataService();
                return (ICollection<SharePointGroup>)dataService.Get().GetGroups(key) ?? new List<SharePointGroup>();
            }
            catch (CommunicationException ex)
            {
                Log.Error(string.Format(CultureInfo.InvariantCulture, "Cannot get groups for site '{0}'", key.Id), ex);
                logWriter?.LogEvent(EventsHelper.CannotGetSharePointGroupsEvent(key, ex.Message));
                return new List<SharePointGroup>();
            }
        }

        public void Dispose()
        {
            dataService?.Dispose();
            dataService = null;
        }
    }
}
