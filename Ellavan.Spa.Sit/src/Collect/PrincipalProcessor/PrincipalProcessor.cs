/*
 * Resolves principals and their group memberships on a background thread, emitting each principal
 * as an MPrincipal to the principal consumer and each membership as an MRelation to the membership
 * consumer. Callers pass principals to ProcessPrincipal, which gives them numeric ids through a
 * shared PrincipalsMap and queues them. The thread started by BeginAsyncProcessing keeps up to
 * MaxThreads paged member searches running on the lookup, and turns each completed page into
 * objects, relations and further searches for newly seen members. Failed searches are retried
 * after a delay. After EndAsyncProcessing the thread drains outstanding work, emits objects for
 * principals left unsaved, and exits.
 */
using Common.Logging;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Core.Audit.Interfaces;
using Ellavan.Spa.Sit.Collect.Consumer;
using Ellavan.Spa.Sit.GroupMembers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;

namespace Ellavan.Spa.Sit.Collect.PrincipalProcessor
{
	internal class PrincipalProcessor: IPrincipalProcessor, IDisposable
	{
		private static readonly ILog Log = LogManager.GetCurrentClassLogger();

		private readonly IGroupMembersPagedAsyncLookup _lookup;
		private readonly MConfig _requestParams;
		private readonly IPrincipalConsumer _principalConsumer;
		private readonly IMembershipConsumer _membershipConsumer;
		/// <summary>
		/// Runs AsyncProcessing; a Thread can be started only once, so BeginAsyncProcessing must
		/// not be called twice.
		/// </summary>
		private readonly Thread _processingThread;
		/// <summary>
		/// Maps each PrincipalInfo to its State (id, resolve state, process state); read and
		/// written only under _mapLock.
		/// </summary>
		private readonly PrincipalsMap _map;
		/// <summary>
		/// Top-level principals from ProcessPrincipal waiting for their first member search.
		/// </summary>
		private readonly Queue<PrincipalExt> _principalsQueue;
		/// <summary>
		/// Searches for members found in results; GetNewItem serves these before the other two
		/// queues.
		/// </summary>
		private readonly Queue<RequestInfo> _requestsQueue;
		/// <summary>
		/// Retries, each with the earliest UTC time it may be sent.
		/// </summary>
		private readonly Queue<DelayRequest> _delayRequestsQueue;
		private readonly ICollectStatus _collectStatus;
		private readonly System.Threading.CancellationToken _cancellationToken;
		/// <summary>
		/// Cleared by EndAsyncProcessing; the loop still runs while searches are active or work is
		/// pending.
		/// </summary>
		private volatile Boolean _running = true;
		/// <summary>
		/// True while queued or scheduled work exists, so the loop cannot end between a caller
		/// queuing a principal and the thread picking it up.
		/// </summary>
		private volatile Boolean _hasLiveRequests;
		/// <summary>
		/// Incremented before use, so the first id is 1 and 0 never names a principal.
		/// </summary>
		private Int32 _lastPrincipalId;
		/// <summary>
		/// When both locks are held, _mapLock is taken first, as in ProcessPrincipal; no path takes
		/// them in the reverse order.
		/// </summary>
		private readonly Object _principalLock = new Object( );
		private readonly Object _mapLock = new Object( );
		/// <summary>
		/// Compared with AttemptsCount to decide when a failing search is dropped.
		/// </summary>
		private readonly Int32 MaxAttempts = 10;

		public PrincipalProcessor(IGroupMembersPagedAsyncLookup lookup, MConfig requestParams, IPrincipalConsumer principalConsumer, IMembershipConsumer membershipConsumer, ICollectStatus collectStatus, System.Threading.CancellationToken cancellationToken) {
			_lookup = lookup;
			_requestParams = requestParams;
			_principalConsumer = principalConsumer;
			_membershipConsumer = membershipConsumer;
			_collectStatus = collectStatus;
			_cancellationToken = cancellationToken;
			_principalsQueue = new Queue<PrincipalExt>( );
			_requestsQueue = new Queue<RequestInfo>( );
			_delayRequestsQueue = new Queue<DelayRequest>( );
			_map = new PrincipalsMap( );
			_processingThread = new Thread(AsyncProcessing);
		}

