// Written from its caller (171 SitInstanceManager: new GroupMembersPagedAsyncLookupSpSide(new
// GroupMembershipServiceClientWrapper(ServiceHelper.GetGroupMembershipServiceProvider(instance), 50, 500, log)))
// and the paged lookup it feeds (147 PrincipalProcessor: BeginSearch, EndSearch, Abort): the client side of
// the SharePoint-side group-membership search. Each search runs on a channel of its own from the provider;
// a channel that fails to communicate is replaced, up to the given number of attempts, after the given
// delay (the meaning of the caller's 50 and 500 is inferred).
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Ellavan.Common.Sit.CreationPolicy;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using ILog = global::Common.Logging.ILog;

namespace Ellavan.Spa.Core.Services
{
    public sealed class GroupMembershipServiceClientWrapper : IGroupMembersPagedAsyncLookupService, IDisposable
    {
        private readonly ICreationPolicy<CustomResourceWrapper<IGroupMembersPagedAsyncLookupService>> serviceProvider;
        private readonly int maxAttempts;
        private readonly int retryDelayMilliseconds;
        private readonly ILog log;

        /// <summary>The pending searches, so that Abort can close the channel one runs on.</summary>
        private readonly ConcurrentDictionary<IAsyncResult, Search> searches = new ConcurrentDictionary<IAsyncResult, Search>();

        public GroupMembershipServiceClientWrapper(ICreationPolicy<CustomResourceWrapper<IGroupMembersPagedAsyncLookupService>> serviceProvider,
            int maxAttempts, int retryDelayMilliseconds, ILog log)
        {
            this.serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            this.maxAttempts = Math.Max(1, maxAttempts);
            this.retryDelayMilliseconds = retryDelayMilliseconds;
            this.log = log;
        }

        public IAsyncResult BeginSearch(MemberSearchRequest searchRequest, AsyncCallback callback, object state)
        {
            var search = new Search();
            var task = new Task<MemberSearchResult>(_ => Run(searchRequest, search), state);
            searches[task] = search;
            if (callback != null)
                task.ContinueWith(t => callback(t), TaskScheduler.Default);
            task.Start(TaskScheduler.Default);
            return task;
        }

        public MemberSearchResult EndSearch(IAsyncResult asyncResult)
        {
            var task = asyncResult as Task<MemberSearchResult> ?? throw new ArgumentException("The result was not made by this client.", nameof(asyncResult));
            searches.TryRemove(asyncResult, out _);
            try
            {
                return task.Result;
            }
            catch (System.AggregateException exception) when (exception.InnerExceptions.Count == 1)
            {
                throw exception.InnerException;
            }
        }

        /// <summary>Closes the channel of a pending search; its EndSearch then fails.</summary>
        public void Abort(IAsyncResult asyncResult)
        {
            if (searches.TryRemove(asyncResult, out var search))
                search.Abort();
        }

        public void Dispose()
        {
            foreach (var asyncResult in searches.Keys)
                Abort(asyncResult);
        }

        private MemberSearchResult Run(MemberSearchRequest request, Search search)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    using (var channel = serviceProvider.Create())
                    {
                        if (!search.Attach(channel))
                            throw new OperationCanceledException("The member search was aborted.");
                        var service = channel.Get();
                        return service.EndSearch(service.BeginSearch(request, null, null));
                    }
                }
                catch (Exception exception) when ((exception is CommunicationException || exception is TimeoutException) && !search.IsAborted && attempt < maxAttempts)
                {
                    log?.Warn($"Group membership search failed (attempt {attempt} of {maxAttempts}), retrying in {retryDelayMilliseconds} ms: {exception.Message}");
                    Thread.Sleep(retryDelayMilliseconds);
                }
            }
        }

        private sealed class Search
        {
            private readonly object sync = new object();
            private IDisposable channel;

            public bool IsAborted { get; private set; }

            public bool Attach(IDisposable newChannel)
            {
                lock (sync)
                {
                    channel = newChannel;
                    return !IsAborted;
                }
            }

            public void Abort()
            {
                IDisposable current;
                lock (sync)
                {
                    IsAborted = true;
                    current = channel;
                }
                current?.Dispose();
            }
        }
    }
}
