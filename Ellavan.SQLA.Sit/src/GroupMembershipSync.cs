/*
 * Runs a background thread that expands Windows groups and users taken from server logins and
 * database users into their members. Each principal gets an integer id, and principals and
 * parent-child relations are streamed to the consumer. AddLogin and AddUser queue principals under
 * queueLock. The worker loop starts paged async lookups up to MaxThreads, waits on their handles
 * together with the cancellation handle, reads finished pages, queues nested principals and
 * retries failures. Principals with a SID are tracked in principalsBySid, those without one by
 * distinguished name. After StopWorker and a drained queue, failed principals are written as
 * unknown, deferred relations are emitted and the consumer is completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.Common.SitLib.GroupMembers;
using Ellavan.Common.SitLib.GroupMembers.AdUtils;
using Ellavan.SQLA.Common;
using Ellavan.SQLA.Common.LogUtils;
using Ellavan.SQLA.Sit.Configuration;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot;
using CancellationToken = Ellavan.Common.Sit.Cancellation.CancellationToken;
using IGroupMembersPagedAsyncLookup = Ellavan.SQLA.Sit.Membership.IGroupMembersPagedAsyncLookup;

/// <summary>
///     Finds all members of Windows groups and passes them to the membership consumer.
///     Resolves all NT users and groups that exist in servers instances being archived.
/// </summary>
internal sealed class GroupMembershipSync : CollectContext
{
    /// <summary>
    ///     Initializes a new instance of <see cref="GroupMembershipSync" /> class.
    /// </summary>
    /// <param name="lookup">Group members lookup adapter.</param>
    /// <param name="membershipConfiguration">Membership gathering configuration structure.</param>
    /// <param name="consumer">Windows membership snapshot consumer.</param>
    /// <param name="logger">Collect logger instance.</param>
    /// <param name="cancellationToenSource">Cancellation token.</param>
    public GroupMembershipSync(IGroupMembersPagedAsyncLookup lookup, MembershipConfiguration membershipConfiguration,
        IWindowsMembershipConsumer consumer, CollectLogger logger, CancellationToken cancellationToenSource)
    {
        this.lookup = lookup;
        this.membershipConfiguration = membershipConfiguration;
        this.consumer = consumer;
        this.logger = logger;
        this.cancellationToenSource = cancellationToenSource;

        // The thread is created here but not started; StartWorker starts it and it runs
        // PerformMembershipGathering until the main loop exits.
        workingThread = new Thread(PerformMembershipGathering);
    }

    /// <summary>
    ///     Starts all the things.
    /// </summary>
    public void StartWorker()
    {
        // A Thread can be started only once, so a second StartWorker call throws
        // ThreadStateException.
        workingThread.Start();
    }

    /// <summary>
    ///     Signals to stop all the things and waits for it.
    /// </summary>
    public void StopWorker()
    {
        // Clearing the flag does not stop work at once: the loop keeps running while searches are
        // active or requests are queued, so Join waits until those drain or cancellation is
        // signalled.
        isRunning = false;

        workingThread.Join();
    }

    /// <summary>
    ///     Puts the login into processing queue.
    /// </summary>
    /// <param name="login">Login instance.</param>
    public void AddLogin(Login login)
    {
        // Only Windows groups and Windows logins are tracked; every other login type is dropped
        // without a log entry.
        if (login.LoginType != ServerPrincipalType.WINDOWS_GROUP &&
            login.LoginType != ServerPrincipalType.WINDOWS_LOGIN)
        {
            return;
        }

        // Raised before the duplicate check; if the principal turns out to be known already, the
        // next StartLookupAsyncCalls pass resets the flag from the real queue contents.
        isMembershipRequestEnqueued = true;

        var principalInfo = CreatePrincipalInfo(login);

        EnqueuePrincipalInfoIfNotExist(principalInfo);

        logger.Debug("Principal added: " + PrintToString(login));
    }

    /// <summary>
    ///     Puts the user into processing queue.
    /// </summary>
    /// <param name="user"><see cref="User" /> instance.</param>
    public void AddUser(User user)
    {
        // Only Windows groups and Windows users are tracked; every other user type is dropped
        // without a log entry.
        if (user.UserType != DbPrincipalType.WINDOWS_GROUP && user.UserType != DbPrincipalType.WINDOWS_USER)
        {
            return;
        }

        isMembershipRequestEnqueued = true;

        // The principal built from a user carries only the SID, so its group or user type is
        // decided later by the lookup result.
        var principalInfo = CreatePrincipalInfo(user);

        EnqueuePrincipalInfoIfNotExist(principalInfo);

        logger.Debug("Principal added: " + PrintToString(user));
    }

    /// <summary>
    ///     Puts the new principal into processing queue if it doesn't exist in <see cref="principalsBySid" />.
    /// </summary>
    /// <param name="info"><see cref="PrincipalInfo" /> instance.</param>
    private void EnqueuePrincipalInfoIfNotExist(PrincipalInfo info)
    {
        int id;

        // The principal is registered with a fresh id in Pending state; a false result means it
        // was already registered, so it is queued at most once however many logins or users carry
        // it.
        if (!ShouldProcessPrincipal(info, EntryState.Pending, out id))
        {
            return;
        }

        // The lock is needed because the worker thread dequeues from the same queue in
        // TryGetSearchSessionToStart.
        lock (queueLock)
        {
            newPrincipalInfosQueue.Enqueue(info);
            // Setting the flag inside the lock keeps it consistent with the queue when
            // StartLookupAsyncCalls reads both under the same lock.
            isMembershipRequestEnqueued = true;
        }
    }

    /// <summary>
    ///     Main method for <see cref="workingThread" />.
    /// </summary>
    private void PerformMembershipGathering()
    {
        // The list is used only by the worker thread and is created here so the catch block can
        // abort whatever searches were running when an exception escaped.
        var activeSearchSessions = new List<PendingSearch>();

        try
        {
            // On either exception path SendMissingPrincipals is not reached, so consumer.Complete
            // is not called from this method.
            ProcessRequestsLoop(activeSearchSessions);
        }
        catch (OperationCanceledException)
        {
            // Cancellation ends the thread with only a log entry; active searches are not aborted
            // on this path.
            logger.TraceInformation("Membership gathering operation has been canceled.");
        }
        catch (Exception ex)
        {
            logger.TraceError(
                string.Format("Membership gathering has been stopped with an exception: {0}", ex));
            AbortAllOngoingRequests(activeSearchSessions);
        }
    }

    /// <summary>
    ///     This method contains a long-running main cycle.
    /// </summary>
    private void ProcessRequestsLoop(List<PendingSearch> activeSearchSessions)
    {
        logger.TraceInformation("Membership gathering has been started.");

        // Declared outside the loop so the while condition can read the value from the last pass.
        var hasActiveSearches = false;

        // The loop runs until StopWorker has cleared isRunning, no search is active and nothing is
        // queued. A retry not yet due keeps isMembershipRequestEnqueued true, so the loop keeps
        // polling until that retry can start.
        do
        {
            // Finished calls are read first so their slots are freed before the number of new
            // starts is worked out.
            ReadMembersLoop(activeSearchSessions);

            // Example: MaxThreads 8 with 5 active searches allows 3 new starts. Follow-up pages do
            // not take a slot, because ReadMembersLoop swaps the task inside the existing entry.
            var maxStartedCalls = membershipConfiguration.MaxThreads - activeSearchSessions.Count;
            StartLookupAsyncCalls(activeSearchSessions, maxStartedCalls);

            hasActiveSearches = CollectionHelpers.HasItems(activeSearchSessions);
            if (hasActiveSearches)
            {
                var count = activeSearchSessions.Count;
                // WaitHandle.WaitAny accepts at most 64 handles, so with the cancellation handle
                // included this needs MaxThreads of 63 or fewer.
                var waitHandles = new WaitHandle[count + 1];

                // When several handles are signalled, WaitAny returns the smallest index, so
                // putting cancellation at index 0 lets it win over finished searches.
                waitHandles[0] = cancellationToenSource.WaitHandle;

                for (var i = 0; i < count; i++)
                {
                    waitHandles[i + 1] = activeSearchSessions[i].Task.AsyncWaitHandle;
                }

                // Waits without a timeout; a finished search only wakes the loop, and the next
                // pass of ReadMembersLoop picks it up.
                var res = WaitHandle.WaitAny(waitHandles);

                // 0 - cancellationToenSource.WaitHandle
                if (res == 0)
                {
                    AbortAllOngoingRequests(activeSearchSessions);
                    return;
                }
            }
            else
            {
                // With no search running, nothing waits on the cancellation handle, so the flag is
                // polled here instead.
                if (cancellationToenSource.IsCancellationRequested)
                {
                    AbortAllOngoingRequests(activeSearchSessions);
                    return;
                }

                // In case no new groups added via AddLogin() or AddUser()
                Thread.Sleep(100);
            }
        } while (isRunning || hasActiveSearches || isMembershipRequestEnqueued);

        // Reached only after a normal loop exit; the cancellation returns above skip it.
        SendMissingPrincipals();

        logger.TraceInformation("Membership gathering is finished.");
    }

    /// <summary>
    ///     The method takes new principals from queue and starts lookup requests.
    /// </summary>
    private void StartLookupAsyncCalls(List<PendingSearch> activeSearchSessions, int maximumAllowedToStart)
    {
        // Each pass starts at most one search, and the loop stops at the first pass that finds
        // nothing to start.
        for (var i = 0; i < maximumAllowedToStart; i++)
        {
            SearchState searchSession;
            bool hasPendingRequests;

            bool sessionFound;
            lock (queueLock)
            {
                sessionFound = TryGetSearchSessionToStart(out searchSession, out hasPendingRequests);
                // The flag is overwritten from the queue state here, so it turns false only when
                // all three queues are empty.
                isMembershipRequestEnqueued = hasPendingRequests;
            }

            if (!sessionFound)
            {
                // No groups
                break;
            }

            // A null continuation mark requests the first page of members.
            var request = CreateSearchRequest(searchSession, null);

            try
            {
                // A null result or an exception from BeginSearch is recorded as a failed lookup at
                // once; unlike failures seen at EndSearch, it is not retried.
                var result = lookup.BeginSearch(request, null, null);
                if (result != null)
                {
                    // The session is stored next to the async result so ReadMembersLoop can build
                    // follow-up page requests and retries from it.
                    activeSearchSessions.Add(new PendingSearch {Task = result, Session = searchSession});
                }
                else
                {
                    UpdateMembershipStatusInfo(searchSession.GroupPrincipalInfo, null);
                }
            }
            catch (Exception ex)
            {
                UpdateMembershipStatusInfo(searchSession.GroupPrincipalInfo, ex);
            }
        }
    }

    /// <summary>
    ///     Searches for next request to process member search in.
    /// </summary>
    private bool TryGetSearchSessionToStart(out SearchState result, out bool hasPendingRequests)
    {
        // The caller already holds queueLock; Monitor locks are reentrant for the owning thread,
        // so taking it again does not block.
        lock (queueLock)
        {
            // Priority order is principals found among members first, then principals from
            // AddLogin and AddUser, then retries whose time has passed. Both fresh kinds start
            // with a zero attempt counter and request the job title.
            if (groupsWithoutTheirMembersQueue.Any())
            {
                var principal = groupsWithoutTheirMembersQueue.Dequeue();

                result = new SearchState
                {
                    GroupPrincipalInfo = principal,
                    RequestStartedTimes = 0,
                    FetchedTitle = true
                };

                hasPendingRequests = true;

                return true;
            }

            if (newPrincipalInfosQueue.Any())
            {
                var principal = newPrincipalInfosQueue.Dequeue();

                result = new SearchState
                {
                    GroupPrincipalInfo = principal,
                    RequestStartedTimes = 0,
                    FetchedTitle = true
                };

                hasPendingRequests = true;

                return true;
            }

            if (requeueSessionQueue.Any())
            {
                // Only the head is checked. Every retry is due at the current time plus the same
                // RetryTimeout, so due times rise in queue order and the head is the earliest.
                if (requeueSessionQueue.Peek().BeginRetryTime < DateTime.UtcNow)
                {
                    result = requeueSessionQueue.Dequeue().Request;
                    hasPendingRequests = true;

                    return true;
                }

                // Example: with the head due 500 ms after its failure and only 300 ms gone,
                // nothing starts, but pending stays true so the main loop keeps polling.
                result = null;
                hasPendingRequests = true;

                return false;
            }

            result = null;
            hasPendingRequests = false;

            return false;
        }
    }

    /// <summary>
    ///     Builds the member search request for the session.
    /// </summary>
    private MemberSearchRequest CreateSearchRequest(SearchState session, byte[] continuationMark)
    {
        // The page size comes from configuration; the continuation mark is null for the first page
        // and otherwise the mark returned with the previous page.
        var request = new MemberSearchRequest(session.GroupPrincipalInfo, membershipConfiguration.PageSize,
            continuationMark);

        // The job title is requested only while FetchedTitle is set; the retry path clears it to
        // try once more without the extra attribute.
        if (session.FetchedTitle)
        {
            request.AdditionalAttributes.Add(new AttributeRequestInfo(AdConstants.IAttributes.JobTitle, false));
        }

        return request;
    }

    /// <summary>
    ///     Waits for async calls to finish and processes them one by one.
    /// </summary>
    private void ReadMembersLoop(List<PendingSearch> activeSearchSessions)
    {
        // Copied to an array because entries are removed from the list during the loop; calls
        // still running are left untouched.
        var completedCalls = activeSearchSessions.Where(x => x.Task.IsCompleted).ToArray();
        foreach (var call in completedCalls)
        {
            try
            {
                // GetResult may throw, and the catch block below then decides between a retry and
                // recording a failure.
                var searchResult = GetResult(call);

                // A null result counts as a failed lookup and is not retried.
                if (searchResult == null)
                {
                    activeSearchSessions.Remove(call);
                    UpdateMembershipStatusInfo(call.Session.GroupPrincipalInfo, null);

                    continue;
                }

                // The requested principal comes from the reply, so it may carry a SID that the
                // request, keyed by distinguished name, did not have.
                var searchResultPrincipal = searchResult.RequestedPrincipal;

                PrincipalEntry principalEntry;

                // Principals without SID are matched by the distinguished name of the requested principal
                if (!principalsBySid.TryGet(searchResultPrincipal, out principalEntry))
                {
                    // The session still holds the principal as it was requested, which is the key
                    // used in the DN storage.
                    var initialPrincipal = call.Session.GroupPrincipalInfo;

                    // A reply that matches neither a known SID nor a stored DN is dropped without
                    // being recorded as a failure.
                    if (!storageForPrincipalsWithUnresolvedSids.ContainsKey(initialPrincipal.DistinguishedName))
                    {
                        logger.Debug("Group with an unknown SID appeared: " + PrintToString(initialPrincipal) +
                                     ", reply principal: " + PrintToString(searchResultPrincipal));

                        activeSearchSessions.Remove(call);

                        continue;
                    }

                    logger.Debug("Received members from Active Directory for group: " +
                                 PrintToString(initialPrincipal) + ", reply principal: " +
                                 PrintToString(searchResultPrincipal));

                    var groupEntry = storageForPrincipalsWithUnresolvedSids[initialPrincipal.DistinguishedName];

                    // A set ComputedId means another search already resolved this DN, so this
                    // reply is discarded.
                    if (groupEntry.ComputedId.HasValue)
                    {
                        logger.Debug("Principal has already been processed: " + PrintToString(searchResultPrincipal));

                        activeSearchSessions.Remove(call);

                        continue;
                    }

                    bool created;
                    // The reply principal gets a Pending id, which is copied into the DN entry so
                    // SendMissingPrincipals can later emit the parent links held in its Indexes.
                    principalEntry = principalsBySid.GetOrAdd(searchResultPrincipal,
                        () => CreatePrincipalEntry(RetrieveNewId(), EntryState.Pending), out created);
                    groupEntry.ComputedId = principalEntry.Id;

                    logger.Debug(string.Format("Principal {0} got the id {1}", PrintToString(searchResultPrincipal),
                        groupEntry.ComputedId));

                    // If the SID was already registered by another path, the DN entry takes over
                    // that id and the members are left to that other path.
                    if (!created)
                    {
                        logger.Debug("Principal has already been processed: " + PrintToString(searchResultPrincipal));

                        activeSearchSessions.Remove(call);

                        continue;
                    }
                }

                // Pending or Failed entries become Processed here. Example: a group with three
                // pages is written on page one, and pages two and three see Processed and skip the
                // write.
                var isNotStoredYet = principalEntry.State != EntryState.Processed;
                principalEntry.State = EntryState.Processed;
                var groupId = principalEntry.Id;

                if (isNotStoredYet)
                {
                    PutPrincipalIntoSnapshot(searchResultPrincipal, groupId, false);
                }

                logger.Debug("Processing members for group: " + PrintToString(searchResultPrincipal));

                // The members of this page are stored with this group's id as their parent.
                ProcessChildrenPrincipalsFromSearchResult(groupId, searchResult.Members);

                // With a continuation mark the same entry stays in the list with a new task,
                // keeping the session and its FetchedTitle choice for the next page.
                if (searchResult.ContinuationMark != null)
                {
                    var newRequest = CreateSearchRequest(call.Session, searchResult.ContinuationMark);

                    var task = lookup.BeginSearch(newRequest, null, null);
                    if (task != null)
                    {
                        call.Task = task;
                    }
                    else
                    {
                        // If the follow-up page cannot start, the session ends quietly; members
                        // from earlier pages stay stored and no failure is recorded.
                        activeSearchSessions.Remove(call);
                    }
                }
                else
                {
                    // The last one
                    activeSearchSessions.Remove(call);
                }
            }
            catch (Exception ex)
            {
                // A partial result may arrive directly or wrapped as the inner exception, so both
                // forms are checked.
                var isPartialResult = false;

                if (ex is PartialResultException)
                {
                    isPartialResult = true;
                }

                if (ex.InnerException != null && ex.InnerException is PartialResultException)
                {
                    isPartialResult = true;
                }

                var session = call.Session;

                logger.Debug(string.Format("Group members lookup attempt failed for {0}: {1}",
                    PrintToString(session.GroupPrincipalInfo), ex));

                // Example with RetryCount 2: failures one and two raise the counter to 1 and 2.
                // Failure three switches to no job title with the counter reset, two more failures
                // are retried, and the sixth records the failure. A partial result jumps straight
                // to the no-title stage.
                if (session.RequestStartedTimes >= membershipConfiguration.RetryCount || isPartialResult)
                {
                    if (session.FetchedTitle)
                    {
                        // Retry once more without additional attributes
                        session.RequestStartedTimes = 0;
                        session.FetchedTitle = false;
                        // A retry starts again from the first page, because the continuation mark
                        // is not kept in the session.
                        EnqueueRetry(session, DateTime.UtcNow.AddMilliseconds(membershipConfiguration.RetryTimeout));
                    }
                    else
                    {
                        UpdateMembershipStatusInfo(session.GroupPrincipalInfo, ex);
                    }
                }
                else
                {
                    session.RequestStartedTimes++;
                    EnqueueRetry(session, DateTime.UtcNow.AddMilliseconds(membershipConfiguration.RetryTimeout));
                }

                // The failed call always leaves the list; a retry returns later as a new entry
                // through TryGetSearchSessionToStart.
                activeSearchSessions.Remove(call);
            }
        }
    }

    /// <summary>
    ///     Returns the result of call.
    ///     Partial results are accepted only for requests without additional attributes.
    /// </summary>
    private MemberSearchResult GetResult(PendingSearch call)
    {
        MemberSearchResult result;

        try
        {
            // EndSearch can report a partial result either as PartialResultException or wrapped in
            // another exception.
            result = lookup.EndSearch(call.Task);
        }
        catch (PartialResultException pex)
        {
            // With the job title requested, a partial result is rethrown so ReadMembersLoop
            // retries without the attribute; without it, the partial member list is accepted.
            if (call.Session.FetchedTitle)
            {
                throw;
            }

            result = pex.PartialResult;
        }
        catch (Exception ex)
        {
            if (ex.InnerException != null && ex.InnerException is PartialResultException)
            {
                if (call.Session.FetchedTitle)
                {
                    throw;
                }

                result = ((PartialResultException) ex.InnerException).PartialResult;
            }
            else
            {
                // Every other exception is rethrown unchanged for the retry logic in
                // ReadMembersLoop.
                throw;
            }
        }

        return result;
    }

    /// <summary>
    ///     Enqueues the member search session to re-execution, which will start in a specific time.
    /// </summary>
    private void EnqueueRetry(SearchState session, DateTime time)
    {
        // The lock is needed because TryGetSearchSessionToStart peeks at and dequeues from this
        // queue.
        lock (queueLock)
        {
            var requeueSession = new RetryEntry
            {
                Request = session,
                BeginRetryTime = time
            };

            requeueSessionQueue.Enqueue(requeueSession);
        }

        // The logged attempt number is the counter after the caller has raised or reset it.
        logger.Debug(string.Format(
            "Retry group member enumeration for {0}, attempt {1}, at {2}, with additional attributes: {3}",
            PrintToString(session.GroupPrincipalInfo), session.RequestStartedTimes, time.ToLongTimeString(),
            session.FetchedTitle));
    }

    /// <summary>
    ///     Processes half of the lookup pair (parent/children).
    ///     Stores relationships of the members and schedules groups for their own member lookup.
    /// </summary>
    private void ProcessChildrenPrincipalsFromSearchResult(int parentId, ICollection<PrincipalInfo> memberSearchResult)
    {
        // The null-conditional keeps logging working when the member collection is null.
        logger.Debug(string.Format("Processing {1} children of parent {0}", parentId,
            memberSearchResult?.Count));

        if (memberSearchResult == null || memberSearchResult.Count == 0)
        {
            return;
        }

        // The results are first collected in these lists and written after the loop, so principals
        // registered as Processed on this page are stored before this page's relations.
        var groupsWithIncorrectSid = new List<KeyValuePair<int, PrincipalInfo>>(); //NOSONAR
        var newGroupMemberRelationships = new List<int>(); //NOSONAR
        var newPrincipals = new List<PrincipalInfo>(); //NOSONAR

        foreach (var originalMember in memberSearchResult)
        {
            var originalPrincipal = originalMember;

            // Members explicitly marked as not security principals get no id and no relation.
            if (!IsResolvedInGroup(originalPrincipal))
            {
                logger.Debug("Principal failed to process: " + PrintToString(originalPrincipal));

                continue;
            }

            if (originalPrincipal.BinarySid != null)
            {
                int id;

                // A member whose type is still open is registered as Pending and queued for its
                // own lookup. A member of known type is registered as Processed and written now,
                // and is queued only if it is a security-enabled group.
                if (IsUnresolvedInGroup(originalPrincipal))
                {
                    if (ShouldProcessPrincipal(originalPrincipal, EntryState.Pending, out id))
                    {
                        newPrincipals.Add(originalPrincipal);
                    }
                }
                else if (ShouldProcessPrincipal(originalPrincipal, EntryState.Processed, out id))
                {
                    groupsWithIncorrectSid.Add(new KeyValuePair<int, PrincipalInfo>(id, originalPrincipal));

                    if (ShouldProcessGroup(originalPrincipal))
                    {
                        newPrincipals.Add(originalPrincipal);
                    }
                }

                // A relation is added for every member with a SID, whether its id is new or
                // already known.
                newGroupMemberRelationships.Add(id);

                logger.Debug("Windows principal has been processed: " + PrintToString(originalPrincipal));
            }

            // Principals without SID
            else
            {
                // Members without a SID are keyed by distinguished name until a lookup provides an
                // id.
                var distinguishedName = originalPrincipal.DistinguishedName;

                if (storageForPrincipalsWithUnresolvedSids.ContainsKey(distinguishedName))
                {
                    var groupEntry = storageForPrincipalsWithUnresolvedSids[distinguishedName];

                    // If the DN already has an id, the relation is emitted now; otherwise the
                    // parent is remembered and linked in SendMissingPrincipals once an id exists.
                    if (groupEntry.ComputedId.HasValue)
                    {
                        newGroupMemberRelationships.Add(groupEntry.ComputedId.Value);
                    }
                    else
                    {
                        var indexes = groupEntry.Indexes;

                        if (!indexes.Contains(parentId))
                        {
                            indexes.Add(parentId);
                        }
                    }
                }
                else
                {
                    // The first sighting of a DN stores this parent and queues the principal for a
                    // lookup that can supply its SID.
                    storageForPrincipalsWithUnresolvedSids.Add(distinguishedName,
                        new GroupEntry {Indexes = new HashSet<int> {parentId}});

                    newPrincipals.Add(originalPrincipal);
                }

                logger.Debug("Unresolved Windows principal has been processed: " +
                             PrintToString(originalPrincipal));
            }
        }

        foreach (var groupKvp in groupsWithIncorrectSid)
        {
            PutPrincipalIntoSnapshot(groupKvp.Value, groupKvp.Key, false);
        }

        foreach (var association in newGroupMemberRelationships)
        {
            PutGroupMemberRelationshipIntoSnapshot(parentId, association);
        }

        // No flag update is needed here: this runs on the worker thread, and the next
        // StartLookupAsyncCalls pass inspects the queue directly.
        lock (queueLock)
        {
            foreach (var newPrincipalInfoplus in newPrincipals)
            {
                groupsWithoutTheirMembersQueue.Enqueue(newPrincipalInfoplus);

                logger.Debug("Scheduled for members lookup: " + PrintToString(newPrincipalInfoplus));
            }
        }
    }

    /// <summary>
    ///     Principals whose type is not known yet need their own lookup.
    /// </summary>
    private bool IsUnresolvedInGroup(PrincipalInfo principal)
    {
        // Example: IsGroup false with no job title returns true, so a lookup follows. IsGroup
        // false with a job title returns false. A group always returns false because IsGroup then
        // has a value.
        if (IsGroup(principal) || HasAttribute(principal, AdConstants.IAttributes.JobTitle))
        {
            return !principal.IsGroup.HasValue;
        }

        return true;
    }

    /// <summary>
    ///     Principals explicitly marked as non-security principals are skipped.
    /// </summary>
    private bool IsResolvedInGroup(PrincipalInfo principal)
    {
        var isSecurityPrincipal = principal.IsSecurityPrincipal;

        // This is the same as isSecurityPrincipal != false. Null and true keep the member, and only an explicit
        // false skips it.
        return !(!isSecurityPrincipal.GetValueOrDefault() & isSecurityPrincipal.HasValue);
    }

    private bool HasAttribute(PrincipalInfo principal, string attributeName)
    {
        IList<string> values;

        // Only the return value of TryGetPropertyValues is used; the values themselves are not
        // inspected.
        return AdHelper.TryGetPropertyValues<string>(principal.AdditionalAttributes, attributeName, out values);
    }

    /// <summary>
    ///     Abort all ative searches.
    /// </summary>
    private void AbortAllOngoingRequests(List<PendingSearch> activeSearchSessions)
    {
        PendingSearch item = null;

        foreach (var session in activeSearchSessions)
        {
            item = session;

            try
            {
                // A failed abort is logged as a warning and does not stop the remaining aborts;
                // aborted principals are not recorded as failed.
                lookup.Abort(item.Task);
                logger.TraceInformation("Request aborted for " +
                                        PrintToString(item.Session.GroupPrincipalInfo));
            }
            catch (Exception ex)
            {
                logger.TraceWarning(string.Format("Request cannot be aborted for {0}: {1}",
                    PrintToString(item.Session.GroupPrincipalInfo), ex));
            }
        }
    }

    /// <summary>
    ///     Stores the principals whose lookup failed and all pending relationships.
    /// </summary>
    private void SendMissingPrincipals()
    {
        // After cancellation nothing more is written and the consumer is not completed.
        if (cancellationToenSource.IsCancellationRequested)
        {
            return;
        }

        foreach (var principalInfo in principalsWithFailedLookup)
        {
            if (principalInfo.BinarySid != null)
            {
                PrincipalEntry principalEntry;

                // A principal with a SID but no cache entry falls through to the DN check below.
                if (principalsBySid.TryGet(principalInfo, out principalEntry))
                {
                    // A principal that was processed by another path after its lookup failed is
                    // skipped, so it is not written twice.
                    if (principalEntry.State == EntryState.Processed)
                    {
                        continue;
                    }

                    var id = principalEntry.Id;

                    logger.Debug(string.Format("Unresolved principal {0} is stored with the id {1}",
                        PrintToString(principalInfo), id));

                    PutPrincipalIntoSnapshot(principalInfo, id, true);

                    continue;
                }
            }

            // Principal is without sid
            if (storageForPrincipalsWithUnresolvedSids.ContainsKey(principalInfo.DistinguishedName))
            {
                var groupEntry = storageForPrincipalsWithUnresolvedSids[principalInfo.DistinguishedName];

                if (!groupEntry.ComputedId.HasValue)
                {
                    // An id is assigned here so that the relation loop below can link this
                    // principal to the parents recorded in its Indexes.
                    groupEntry.ComputedId = RetrieveNewId();
                }

                logger.Debug(string.Format("Unresolved principal {0} is stored with the id {1}",
                    PrintToString(principalInfo), groupEntry.ComputedId));

                PutPrincipalIntoSnapshot(principalInfo, groupEntry.ComputedId.Value, true);
            }
        }

        foreach (var groupEntry in storageForPrincipalsWithUnresolvedSids.Values)
        {
            var id = groupEntry.ComputedId;
            // DN entries that were never resolved and never failed have no id, so their parent
            // links are not emitted.
            if (id == null)
            {
                continue;
            }

            foreach (var parentId in groupEntry.Indexes)
            {
                logger.Debug(string.Format("Create parent-child index {0} -> {1}", parentId,
                    groupEntry.ComputedId.Value));

                PutGroupMemberRelationshipIntoSnapshot(parentId, groupEntry.ComputedId.Value);
            }
        }

        // Complete is called only after all principals and relations have been put.
        consumer.Complete();
    }

    private void PutPrincipalIntoSnapshot(PrincipalInfo principal, int id, bool unknown = false)
    {
        string name;

        // The logon name is preferred, with the distinguished name as the fallback.
        if (!string.IsNullOrEmpty(principal.LogonName))
        {
            name = principal.LogonName;
        }
        else
        {
            name = principal.DistinguishedName;
        }

        var result = new WsPrincipal
        {
            Id = id,
            Name = name,
            Sid = SidToString(principal.BinarySid)
        };

        // The unknown flag overrides the type. The job title is read only for non-groups, and a
        // non-group with no name becomes Unknown.
        if (unknown)
        {
            result.PrincipalType = WsPrincipalType.Unknown;
        }
        else if (IsGroup(principal))
        {
            result.PrincipalType = WsPrincipalType.Group;
        }
        else
        {
            if (string.IsNullOrEmpty(result.Name))
            {
                result.PrincipalType = WsPrincipalType.Unknown;
            }
            else
            {
                result.PrincipalType = WsPrincipalType.User;
            }

            IList<string> jobTitles;

            if (AdHelper.TryGetPropertyValues<string>(principal.AdditionalAttributes,
                    AdConstants.IAttributes.JobTitle, out jobTitles) && jobTitles.Any())
            {
                // Only the first job title value is stored.
                result.JobTitle = jobTitles[0];
            }
        }

        logger.Debug(string.Format("Principal {0} is stored with the id {1}", PrintToString(result), id));

        consumer.Put(result);
    }

    private void PutGroupMemberRelationshipIntoSnapshot(int parent, int child)
    {
        var result = new WsRelation {Parent = parent, Child = child};

        consumer.Put(result);
    }

    /// <summary>
    ///     Finds the principal among the known ones or registers it with a new id.
    /// </summary>
    /// <param name="principal">The principal to process.</param>
    /// <param name="state">The state of a newly registered principal.</param>
    /// <param name="id">The id of the principal.</param>
    /// <returns>True - if the principal has just been registered.</returns>
    private bool ShouldProcessPrincipal(PrincipalInfo principal, EntryState state, out int id)
    {
        bool created;

        var principalEntry = principalsBySid.GetOrAdd(principal,
            () => CreatePrincipalEntry(RetrieveNewId(), state), out created);

        // The id is taken from the entry whether it was just added or already existed.
        id = principalEntry.Id;

        return created;
    }

    private bool ShouldProcessGroup(PrincipalInfo principal)
    {
        if (IsGroup(principal))
        {
            // Only security-enabled groups are queued for member expansion; other groups are
            // written but not expanded.
            return principal.IsGroupSecurityEnabled == true;
        }

        return false;
    }

    private bool IsGroup(PrincipalInfo principal)
    {
        return principal.IsGroup == true;
    }

    private PrincipalEntry CreatePrincipalEntry(int id, EntryState state)
    {
        return new PrincipalEntry {Id = id, State = state};
    }

    private int RetrieveNewId()
    {
        // Interlocked lets AddLogin and AddUser callers and the worker draw ids concurrently; the
        // field starts at 0, so the first id is 1.
        return Interlocked.Increment(ref idGenerator);
    }

    /// <summary>
    ///     Constructs the new principal.
    /// </summary>
    /// <param name="login">Login instance</param>
    /// <returns>The principal for membership request.</returns>
    private PrincipalInfo CreatePrincipalInfo(Login login)
    {
        var result = new PrincipalInfo {BinarySid = login.SidBin};

        if (login.LoginType == ServerPrincipalType.WINDOWS_GROUP)
        {
            // IsGroup is set only for Windows group logins and left null for Windows logins, so
            // the lookup result decides their type.
            result.IsGroup = true;
        }

        return result;
    }

    /// <summary>
    ///     Constructs the new principal.
    /// </summary>
    /// <param name="user">User instance</param>
    /// <returns>The principal for membership request.</returns>
    private PrincipalInfo CreatePrincipalInfo(User user)
    {
        // IsGroup is left null for both Windows users and Windows groups, so the lookup result
        // decides the type.
        var result = new PrincipalInfo
        {
            BinarySid = user.SidBin
        };

        return result;
    }

    /// <summary>
    ///     Logs the failed lookup and remembers the principal to store it as unknown.
    /// </summary>
    /// <param name="principal">The principal to handle.</param>
    /// <param name="ex">The exception that occured.</param>
    private void UpdateMembershipStatusInfo(PrincipalInfo principal, Exception ex)
    {
        // The failure is always logged, even when the principal is not recorded below.
        logger.TraceWarning(string.Format("Group members lookup has been failed for {0}: {1}",
            PrintToString(principal), ex));

        if (principal.BinarySid != null)
        {
            PrincipalEntry principalEntry;

            if (principalsBySid.TryGet(principal, out principalEntry))
            {
                // Only Pending entries are marked Failed and recorded, so a SID is added once and
                // a processed principal is not downgraded.
                if (principalEntry.State == EntryState.Pending)
                {
                    principalsWithFailedLookup.Add(principal);

                    principalEntry.State = EntryState.Failed;
                }
            }
            else
            {
                logger.TraceWarning("Warning: lookup failed for an unknown principal: " +
                                    PrintToString(principal));
            }
        }
        else if (principal.DistinguishedName != null)
        {
            // A principal without a SID is recorded only if its distinguished name is already in
            // the DN storage.
            if (storageForPrincipalsWithUnresolvedSids.ContainsKey(principal.DistinguishedName))
            {
                principalsWithFailedLookup.Add(principal);
            }
            else
            {
                logger.TraceWarning("Warning: lookup failed for an unknown DN principal: " +
                                    PrintToString(principal));
            }
        }
        else
        {
            logger.TraceWarning("Warning: lookup failed for a principal without SID and DN: " +
                                PrintToString(principal));
        }
    }

    private string PrintToString(PrincipalInfo principalInfo)
    {
        // Used only for log text; nulls are shown as fixed text instead of throwing.
        if (principalInfo == null)
        {
            return "It's null";
        }

        var jobTitle = "It's null";

        if (principalInfo.AdditionalAttributes != null)
        {
            IList<string> jobtitles;

            if (AdHelper.TryGetPropertyValues<string>(principalInfo.AdditionalAttributes,
                    AdConstants.IAttributes.JobTitle, out jobtitles))
            {
                jobTitle = jobtitles.FirstOrDefault();
            }
        }

        return $"LogonName='{PrintToString(principalInfo.LogonName)}', SID='{PrintToString(SidToString(principalInfo.BinarySid))}'" +
               $", DN='{PrintToString(principalInfo.DistinguishedName)}', IsGroup='{principalInfo.IsGroup}'" +
               $", GroupTypeFlags='{principalInfo.GroupType}', IsGroupSecurityEnabled='{principalInfo.IsGroupSecurityEnabled}'" +
               $", IsSecurityPrincipal='{jobTitle}'";
    }

    private string PrintToString(WsPrincipal principal)
    {
        if (principal == null)
        {
            return "It's null";
        }

        return $"Name='{PrintToString(principal.Name)}', Id='{principal.Id}', Sid='{principal.Sid}', " +
               $"PrincipalType='{principal.PrincipalType}', JobTitle='{PrintToString(principal.JobTitle)}'";
    }

    private string PrintToString(Login login)
    {
        if (login == null)
        {
            return "It's null";
        }

        return $"Name='{login.Name}', Sid='{login.Sid}', LoginType='{login.LoginType}'";
    }

    private string PrintToString(User user)
    {
        if (user == null)
        {
            return "It's null";
        }

        return $"Name='{user.Name}', Sid='{user.Sid}', AuthenticationType='{user.AuthenticationType}'";
    }


    private string SidToString(byte[] sidBin)
    {
        if (sidBin is null)
        {
            return null;
        }

        // Each byte becomes two hex digits with the separators removed, so the bytes 0x01 and 0x05
        // give "0105".
        return BitConverter.ToString(sidBin).Replace("-", string.Empty);
    }

    /// <summary>
    /// This overload handles the string values, such as logon names and SID text, that the other
    /// PrintToString overloads pass in.
    /// </summary>
    private string PrintToString<T>(T obj) where T : class
    {
        if (obj == null)
        {
            return "It's null";
        }

        return obj.ToString();
    }

    #region WinAD lookup requests

    /// <summary>
    ///     Source of ids assigned to the principals.
    /// </summary>
    private int idGenerator;

    /// <summary>
    ///     Guards the queues shared with <see cref="workingThread" />.
    /// </summary>
    private readonly object queueLock = new object();

    /// <summary>
    ///     Continiuously working thread executes requests for member of each group
    /// </summary>
    private readonly Thread workingThread;

    #endregion

    #region Membership gatherer specific

    /// <summary>
    /// The lookup follows the Begin/End/Abort async pattern, and its results are matched to
    /// sessions through PendingSearch.
    /// </summary>
    private readonly IGroupMembersPagedAsyncLookup lookup;
    private readonly MembershipConfiguration membershipConfiguration;
    private readonly IWindowsMembershipConsumer consumer;
    private readonly CollectLogger logger;
    /// <summary>
    /// Both its WaitHandle, used in WaitAny, and IsCancellationRequested, polled when idle, are
    /// used.
    /// </summary>
    private readonly CancellationToken cancellationToenSource;

    #endregion

    /// <summary>
    ///     Is true when there are principals waiting for their member lookup.
    /// </summary>
    private volatile bool isMembershipRequestEnqueued;

    /// <summary>
    ///     Membership gatherer works cyclicly. This flag used to allow main work cycle ending.
    /// </summary>
    private volatile bool isRunning = true;

    #region Univeral principal indexes

    /// <summary>
    ///     The queue of principals for non blocking adding while processing in main cycle.
    /// </summary>
    private readonly Queue<PrincipalInfo> newPrincipalInfosQueue = new Queue<PrincipalInfo>();

    /// <summary>
    ///     Principals whose member lookup has failed.
    /// </summary>
    private readonly List<PrincipalInfo> principalsWithFailedLookup = new List<PrincipalInfo>();

    /// <summary>
    ///     Stores computed ids and parent ids for principals without SID, indexed by distinguished name.
    /// </summary>
    private readonly Dictionary<string, GroupEntry> storageForPrincipalsWithUnresolvedSids =
        new Dictionary<string, GroupEntry>();

    #endregion

    #region Searching principal specific

    /// <summary>
    ///     Stores ids and states of the principals with SID.
    /// </summary>
    private readonly PrincipalSidCache principalsBySid = new PrincipalSidCache();

    #endregion

    #region Active search && retry logic

    /// <summary>
    ///     Principals found among the members that need their own member lookup.
    /// </summary>
    private readonly Queue<PrincipalInfo> groupsWithoutTheirMembersQueue = new Queue<PrincipalInfo>();

    /// <summary>
    ///     Member lookup sessions waiting for their retry time.
    /// </summary>
    private readonly Queue<RetryEntry> requeueSessionQueue = new Queue<RetryEntry>();

    #endregion
}