		/// <summary>
		/// Disposes only the lookup; call EndAsyncProcessing first so the processing thread no
		/// longer uses it.
		/// </summary>
		public void Dispose()
		{
			_lookup.Dispose();
		}

		public void BeginAsyncProcessing() {
			_processingThread.Start( );
		}

		/// <summary>
		/// Join blocks until the thread has drained all active and pending searches, or until
		/// cancellation or an unhandled error ends it.
		/// </summary>
		public void EndAsyncProcessing() {
			_running = false;
			_processingThread.Join();
			Log.Info("Pricessing thread has finished");
		}

		/// <summary>
		/// Shares the counter with principals, so ids handed out here never collide with principal
		/// ids.
		/// </summary>
		public Int32 GenerateId() {
			return GenerateTransactId();
		}

		/// <summary>
		/// Returns the id under which the principal is emitted; a principal already in the map gets
		/// its existing id.
		/// </summary>
		public Int32 ProcessPrincipal(Principal principal) {
			// Set first so the loop cannot finish while this call is still queuing work.
			_hasLiveRequests = true;
			// A principal with neither name nor SID is rejected with 0; a certificate gets a fresh
			// id but no map entry and no output.
			if ( String.IsNullOrEmpty(principal.Name) && principal.Sid == null ) {
				return 0;
			}
			// Check if the processed principal is CERTIFICATE
			if (principal.GetPrincipalType() == PrincipalType.Certificate)
				return GenerateTransactId();

			var id = 0;
			// GetIsGroup yields true for Group, false for User and null for any other type.
			var info = new PrincipalInfo {
				LogonName = principal.Name,
				BinarySid = principal.Sid,
				IsGroup = GetIsGroup(principal.GetPrincipalType())
			};

			lock(_mapLock) {
				State state;
				if ( _map.TryGetState(info, out state) ) {
					id = state.Id;
				}
				else {
					id = GenerateTransactId( );

					// These groups are not searched: they are emitted at once with their explicit
					// type (GetPrincipalType(info) would give Collection, as IsGroup is null) and
					// stored as Complete and Saved so later results never emit them again.
					if ( principal.GetPrincipalType() == PrincipalType.SharePointGroup || principal.GetPrincipalType() == PrincipalType.DomainLocalGroup ) {
						MakeObjectTransact(info, principal.GetPrincipalType(), id);
						_map.AddPrincipal(info, new State { Id = id, ResolveState = ResolveState.Complete, ProcessState = ProcessState.Saved });
					}
					else {
						// The bits set here are what is already known; when the search result
						// arrives, the bits still missing decide which outputs are due.
						var resolveState = ResolveState.Parent;
						if ( info.IsGroup == false ) {
							resolveState |= ResolveState.Members;
						}
						_map.AddPrincipal(info, new State { ResolveState = resolveState, Id = id });

						// Enqueuing and setting the flag under _principalLock means SendRequests,
						// which rewrites _hasLiveRequests under the same lock, cannot clear it
						// after this item is visible.
						lock(_principalLock) {
							_principalsQueue.Enqueue(new PrincipalExt { Info = info, Id = id });
							_hasLiveRequests = true;
						}
					}
				}
			}
			return id;
		}

		/// <summary>
		/// Any exception ends the thread with a log entry; ProcessPrincipalsMap is then skipped and
		/// a waiting Join returns.
		/// </summary>
		private void AsyncProcessing() {
			try {
				AsyncProcessingCore( );
			}
			catch ( Exception e ) {
				Log.Error($"Error while processing member search results: {e}");
			}
		}

