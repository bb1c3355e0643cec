/*
 * Assigns numeric ids to principals and writes them, along with group-member relations, to a
 * principal consumer and a membership consumer. Principals with an AAD id are queued. A worker
 * thread started by BeginAsyncProcessing runs paged member searches for them through the lookup
 * API, with at most MaxThreads searches in flight at once. Principals without an AAD id are
 * classified by the pipe-separated parts of their login name and written at once. Two
 * principal-keyed maps hold each id and its process state, so repeated principals reuse their id.
 * The queues are shared with callers under one lock. EndAsyncProcessing must come after
 * BeginAsyncProcessing; it stops the loop, and the worker then writes unresolved entries for
 * principals whose search failed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Logging;
using Ellavan.O365.Spa.Sit.Collect.Configuration;
using Ellavan.O365.Spa.Sit.Collect.Consumer;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.GroupMembership;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor
{
  /// <summary>
  /// The worker thread is created once in the constructor, so each instance can run
  /// BeginAsyncProcessing only once; a second Thread.Start throws.
  /// </summary>
  class PrincipalProcessor : IPrincipalProcessor
  {
    private readonly IGroupMembersPagedAsyncLookup _lookupApi;
    private readonly MembershipConfiguration _membershipConfiguration;
    private readonly IPrincipalConsumer _pConsumer;
    private readonly IMembershipConsumer _mConsumer;
    /// <summary>
    /// Starts true so the worker loop keeps polling before any input arrives; only
    /// EndAsyncProcessing clears it. Volatile so the worker sees the write made on the caller's
    /// thread.
    /// </summary>
    private volatile bool _hadInput = true;
    /// <summary>
    /// Set true by ProcessPrincipal on the caller's thread and overwritten by the worker with the
    /// result of each dequeue; the loop condition reads it so one more pass runs after fresh input.
    /// </summary>
    private volatile bool _gotInput;
    private readonly Thread _asyncProcessingThread;
    /// <summary>
    /// Changed only through Interlocked.Increment in GetNextId, so the first id handed out is 1 and
    /// ids stay distinct across threads.
    /// </summary>
    private long _lastId;
    /// <summary>
    /// Filled by callers with AAD principals; the enhancement queue below holds security-group
    /// members found during searches and is drained first.
    /// </summary>
    private readonly Queue<PrincipalInfo> _newPrincipals = new Queue<PrincipalInfo>();
    private readonly Queue<PrincipalInfo> _enhancementQueue = new Queue<PrincipalInfo>();
    private readonly object _lockForQueues = new object();
    /// <summary>
    /// Id and process state for principals that carry an AAD object id, whether passed in by
    /// callers or found as members.
    /// </summary>
    private readonly IPrincipalMap<PrincipalInfo> _azureIdMap = new AzurePrincipalMap();
    /// <summary>
    /// Id and state for principals without an AAD id, filled only by ProcessPrincipal.
    /// </summary>
    private readonly IPrincipalMap<ObjectModel.Principal> _cloudIdMap = new CloudPrincipalMap();
    /// <summary>
    /// Touched only on the worker thread (PrincipalFailed, SaveIdsForFailedMembers), so it is not
    /// locked.
    /// </summary>
    private readonly List<PrincipalInfo> _failedMembers = new List<PrincipalInfo>();
    private readonly System.Threading.CancellationToken _cancellationToken;
    private readonly ILog _logger;

    public PrincipalProcessor(IGroupMembersPagedAsyncLookup lookupApi, MembershipConfiguration membershipConfiguration, IPrincipalConsumer principalConsumer, IMembershipConsumer membershipConsumer, ILog logger, System.Threading.CancellationToken cancellationToken)
    {
      _lookupApi = lookupApi;
      _logger = logger;
      _membershipConfiguration = membershipConfiguration;
      _pConsumer = principalConsumer;
      _mConsumer = membershipConsumer;
      _cancellationToken = cancellationToken;
      // ProcessMembers catches every exception, so an error ends this thread after logging instead
      // of escaping it.
      _asyncProcessingThread = new Thread(() => ProcessMembers());
    }

    /// <summary>
    /// Draws from the same counter as principal ids, so generated ids never collide with them.
    /// </summary>
    public long GenerateId()
    {
      return GetNextId();
    }

    public void BeginAsyncProcessing()
    {
      _asyncProcessingThread.Start();
    }

    public void EndAsyncProcessing()
    {
      // Clearing the flag lets the loop exit once no search is pending and the last dequeue found
      // nothing; Join then waits for the failed-member entries to be written.
      _hadInput = false;
      _asyncProcessingThread.Join();
    }

    public long ProcessPrincipal(ObjectModel.Principal principal)
    {
      // Keeps the worker loop alive for at least one more pass even if EndAsyncProcessing is
      // called right after.
      _gotInput = true;
      long id = 0;
      if (principal.AadId != null)
        EnqueuePrincipal(principal, out id);
      else
      {
        State el;
        // A principal already in the cloud map gets its stored id and is not written again.
        if (_cloudIdMap.TryGetState(principal, out el))
          id = el.Id;
        else
        {
          bool created;
          // A false result is the ordinary case. It includes group claims and names matching no
          // rule, and it takes a fresh id here instead of the one IsWellKnown may have set.
          if (!IsWellKnown(principal, out id))
          {
            el = _cloudIdMap.GetOrAddState(principal, () => CreateState(GetNextId(), ProcessState.Saved), out created);
            id = el.Id;
            if (created)
            {
              // Names the validator accepts as Azure AD names are written as unresolved, since no
              // member search is run for them.
              if (IsAzureAdName(principal))
              {
                PutUnresolvedPrincipalToConsumer(FromPrincipal(principal), id);
              }
              else
              {
                PutPrincipalToConsumer(principal, id);
              }
            }
          }
          else
          {
            // IsWellKnown reports -1 for several claim shapes (for example "nameid|x"); those also
            // draw a fresh id here.
            el = _cloudIdMap.GetOrAddState(principal, () => CreateState(id == -1 ? GetNextId() : id, ProcessState.Saved), out created);
            id = el.Id;
            if (created)
              PutPrincipalToConsumer(principal, id);
          }
        }
      }

      _logger.Debug(String.Format("Collecting principal {0} with assigned id = {1}", PrincipalToString(principal), id));
      return id;
    }

    /// <summary>
    /// Returns true for well-known, guest and sharing-link names with a fresh id. It also returns
    /// true with id -1 for the shapes checked below. Group claims get an id but return false.
    /// </summary>
    private bool IsWellKnown(ObjectModel.Principal principal, out long id)
    {
      var wkType = WellKnownType.None;
      id = 0;
      var claimParts = principal.LoginName.Split('|');
      var type = GetWellKnownType(claimParts);
      if (type != WellKnownType.None)
      {
        wkType = type;
        _logger.Info(string.Format("Details: wellknown {0} assigned {1}", PrincipalToString(principal), wkType));
        id = GetNextId();
        return true;
      }

      if (IsExternalUser(claimParts))
      {
        _logger.Info("Details: wellknown " + PrincipalToString(principal) + " is external");
        id = GetNextId();
        return true;
      }

      // The -1 checks run before the group-claim check, so a three-part name with "f" in the
      // middle that is also a group claim ends with a real id.
      if (claimParts.Length == 1 && claimParts[0] == "c")
        id = -1;
      if (claimParts.Length == 2 && claimParts[0] == "nameid")
        id = -1;
      if (claimParts.Length == 3)
      {
        if (claimParts[1] == "f")
          id = -1;
        if (IsGroupClaim(claimParts))
          id = GetNextId();
      }

      var notWellKnown = id == -1;
      // Names already flagged -1 skip the sharing-link test; a single part "c" would otherwise
      // never reach it anyway.
      if (!notWellKnown)
      {
        if (IsSharedLink(claimParts))
        {
          _logger.Info("Details: wellknown " + PrincipalToString(principal) + " is sharing link");
          id = GetNextId();
          return true;
        }
      }

      _logger.Info(string.Format("Details: {0} is not wellknown {1}", PrincipalToString(principal), notWellKnown));
      return notWellKnown;
    }

    /// <summary>
    /// Only a newly created entry is queued, so an AAD principal passed twice gets its first id and
    /// is searched once. InProgress makes EndSearch write its record on the first completed page.
    /// </summary>
    private void EnqueuePrincipal(ObjectModel.Principal principal, out long id)
    {
      var principalInfo = FromPrincipal(principal);
      if (PutOrGetId(principalInfo, ProcessState.InProgress, out id))
      {
        lock (_lockForQueues)
        {
          _newPrincipals.Enqueue(principalInfo);
        }
      }
    }

    /// <summary>
    /// Wrapping the loop keeps an unexpected exception from ending the process;
    /// SaveIdsForFailedMembers is skipped in that case.
    /// </summary>
    private void ProcessMembers()
    {
      try
      {
        WriteMembersToStream();
      }
      catch (Exception e)
      {
        _logger.Error(String.Format("Unhandled error {0}", e));
      }
    }

    /// <summary>
    /// Each pass harvests finished searches, refills free slots from the queues, then blocks until
    /// one search finishes or the token fires. Example: MaxThreads 4 with 3 pending leaves 1 free
    /// slot. With nothing pending, the pass sleeps 100 ms instead of spinning.
    /// </summary>
    private void WriteMembersToStream()
    {
      _logger.Info("Thread started");
      var enumerator = new List<SearchResult>();
      bool gotMembers;
      do
      {
        EndSearch(enumerator);

        // Can be zero when every slot is busy; FillFromGroupsQueue then dequeues nothing and
        // leaves _gotInput unchanged.
        var free = _membershipConfiguration.MaxThreads - enumerator.Count;
        FillFromGroupsQueue(enumerator, free);
        gotMembers = enumerator.Any();
        if (gotMembers)
        {
          var length = enumerator.Count;
          // Slot 0 is the token handle, so WaitAny returning 0 means cancellation and slot i+1
          // belongs to enumerator[i]. WaitAny accepts at most 64 handles, which caps MaxThreads at
          // 63.
          var waitHandles = new WaitHandle[length + 1];
          waitHandles[0] = _cancellationToken.WaitHandle;
          for (var i = 0; i < length; i++)
            waitHandles[i + 1] = enumerator[i].AsyncResult.AsyncWaitHandle;
          var ind = WaitHandle.WaitAny(waitHandles);
          if (ind == 0) //cancellation by token
          {
            // Returning here skips SaveIdsForFailedMembers, matching its own cancellation check.
            AbortPendingSearches(enumerator);
            return;
          }
        }
        else
          //prevent busy loop
          Thread.Sleep(100);
      } while (_hadInput || gotMembers || _gotInput);


      SaveIdsForFailedMembers();
      _logger.Info("Thread finished");
    }

    /// <summary>
    /// Each abort has its own try block, so one failing abort does not stop the rest.
    /// </summary>
    private void AbortPendingSearches(List<SearchResult> enumerator)
    {
      foreach (var result in enumerator)
      {
        try
        {
          _lookupApi.Abort(result.AsyncResult);
          _logger.Info($"Search aborted: {PrincipalToString(result.PrincipalInfo)}");
        }
        catch (Exception e)
        {
          _logger.Warn($"Error during aborting of search {PrincipalToString(result.PrincipalInfo)} {e}");
        }
      }
    }

    private void SaveIdsForFailedMembers()
    {
      // Skipped on cancellation.
      if (_cancellationToken.IsCancellationRequested) return;

      // Failed principals keep the ids already handed to callers or used in relations, so they are
      // written with those ids as unresolved records.
      foreach (var member in _failedMembers)
      {
        State state;
        if (!_azureIdMap.TryGetState(member, out state)) continue;
        var id = state.Id;
        _logger.Debug($"Failed info: Saving {PrincipalToString(member)} with id={id}");

        PutUnresolvedPrincipalToConsumer(member, id);

      }
    }

    private void EndSearch(List<SearchResult> enumerator)
    {
      // ToArray snapshots the completed results because the loop removes items from the list it
      // came from.
      foreach (var searchResult in enumerator.Where(x =>x.AsyncResult.IsCompleted).ToArray())
      {
        try
        {
          var response = _lookupApi.EndSearch(searchResult.AsyncResult);
          // A null response is treated as a search cancelled by token and recorded as a failure.
          if (response == null) //search cancellation by token
          {
            enumerator.Remove(searchResult);
            PrincipalFailed(searchResult.PrincipalInfo, null);
            continue;
          }

          var requestedPrincipal = response.RequestedPrincipal;
          State state;
          if (!_azureIdMap.TryGetState(requestedPrincipal, out state))
            throw new InvalidOperationException("Missed principal state for claim " + PrincipalToString(requestedPrincipal));
          // Principals from callers are InProgress and get written on their first page.
          // Enhancement members were created Saved and already written in WriteIdsToStream, and
          // later pages find Saved, so neither is written again here.
          var firstAttempt = state.ProcessState != ProcessState.Saved;
          state.ProcessState = ProcessState.Saved;
          var id = state.Id;

          if (firstAttempt)
            PutPrincipalToConsumer(requestedPrincipal, id);

          _logger.Debug($"debug: Save group membership {PrincipalToString(requestedPrincipal)}");


          WriteIdsToStream(id, response.Members);


          // A continuation mark starts the next page in the same slot by swapping its async
          // result; a null result frees the slot.
          if (response.ContinuationMark != null)
          {
            var req = CreateRequest(requestedPrincipal, response.ContinuationMark);
            var result = _lookupApi.BeginSearch(req, null, null);
            if (result != null)
              searchResult.AsyncResult = result;
            else
              enumerator.Remove(searchResult);
          }
          else
            enumerator.Remove(searchResult);
        }
        catch (Exception e)
        {
          // Any error removes the slot so it is not waited on again; the loop carries on with the
          // other results.
          enumerator.Remove(searchResult);
          PrincipalFailed(searchResult.PrincipalInfo, e);
        }
      }
    }

    /// <summary>
    /// relationId is the searched principal's id. Example: a page holding new user A, known user B
    /// and new security group C writes records for A and C, relations to A, B and C, and queues C
    /// for its own member search.
    /// </summary>
    private void WriteIdsToStream(long relationId, ICollection<PrincipalInfo> members)
    {
      _logger.Debug(string.Format("Gathered members for {0} the count is {1}", relationId, members.Count));
      if (members == null || members.Count == 0)
        return;

      var principalIdList = new List<KeyValuePair<long, PrincipalInfo>>();
      var idsList = new List<long>();
      var enhancementList = new List<PrincipalInfo>();
      PrincipalInfo member;

      foreach (var bdm in members)
      {
        member = bdm;
        // Federated-directory and SAML-provider members get no id, record or relation.
        if (IsExternal(member))
        {
          _logger.Debug($"internal external {PrincipalToString(member)}");
          continue;
        }


        long id;
        // Only the first sighting of a member gets a record and may be queued; later sightings
        // still produce a relation with the existing id.
        if (PutOrGetId(member, ProcessState.Saved, out id)) //grab id for the member
        {
          principalIdList.Add(new KeyValuePair<long, PrincipalInfo>(id, member));

          if (NeedEnhancement(member))
            enhancementList.Add(member);
        }

        _logger.Debug($"internal member {PrincipalToString(member)}");

        idsList.Add(id);
      }

      foreach (var principalId in principalIdList)
      {
        //can't defer principal writing to processing thread because it depends on result of members processing
        PutPrincipalToConsumer(principalId.Value, principalId.Key);
      }

      foreach (var memberId in idsList)
      {
        PutMembershipToConsumer(relationId, memberId);
      }

      // The enhancement queue shares the lock with the caller-fed queue, so both go through the
      // same lock in DequeuePrincipal.
      lock (_lockForQueues)
      {
        foreach (var principalInfo in enhancementList)
        {
          _enhancementQueue.Enqueue(principalInfo);
          _logger.Debug($"internal enqueuing for enhancement {PrincipalToString(principalInfo)}");
        }
      }
    }

    private bool IsExternal(PrincipalInfo member)
    {
      if (member.IdentityPrincipalType == IdentityPrincipalType.FederatedDirectoryForm)
        return true;
      if (member.IdentityPrincipalType == IdentityPrincipalType.SamlProvider)
        return true;
      return false;
    }

    private bool NeedEnhancement(PrincipalInfo member)
    {
      // Both flags are nullable; a null counts as false.
      return member.IsGroupClaim == true && member.IsSecurityGroupClaim == true;
    }

    /// <summary>
    /// _gotInput ends false when the queues ran dry before count was reached, and true when all
    /// count slots were filled. A null async result or a throw from BeginSearch marks the principal
    /// failed instead of taking a slot.
    /// </summary>
    private void FillFromGroupsQueue(List<SearchResult> enumerator, int count)
    {
      PrincipalInfo principalInfo;
      for (var i = 0; i < count; i++)
      {
        var gotPrincipal = DequeuePrincipal(out principalInfo);
        _gotInput = gotPrincipal;
        if (!gotPrincipal)
          break;
        IAsyncResult ar;

        var req = CreateRequest(principalInfo, null);


        try
        {
          ar = _lookupApi.BeginSearch(req, null, null);
          if (ar != null)
            enumerator.Add(new SearchResult {AsyncResult = ar, PrincipalInfo = principalInfo});
          else
            PrincipalFailed(principalInfo, null);
        }
        catch (Exception e)
        {
          PrincipalFailed(principalInfo, e);
        }
      }
    }


    /// <summary>
    /// Draining the enhancement queue first searches nested groups before more caller principals.
    /// </summary>
    private bool DequeuePrincipal(out PrincipalInfo principal)
    {
      lock (_lockForQueues)
      {
        if (_enhancementQueue.Any())
        {
          principal = _enhancementQueue.Dequeue();
          return true;
        }

        if (_newPrincipals.Any())
        {
          principal = _newPrincipals.Dequeue();
          return true;
        }

        principal = null;
      }

      return false;
    }

    /// <summary>
    /// Only group claims that pass IsAppOwnerRole ask for Group-type associations; all others ask
    /// for User. A null bookmark requests the first page.
    /// </summary>
    private MemberSearchRequest CreateRequest(PrincipalInfo principalInfo, byte[] bookmark)
    {
      var assocType = AssociatedPrincipalType.User;
      if (principalInfo.IsGroupClaim == true)
      {
        if (IsAppOwnerRole(principalInfo))
          assocType = AssociatedPrincipalType.Group;
      }

      return new MemberSearchRequest(principalInfo, assocType, _membershipConfiguration.PageSize, bookmark);
    }

    private long GetNextId()
    {
      return Interlocked.Increment(ref _lastId);
    }

    private PrincipalInfo FromPrincipal(ObjectModel.Principal principal)
    {
      // IsGroupClaim stays null unless the principal's type flags include SecurityGroup.
      var principalInfo = new PrincipalInfo()
      {
        AadObjectId = principal.AadId,
        ClaimEncodedName = principal.LoginName,
        DisplayName = principal.Title,
        Mail = principal.Email
      };
      if (IsSecurityGroup(principal))
        principalInfo.IsGroupClaim = true;
      return principalInfo;
    }

    private bool PutOrGetId(PrincipalInfo principal, ProcessState state, out long id)
    {
      bool created;
      // Returns whether this call added the entry; an existing entry keeps its id and state.
      var principalState = _azureIdMap.GetOrAddState(principal, () => CreateState(GetNextId(), state), out created);
      id = principalState.Id;
      return created;
    }

    private State CreateState(long nextId, ProcessState state)
    {
      return new State() {Id = nextId, ProcessState = state};
    }

    private bool IsAzureAdName(ObjectModel.Principal principal)
    {
      var validator = new ClaimEncodedNameValidator(principal.LoginName);
      return validator.IsValidEncoding && validator.IsAzureAdName;
    }

    private bool IsSecurityGroup(ObjectModel.Principal p)
    {
      // PrincipalType is tested as a flag set, so combined values that include SecurityGroup also
      // match.
      return (p.PrincipalType & ObjectModel.PrincipalType.SecurityGroup) != 0;
    }

    /// <summary>
    /// Matches exact, case-sensitive part values; anything unmatched, including names with other
    /// part counts, yields None.
    /// </summary>
    private WellKnownType GetWellKnownType(string[] claimParts)
    {
      if (claimParts.Length == 2)
      {
        if (claimParts[0] == "s-1-1-0")
        {
          if (claimParts[1] == "0")
            return WellKnownType.Everyone;
          if (claimParts[1] == "l")
            return WellKnownType.AllWindowsUsers;
        }

        if (claimParts[0] == "s-1-5-2")
        {
          if (claimParts[1] == "l")
            return WellKnownType.AuthenticatedUsers;
          if (claimParts[1] == "4")
            return WellKnownType.AllMembershipUsers;
          if (claimParts[1] == "9")
            return WellKnownType.AllMembershipUsers;
        }
      }

      // Needs three parts "o", "ext" and a third starting with "c_0".
      if (claimParts.Length == 3 && claimParts[0] == "o" && claimParts[1] == "ext" && claimParts[2].StartsWith("c_0"))
        return WellKnownType.EveryoneExceptExternal;
      return WellKnownType.None;
    }

    private bool IsExternalUser(string[] claimParts)
    {
      // A three-part name starting "i" whose third part has the guest prefix;
      // PutPrincipalToConsumer strips that prefix to form the name.
      if (claimParts.Length == 3 && claimParts[0] == "i" && claimParts[2].StartsWith("urn:spo:guest#"))
        return true;
      return false;
    }

    private bool IsSharedLink(string[] claimParts)
    {
      // A single-part name starting "c:0".
      if (claimParts.Length == 1 && claimParts[0].StartsWith("c:0"))
        return true;
      return false;
    }

    private bool IsGroupClaim(string[] claimParts)
    {
      if (claimParts.Length == 3 && claimParts[0] == "c" && claimParts[1] == "t")
        return true;
      if (claimParts.Length == 3 && claimParts[0] == "i" && claimParts[2].StartsWith("urn:office:idp:spo"))
        return true;

      return false;
    }

    /// <summary>
    /// The PrincipalToString overloads only format log text; a null object prints "null" and null
    /// fields print "[empty]" through CheckNull.
    /// </summary>
    private string PrincipalToString(PrincipalInfo principal)
    {
      if (principal == null)
        return "null";
      return $"[displayName: {CheckNull(principal.DisplayName)}, id: {CheckNull(principal.LogonName)}, aadObjectId: {CheckNull(principal.AadObjectId)}, claimEncodedName: {CheckNull(principal.ClaimEncodedName)}, flags: {string.Format("IsGroupClaim: {0}, IsSecurityGroupClaim: {1}, IdentityPrincipalType: {2}, GroupClaimType: {3}", principal.IsGroupClaim, principal.IsSecurityGroupClaim, principal.IdentityPrincipalType, principal.GroupClaimType)}, {string.Format("IsExternalIdentity: {0}, Mail: {1}, RoleTemplateId: {2}, IsDynamicGroup: {3}", principal.IsExternalIdentity, principal.Mail, CheckNull(principal.RoleTemplateId), principal.IsDynamicGroup)}, OnPremiseInfo: {PrincipalToString(principal.OnPremiseInfo)}]";
    }

    private string PrincipalToString(ObjectModel.Principal principal)
    {
      if (principal == null)
        return "null";
      return $"[id: {principal.Id}, type: {principal.PrincipalType}, logonName: {CheckNull(principal.LoginName)}, title: {CheckNull(principal.Title)}, aadId: {CheckNull(principal.AadId)}, email: {CheckNull(principal.Email)}]";
    }

    private string PrincipalToString(MPrincipal principal)
    {
      if (principal == null)
        return "null";
      return $"[id: {principal.Id}, type: {principal.Type}, std well known type: {principal.WellKnownType}, name: {CheckNull(principal.Name)}, aadId: {CheckNull(principal.AadId)}, RoleTemplateId: {CheckNull(principal.RoleTemplateId)}, IsDynamicGroup: {principal.IsDynamicGroup}, OnPremiseInfo: {PrincipalToString(principal.OnPremiseInfo)}]";
    }

    private string PrincipalToString(OnPremiseAdInfo principal)
    {
      if (principal == null)
        return "null";
      return $"[upn: {CheckNull(principal.Upn)}, sid: {CheckNull(principal.Sid)} domain: {CheckNull(principal.DomainName)}]";
    }

    private string PrincipalToString(OnPremiseInfo principal)
    {
      if (principal == null)
        return "null";
      return $"[upn: {CheckNull(principal.Upn)}, sid: {CheckNull(principal.Sid)} domain: {CheckNull(principal.DomainName)}]";
    }

    private string CheckNull<T>(T value) where T : class
    {
      if (value == null)
        return "[empty]";
      return value.ToString();
    }

    /// <summary>
    /// True when the third claim part contains the object id and ends in "_o". Example: claim
    /// "a|b|xyz_o" with object id "xyz" matches; a missing claim or id never does.
    /// </summary>
    private bool IsAppOwnerRole(PrincipalInfo principal)
    {
      if (!string.IsNullOrEmpty(principal.ClaimEncodedName) && !string.IsNullOrEmpty(principal.AadObjectId))
      {
        var parts = principal.ClaimEncodedName.Split('|');
        if (parts.Length>2)
        {
          if (parts[2].Contains(principal.AadObjectId) && parts[2].EndsWith("_o"))
            return true;
        }
      }
      return false;
    }

    private void PutPrincipalToConsumer(ObjectModel.Principal principal, long id)
    {
      // Starts as a cloud user named login + "|00|". Overrides are tried in the same order
      // IsWellKnown uses: well-known (title), guest (login after the guest prefix, e.g.
      // "i|x|urn:spo:guest#someone" gives "someone"), sharing link (login as is), security group
      // (title + "|00|" when a title exists).
      var claimParts = principal.LoginName.Split('|');
      var type = GetWellKnownType(claimParts);

      var mprincipal = new MPrincipal
      {
        Id = id,
        Name = principal.LoginName + "|00|",
        Type = PrincipalType.CloudUser,
        WellKnownType = type,
        Email = principal.Email
      };

      if (type != WellKnownType.None)
      {
        mprincipal.Name = principal.Title;
        mprincipal.Type = PrincipalType.WellKnownPrincipal;
      }
      else if (IsExternalUser(claimParts))
      {
        mprincipal.Name = claimParts[2].Replace("urn:spo:guest#", string.Empty);
        mprincipal.Type = PrincipalType.ExtSpUser;
      }
      else if (IsSharedLink(claimParts))
      {
        mprincipal.Name = principal.LoginName;
        mprincipal.Type = PrincipalType.SpUser;
      }
      else if (IsSecurityGroup(principal))
      {
        mprincipal.Type = PrincipalType.CloudGroup;
        if (!string.IsNullOrEmpty(principal.Title))
          mprincipal.Name = principal.Title + "|00|";
      }
      _logger.Debug("Saving cloud principal " + PrincipalToString(mprincipal));
      _pConsumer.Put(mprincipal);
    }

    //add principal with specified id
    private void PutPrincipalToConsumer(PrincipalInfo principal, long id)
    {
      var mprincipal = new MPrincipal
      {
        Id = id,
        AadId = principal.AadObjectId,
        WellKnownType = WellKnownType.None,
        Email = principal.Mail
      };

      mprincipal.DisplayName = principal.DisplayName;
      if (principal.OnPremiseInfo != null)
      {
        // On-premises details are copied into a new OnPremiseInfo rather than shared.
        mprincipal.OnPremiseInfo = new OnPremiseInfo()
        {
          Upn = principal.OnPremiseInfo.Upn,
          Sid = principal.OnPremiseInfo.Sid,
          DomainName = principal.OnPremiseInfo.DomainName
        };
      }
      if (principal.IsGroupClaim == true)
      {
        mprincipal.Name = principal.DisplayName;
        if (principal.GroupClaimType == GroupClaimType.AadRole)
        {
          mprincipal.Type = PrincipalType.AadRole;
          mprincipal.RoleTemplateId = principal.RoleTemplateId;
        }
        else if (IsAppOwnerRole(principal))
        {
          mprincipal.Type = PrincipalType.AadGroupOwners;
        }
        else
        {
          mprincipal.Type = PrincipalType.AadGroup;
        }
        if (principal.IsDynamicGroup == true)
        {
          mprincipal.IsDynamicGroup = true;
        }
        if (principal.IsOffice365Group == true)
        {
          mprincipal.IsOffice365Group = true;
        }
      }
      else
      {
        switch (principal.IdentityPrincipalType)
        {
          case IdentityPrincipalType.User:
            mprincipal.Name = principal.LogonName;
            if (principal.IsExternalIdentity == true)
            {
              mprincipal.Type = PrincipalType.ExtAadUser;
            }
            else
              mprincipal.Type = PrincipalType.AadUser;
            break;
          case IdentityPrincipalType.ServicePrincipal:
            mprincipal.Name = principal.DisplayName;
            mprincipal.Type = PrincipalType.AadServicePrincipal;
            break;
          case IdentityPrincipalType.SecurityGroup:
            mprincipal.Name = principal.LogonName;
            mprincipal.Type = PrincipalType.AadPrincipal;
            break;
        }
      }

      _logger.Debug(string.Format("Before cloud group member {0} assigned {1}", PrincipalToString(mprincipal), id));
      _pConsumer.Put(mprincipal);
    }

    //add principal whose members could not be resolved
    private void PutUnresolvedPrincipalToConsumer(PrincipalInfo principal, long id)
    {
      var mprincipal = new MPrincipal
      {
        Id = id,
        AadId = principal.AadObjectId,
        WellKnownType = WellKnownType.None,
        Email = principal.Mail
      };

      var claimParts = principal.ClaimEncodedName.Split('|');
      if (IsGroupClaim(claimParts))
      {
        mprincipal.Type = PrincipalType.SharingLinkPrincipal;
        mprincipal.Name = principal.ClaimEncodedName;
      }
      else if (principal.IsGroupClaim == true)
      {
        mprincipal.Type = PrincipalType.AadGroup;
        if (!string.IsNullOrEmpty(principal.DisplayName))
        {
          if (principal.AadObjectId != null)
            mprincipal.Name = principal.DisplayName + " (" + principal.AadObjectId + ")";
          else
            mprincipal.Name = principal.DisplayName;
        }
        else if (principal.AadObjectId != null)
          mprincipal.Name = principal.ClaimEncodedName + " (" + principal.AadObjectId + ")";
        else
          mprincipal.Name = principal.ClaimEncodedName;
      }
      else
      {
        mprincipal.Type = PrincipalType.AadPrincipal;
        // With an object id, the name is the claim value plus the id in parentheses; otherwise the
        // whole claim name.
        if (principal.AadObjectId != null)
          mprincipal.Name = GetClaimValue(principal.ClaimEncodedName) + " (" + principal.AadObjectId + ")";
        else
          mprincipal.Name = principal.ClaimEncodedName;
      }

      _logger.Debug(string.Format("Saving unresolved principal {0} assigned {1}", PrincipalToString(mprincipal), id));
      _pConsumer.Put(mprincipal);
    }

    /// <summary>
    /// Returns the third pipe part, e.g. "a|b|c" gives "c"; fewer than three parts return the
    /// input, and null or empty returns "unknown".
    /// </summary>
    private string GetClaimValue(string claimEncodedName)
    {
      if (string.IsNullOrEmpty(claimEncodedName))
        return "unknown";
      var parts = claimEncodedName.Split('|');
      if (parts.Length > 2)
        return parts[2];
      return claimEncodedName;
    }

    //add relationship
    private void PutMembershipToConsumer(long principalId, long memberId)
    {
      // principalId is the group and memberId the member; both ids come from the maps.
      var mrelation = new MRelation(principalId, memberId);
      _mConsumer.Put(mrelation); //store id-member relationship
    }

    /// <summary>
    /// A principal goes into the failed list only on its first move to Error, so
    /// SaveIdsForFailedMembers writes it once. A principal with no map entry is only logged.
    /// </summary>
    private void PrincipalFailed(PrincipalInfo member, Exception exception)
    {
      _logger.Warn(string.Format("Failed to collect members of principal {0}, details: {1}", PrincipalToString(member), exception));
      State state;
      if (_azureIdMap.TryGetState(member, out state))
      {
        if (state.ProcessState != ProcessState.Error)
          _failedMembers.Add(member);
        state.ProcessState = ProcessState.Error;
      }
      else
      {
        _logger.Warn("Principal lost its id: " + PrincipalToString(member));
      }
    }
  }
}
