/*
 * Runs event collection for one domain on a dedicated thread and lets other threads block until
 * collection is marked finished. The constructor only stores the scope, domain, credentials, save
 * path, per-controller options, logger and cancellation sources for CollectEvents to use.
 */
using System;
using System.Threading;
using System.Security.Principal;
using Ellavan.ADA.Common.Providers;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.Common.Collections;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.LongTasks;
using Ellavan.Common.LongTasks.Impl;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.WeakReference;
using Ellavan.Service;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common.Resreplication;
using Ellavan.Common.Auditing.Integration;
using Ellavan.ADA.Common.Transactions;
using Ellavan.Common.Auditing.Entities;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.Common.EventCollector
{
    public partial class EventLogCollector
    {
        readonly string _domainName;
        readonly AccountInfo _accessCreds;
        readonly string _logPath;
        readonly ILogger _logger;
        readonly DcOptionsContainer _collectionOptions;
        /// <summary>
        /// Optional; the constructor's default leaves it null.
        /// </summary>
        readonly Ellavan.Common.Services.Threading.CancellationTokenSource _finishingToken;
        readonly ManualResetEvent _finishCollectingEvent;
        readonly Guid _scopeId;
        readonly ICancellationTokenSource _forceCancelToken;
 
        public EventLogCollector(Guid scopeId, string domainName, AccountInfo accountInfo, string savePath, DcOptionsContainer options, ILogger logger, ICancellationTokenSource forceCancelToken, Ellavan.Common.Services.Threading.CancellationTokenSource finishingToken = null)
        {
            _domainName = domainName;
            _accessCreds = accountInfo;
            _logPath = savePath;
            _collectionOptions = options;
            _logger = logger;
            _finishingToken = finishingToken;
            _forceCancelToken = forceCancelToken;
            // Created unsignaled, so Wait blocks until something sets it.
            _finishCollectingEvent = new ManualResetEvent(false);
            _scopeId = scopeId;
        }
        /// <summary>
        /// Starts a new foreground thread running CollectEvents and returns at once; each call
        /// starts another thread.
        /// </summary>
        public void StartCollectEvents()
        {
            Thread thread = new Thread(CollectEvents);
            thread.Start();
        }

        /// <summary>
        /// Blocks with no timeout until _finishCollectingEvent is set.
        /// </summary>
        public void Wait()
        {
            _finishCollectingEvent.WaitOne();
        }
    }
}