		private void AsyncProcessingCore() {
			Log.Info("Pricessing thread started");
			var activeRequests = new List<SearchResult>();
			var anyResult = false;
			do {
				ProcessAsyncResults(activeRequests);
				// Tops up to MaxThreads concurrent searches; zero or a negative count sends
				// nothing.
				var newRequestsCount = _requestParams.MaxThreads - activeRequests.Count;
				SendRequests(activeRequests, newRequestsCount);
				anyResult = activeRequests.Any();
				if ( anyResult ) {
					var requestsCount = activeRequests.Count;
					// Slot 0 is the cancellation handle; WaitAny accepts at most 64 handles, so
					// MaxThreads must stay at 63 or below.
					WaitHandle[] waitHandles = new WaitHandle[requestsCount + 1];
					waitHandles[0] = _cancellationToken.WaitHandle;
					for ( int i = 0; i < requestsCount; i++ ) {
						waitHandles[i + 1] = activeRequests[i].AsyncResult.AsyncWaitHandle;
					}
					var index = WaitHandle.WaitAny(waitHandles);
					// Cancellation aborts the running searches and returns without calling
					// ProcessPrincipalsMap.
					if ( index == 0 ) {
						AbortActiveRequests(activeRequests);
						return;
					}
				}
				else {
					// No search is running: poll every 100 ms for new principals or retries that
					// have come due.
					Thread.Sleep(100);
				}
			} while ( _running || anyResult || _hasLiveRequests );

			// Reached only after _running is cleared and no active or pending search remains.
			ProcessPrincipalsMap();
		}

		/// <summary>
		/// Each abort failure is logged on its own so one bad request does not stop the others.
		/// </summary>
		private void AbortActiveRequests(List<SearchResult> activeRequests) {
			foreach ( var request in activeRequests ) {
				try {
					_lookup.Abort(request.AsyncResult);
					Log.Info("Aborted request:" + MembershipHelper.ToString(request.RequestInfo.Principal.Info));
				}
				catch ( Exception e ) {
					Log.Warn(string.Format("Couldn't abort the search result for \"{0}\" with members {1}", MembershipHelper.ToString(request.RequestInfo.Principal.Info), e));
				}
			}
		}

		private void ProcessPrincipalsMap( ) {
			if (_cancellationToken.IsCancellationRequested) return;
			// Emits an object, with no alias id, for each entry GetPrincipals returns for these
			// predicates, which test for the Error and InProgress process states.
			foreach ( var state in _map.GetPrincipals(s => s.ProcessState == ProcessState.Error, s => s.ProcessState == ProcessState.Error || s.ProcessState == ProcessState.InProgress, s => true) ) {
				MakeObjectTransact( state.Key, state.Value.Id );
			}
		}

		private void ProcessAsyncResults(List<SearchResult> activeRequests) {
			// Snapshot with ToArray because the loop removes entries from activeRequests.
			var completedRequests = activeRequests.Where(x => x.AsyncResult.IsCompleted).ToArray();
			PrincipalInfo principal = null;
			foreach ( var request in completedRequests ) {
				try {
					var result = _lookup.EndSearch(request.AsyncResult);
					// If there was no actual request
					if ( result == null ) {
						activeRequests.Remove(request);
						Log.Warn($"Request was not actually made for [{MembershipHelper.ToString(request.RequestInfo.Request.Principal)}]");
						WhenRequestFailed(request.RequestInfo.Principal, null);
						continue;
					}

					var parentId = request.RequestInfo.Principal.Id;
					// Prefers the principal returned by the lookup over the one that was
					// requested.
					principal = result.RequestedPrincipal != null ? result.RequestedPrincipal : request.RequestInfo.Request.Principal;
					var needContinue = result.ContinuationMark != null;
					var newResolveState = ResolveState.None;
					State state;
					lock(_mapLock) {
						// We need to do the updating and adding as atomic operation
						// So when we check the new resolve state, we also have  updated resolve state
						if ( _map.TryUpdatePrincipal(principal, out state) ) {
							var resolveState = state.ResolveState;
							// Keeps only the bits of Complete that the old state lacked; e.g. an
							// entry stored as Object|Parent yields neither Object nor Parent here,
							// so its object and parent relation are not emitted a second time.
							newResolveState = (ResolveState.Complete ^ resolveState) & ResolveState.Complete;
							state.ResolveState = ResolveState.Complete;
						}
						else {
							// Thrown as InvalidOperationException so the catch below treats it as
							// retryable.
							throw new InvalidOperationException("Couldn't update the state for the search result");
						}
					}
					var childId = state.Id;
					Log.Info($"New Resolve state for {MembershipHelper.ToString(principal)} is {newResolveState}; Transact ids: Parent:{parentId}, Child:{childId}");
					if ( parentId != childId ) {
						// we have two transit ids, so we need to create an alias
						MakeObjectTransact(principal, childId, parentId); // create an alias
						// The principal adopts the map id, so member relations added below attach
						// to it; parentId keeps the id the request was queued with.
						request.RequestInfo.Principal.Id = childId;
						Log.Info($"Added alias: {childId}-{parentId}");
					}

					// The Saved check stops an object from being emitted twice, e.g. when a
					// principal is reached by two paths.
					if ( HasState(newResolveState, ResolveState.Object) && state.ProcessState != ProcessState.Saved) {
						MakeObjectTransact( principal, childId );
						state.ProcessState = ProcessState.Saved;
					}

					// Only requests queued for members without a logon name carry a parent; named
					// groups already got their relation in AddMembersRequests.
					if ( HasState(newResolveState, ResolveState.Parent) && request.RequestInfo.ParentPrincipal != null ) {
						MakeRelationTransact( request.RequestInfo.ParentPrincipal.Id, parentId );
					}
					AddMembersRequests( request.RequestInfo.Principal, result.Members );
					// The next page reuses this SearchResult, replacing its AsyncResult, so the
					// search keeps its slot in activeRequests.
					if ( needContinue ) {
						var req = new MemberSearchRequest(principal, _requestParams.PageSize, result.ContinuationMark);
						IAsyncResult asyncResult = null;
						try {
							asyncResult = _lookup.BeginSearch(req, null, null);
						}
						catch ( ArgumentOutOfRangeException ) {
							//search for continuation failed due to message overflow
							Log.Warn("Searching of remaining subordinates failed because of too big values. Start search again from the beggining " + MembershipHelper.ToString(principal));

							// Restarts paging from the first page for this principal.
							req.ContinuationMark = null;
							asyncResult = _lookup.BeginSearch(req, null, null);
						}
						if ( asyncResult != null ) {
							request.AsyncResult = asyncResult;
						}
						else {
							activeRequests.Remove(request);
							Log.Warn("Couldn't create async continuation request for " + MembershipHelper.ToString(principal));
						}
					}
					else {
						activeRequests.Remove(request);
					}
				}
				catch ( Exception e ) {
					// ArgumentException, which includes ArgumentOutOfRangeException, and
					// InvalidOperationException are retried after a delay; any other error fails
					// the principal at once.
					if ( e is ArgumentException || e is InvalidOperationException ) {
						var info = request.RequestInfo;
						// A request whose count is 10 is still re-queued as 11; the next such
						// error on it gives up and marks the principal as failed.
						if ( info.AttemptsCount > MaxAttempts ) {
							WhenRequestFailed(request.RequestInfo.Principal, e);
							var failedFor = request.RequestInfo.ParentPrincipal?.Info;
							var what = request.RequestInfo.Principal.Info;
							var errorMessage = $"Non-fatal error occured while processing member search results. [{MembershipHelper.ToString(failedFor)}] -> [{MembershipHelper.ToString(what)}]. {$"Search for {MembershipHelper.ToString(principal)} operation failed. Skipping the request because exceeded number of attempts ({info.AttemptsCount})"}";
							Log.Error(errorMessage, e);
						}
						else {
							info.AttemptsCount++;
							// RetryTimeout is in milliseconds.
							var time = DateTime.UtcNow.AddMilliseconds(_requestParams.RetryTimeout);
							lock(_principalLock) {
								var delayedRequest = new DelayRequest(info, time);
								_delayRequestsQueue.Enqueue(delayedRequest);
							}
							Log.Debug($"Principal {MembershipHelper.ToString(request.RequestInfo.Principal.Info)}: Attempts {info.AttemptsCount}: Re-queued at {time.ToLongTimeString()} because of non-fatal error: {e}");
						}
						activeRequests.Remove(request);
					}
					else {
						WhenRequestFailed(request.RequestInfo.Principal, e);
						var failedFor = request.RequestInfo.ParentPrincipal?.Info;
						var what = request.RequestInfo.Principal.Info;
						var errorMessage = $"Non-fatal error occured while processing member search results. [{MembershipHelper.ToString(failedFor)}] -> [{MembershipHelper.ToString(what)}]. Search for members of {MembershipHelper.ToString(principal)} failed";
						Log.Error(errorMessage, e);
						activeRequests.Remove(request);
					}
				}
			}
		}

		/// <summary>
		/// Stores each listed member in the map, emits objects and parent relations for named
		/// members, and queues one search per newly seen member that may have members.
		/// </summary>
		private void AddMembersRequests(PrincipalExt parent, ICollection<PrincipalInfo> members) {
			Log.Info($"Processing search result for [{MembershipHelper.ToString(parent.Info)}] with {members.Count} members");
			var requestsList = new List<RequestInfo>();
			var validPrincipals = new List<KeyValuePair<PrincipalExt, State>>();
			int id;
			lock(_mapLock) {
				foreach ( var principal in members ) {
					State memState;
					var exist = _map.TryGetState(principal, out memState);
					// Members already in the map keep their id; new ones get a fresh id.
					id = exist ? memState.Id : GenerateTransactId();
					if ( !exist ) {
						memState = new State { Id = id };
					}

					var resolveState = ResolveState.None;
					// A search is queued only when IsGroupSecurityEnabled is true or unknown.
					var dontResolve = principal.IsGroupSecurityEnabled ?? true;

					if ( string.IsNullOrEmpty(principal.LogonName) ) {
						// Distributionj list, AD Contact
						// we should create only one request
						if ( !exist && dontResolve ) {
							// Such a member gets no object or relation here; the request carries
							// the parent, so ProcessAsyncResults emits both once its search
							// completes.
							var request = new MemberSearchRequest(principal, _requestParams.PageSize, null);
							requestsList.Add(new RequestInfo(request, parent, id));
						}
					}
					else {
						// IsGroup true or null counts as a group: its object and relation are
						// emitted below, so its search is queued without a parent.
						if ( principal.IsGroup != false ) {
							resolveState = ResolveState.Object | ResolveState.Parent;
							if ( !exist && dontResolve ) {
								var request = new MemberSearchRequest(principal, _requestParams.PageSize, null);
								requestsList.Add(new RequestInfo(request, null, id));
							}
						}
						else {
							// Users need no search, so their state is complete at once.
							resolveState = ResolveState.Complete;
						}
						var valid = new PrincipalExt { Info = principal, Id = id };
						memState.ResolveState = resolveState;
						validPrincipals.Add(new KeyValuePair<PrincipalExt, State>(valid, memState));
					}

					// Added while still under the lock, so the same member on a later page or in
					// another group finds the entry and queues no second search.
					if (!exist) _map.AddPrincipal(principal, memState);
					Log.Debug($"Processing member [{MembershipHelper.ToString(principal)}]: {resolveState}; Existing: {exist}. Transact Id: {id}, Dont resolve: {dontResolve}");
				}
			}
			Log.Debug($"Group [{MembershipHelper.ToString(parent.Info)}]; Members: {validPrincipals.Count}; Added requests: {requestsList.Count}");
			// Output happens outside _mapLock; the relation is emitted each time the member is
			// listed, the object only until it is Saved.
			foreach ( var principal in validPrincipals ) {
				if ( principal.Value.ProcessState != ProcessState.Saved ) {
					MakeObjectTransact( principal.Key.Info, principal.Key.Id);
					principal.Value.ProcessState = ProcessState.Saved;
				}
				MakeRelationTransact(parent.Id, principal.Key.Id);
			}
			lock(_principalLock) {
				foreach ( var request in requestsList ) {
					_requestsQueue.Enqueue(request);
				}
			}
		}

		/// <summary>
		/// Failed, skipped or unsent items decrement i, so count limits only searches actually
		/// started; the loop ends early when GetNewItem has nothing to give.
		/// </summary>
		private void SendRequests(List<SearchResult> activeRequests, Int32 count) {
			for ( var i = 0; i < count; i++ ) {
				RequestInfo item;
				Boolean pendingRequest;
				Boolean result;
				lock(_principalLock) {
					result = GetNewItem(out item, out pendingRequest);
					// Stays true while anything is queued or waiting in the delay queue.
					_hasLiveRequests = pendingRequest;
				}
				if ( !result ) {
					break;
				}
				var isValid = ValidatePrincipalSearch(item);
				if ( isValid ) {
					try {
						var asyncResult = _lookup.BeginSearch(item.Request, null, null);
						if (asyncResult != null) {
							activeRequests.Add(new SearchResult(asyncResult, item));
						}
						else {
							WhenRequestFailed(item.Principal, null);
							Log.Warn("Search request wasn't actually sent to the server for " + MembershipHelper.ToString(item.Principal.Info));
							i--;
						}
					}
					catch ( Exception e ) {
						WhenRequestFailed(item.Principal, e);
						var failedFor = item.ParentPrincipal?.Info;
						var what = item.Principal.Info;
						var errorMessage = $"Non-fatal error occured while processing member search results. [{MembershipHelper.ToString(failedFor)}] -> [{MembershipHelper.ToString(what)}]";
						Log.Error(errorMessage, e);
						i--;
					}
				} else {
					i--;
				}
			}
		}

		/// <summary>
		/// Serves member searches first, then top-level principals, then retries that are due;
		/// pendingRequest reports whether any work remains.
		/// </summary>
		private Boolean GetNewItem(out RequestInfo item, out Boolean pendingRequest) {
			lock(_principalLock) {
				if ( _requestsQueue.Any() ) {
					item = _requestsQueue.Dequeue();
					Log.Debug($"Got a new item from request queue [{MembershipHelper.ToString(item.Request.Principal)}]. Attempt {item.AttemptsCount}");
					pendingRequest = true;
					return true;
				}
				if ( _principalsQueue.Any() ) {
					var principal = _principalsQueue.Dequeue();
					var request = new MemberSearchRequest(principal.Info, _requestParams.PageSize, null);
					item = new RequestInfo(request, null, principal.Id);
					Log.Debug($"Got a new item from principal queue [{MembershipHelper.ToString(item.Request.Principal)}]");
					pendingRequest = true;
					return true;
				}
				if ( _delayRequestsQueue.Any() ) {
					// Only the head is checked; with a fixed RetryTimeout entries are enqueued in
					// time order, so the head is the earliest.
					var delayReq = _delayRequestsQueue.Peek();
					if ( delayReq.Time < DateTime.UtcNow ) {
						var dReq = _delayRequestsQueue.Dequeue();
						item = dReq.Info;
						Log.Debug($"Got a new item from delay queue [{MembershipHelper.ToString(item.Request.Principal)}] at {dReq.Time.ToLongTimeString()}");
						pendingRequest = true;
						return true;
					}
					// means that there are still requests to execute, just need to wait because of schedule
					item = null;
					pendingRequest = true;
					return false;
				}
				item = null;
				pendingRequest = false;
				return false;
			}
		}

		/// <summary>
		/// Returns whether the search should run, registering unknown principals and emitting an
		/// alias when ids differ.
		/// </summary>
		private Boolean ValidatePrincipalSearch(RequestInfo processRequest) {
			var request = processRequest.Request;
			var principal = processRequest.Request.Principal;
			Boolean res;
			lock(_mapLock) {
				if ( _map.TryGetState(principal, out var state) ) {
					// Continuation pages always proceed; a first page is skipped once the
					// principal's state is already complete.
					if ( request.ContinuationMark != null ) {
						res = true;
					}
					else {
						res = !HasFullState(state.ResolveState);
					}
					if ( processRequest.Principal.Id != state.Id ) {
						// Emits an alias object linking the map id (GlobalId) with the id the
						// request carried (TransitId).
						MakeObjectTransact(processRequest.Principal.Info, state.Id, processRequest.Principal.Id);
					}
				}
				else {
					// The new id differs from the request's own id, so ProcessAsyncResults will
					// later emit an alias for it.
					var resolveState = ResolveState.Object;
					if ( processRequest.ParentPrincipal != null ) {
						resolveState |= ResolveState.Parent;
					}

					_map.AddPrincipal(principal, new State { ResolveState = resolveState, Id = GenerateTransactId() });
					res = true;
				}
			}
			Log.Debug($"We have data on {MembershipHelper.ToString(principal)}; Search further: {res}");
			return res;
		}
		/// <summary>
		/// Marks the principal as Error so ProcessPrincipalsMap emits it at the end; a principal
		/// already Saved is left unchanged.
		/// </summary>
		private void WhenRequestFailed(PrincipalExt principal, Exception e) {
			lock(_mapLock) {
				if ( _map.TryGetState(principal.Info, out var state) ) {
					if ( state.ProcessState == ProcessState.Saved ) return;
					state.ProcessState = ProcessState.Error;
				}
				else {
					Log.Warn($"WhenRequestFailed. Couldn't find info for {MembershipHelper.ToString(principal.Info)} with Id {principal.Id}");
				}
			}
		}
		private Int32 GenerateTransactId() {
			return Interlocked.Increment(ref _lastPrincipalId);
		}
		private Boolean HasState(ResolveState resolveState, ResolveState wantedState) {
			// Compares only the low 8 bits; true when every bit of wantedState is set.
			return ((Byte)resolveState & (Byte)wantedState) == (Byte)wantedState;
		}
		private Boolean HasFullState(ResolveState resolveState) {
			return (resolveState & ResolveState.Complete) == ResolveState.Complete;
		}

		private void MakeObjectTransact(PrincipalInfo info, Int32 id) {
			MakeObjectTransact(info, GetPrincipalType(info), id);
		}
		private void MakeObjectTransact(PrincipalInfo info, Int32 id, Int32 transactId) {
			MakeObjectTransact(info, GetPrincipalType(info), id, transactId);
		}
		private void MakeObjectTransact(PrincipalInfo info, PrincipalType type, Int32 id) {
			// A TransitId of -1 means the object carries no alias.
			MakeObjectTransact(info, type, id, -1);
		}
		private void MakeObjectTransact(PrincipalInfo info, PrincipalType type, Int32 id, Int32 transactId) {
			var principalObject =  GetObject(info, type, id, transactId);
			Log.Debug($"Making object transact: {principalObject.Name}, {principalObject.GlobalId}, {principalObject.TransitId}");
			_principalConsumer.Put(principalObject);
		}
		private void MakeRelationTransact(Int32 parent, Int32 child) {
			var rel = new MRelation { Parent = parent, Child = child };
			Log.Debug($"Making relation transact: {parent}, {child}");
			_membershipConsumer.Put(rel);
		}

		private MPrincipal GetObject(PrincipalInfo info, PrincipalType type, Int32 id, Int32 transactId) {
			return new MPrincipal {
				Name = GetPrincipalName(info),
				Sid = GetPrincipalSid(info),
				Type = type,
				GlobalId = id,
				TransitId = transactId
			};
		}
		private String GetPrincipalName(PrincipalInfo info) {
			// Name falls back from formatted logon name to distinguished name to SID string, and
			// finally to a fixed text.
			if ( !String.IsNullOrEmpty(info.LogonName) )
				return PrincipalHelper.FormatName(info.LogonName, info.BinarySid);
			if ( !String.IsNullOrEmpty(info.DistinguishedName) )
				return info.DistinguishedName;
			if ( info.BinarySid != null )
				return new SecurityIdentifier(info.BinarySid, 0).ToString();
			return "error";
		}
		private String GetPrincipalSid(PrincipalInfo info) {
			if ( info.BinarySid != null )
				return new SecurityIdentifier(info.BinarySid, 0).ToString();
			// Principals without a binary SID get an empty SID string.
			return String.Empty;
		}
		private PrincipalType GetPrincipalType(PrincipalInfo info) {
			// An unknown IsGroup is emitted as Collection.
			if ( info.IsGroup == null )
				return PrincipalType.Collection;
			if ( info.IsGroup == true )
				return PrincipalType.Group;
			return PrincipalType.User;
		}
		private bool? GetIsGroup(PrincipalType type) {
			if ( type == PrincipalType.Group )
				return true;
			if ( type == PrincipalType.User )
				return false;
			// Types other than Group and User give null, which GetPrincipalType later maps back to
			// Collection.
			return null;
		}
	}
}
