/*
 * Runs one state-in-time collection over a SharePoint farm through a remote service and passes the
 * results to a tree of consumers (farm, web application, site collection, user). Collect starts
 * the principal processor and queues one root task. That task pushes a filter configuration to the
 * service, reads the farm and its web applications, and queues one task per web application; each
 * of those walks its site collections one after another. Principal IDs are replaced with IDs from
 * the processor before objects reach a consumer. Errors from worker tasks are stored in shared
 * fields and collect status, and Collect reads them once the scheduler signals completion.
 */
#pragma warning disable IDE0060

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Principal;

using Common.Logging;

using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects.Principals;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Extensions;
using Ellavan.Spa.Common.Sit.StatusStorage;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Sit.Collect.Consumer;
using Ellavan.Spa.Sit.Collect.PrincipalProcessor;
using Ellavan.Spa.Sit.Collect.Task;
using Ellavan.Spa.Sit.Properties;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.Interfaces.StateInTime;

using TaskScheduler = Ellavan.Spa.Sit.Collect.Task.TaskScheduler;
using ITaskScheduler = Ellavan.Spa.Sit.Collect.Task.ITaskScheduler;
// Both service contracts are imported; the collect runs against the SharePoint-side one.
using IStateInTimeService = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.IStateInTimeService;
using LockStatus = Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Common.LockStatus;

namespace Ellavan.Spa.Sit.Collect
{
    /// <summary>
    /// Encapsulates state in time collecting logic
    /// </summary>
    internal class SitCollector : ISitCollector, IDisposable
    {
        /// <summary>
        /// Every remote call goes through Get() on this wrapper instead of holding a service
        /// reference directly.
        /// </summary>
        private readonly CustomResourceWrapper<IStateInTimeService>
            _stateInTimeService;

        /// <summary>
        /// Root of the consumer tree; the farm consumer is obtained from it, and it is disposed in
        /// Dispose.
        /// </summary>
        private readonly ICollectConsumer _collectConsumer;
        private readonly SitConfiguration _sitConfiguration;
        private readonly IManagedObjectConfiguration _managedObjectConfiguration;
        private readonly ITaskScheduler _taskScheduler;
        private readonly IPrincipalProcessor _processor;

        /// <summary>
        /// Receives per-item errors and warnings (lock state, failed site collections) that do not
        /// by themselves stop the collect.
        /// </summary>
        private readonly ICollectStatus _collectStatus;
        private readonly CancellationToken _cancellationToken;
        private readonly ILog _logger;

        /// <summary>
        /// Set from worker tasks and from Collect; Collect throws it when non-null after all tasks
        /// end.
        /// </summary>
        private Exception _exception;
        /// <summary>
        /// Set when a web application or site collection could not be collected; it makes Collect
        /// throw only if _hasProcessed is still false.
        /// </summary>
        private bool _hasFatalErrors;
        /// <summary>
        /// Set after any one site collection is fully stored, so a single success is enough for
        /// Collect not to throw over _hasFatalErrors.
        /// </summary>
        private bool _hasProcessed;

        /// <summary>
        /// Kept in a field only so Dispose can release it; it stays null if the farm was never
        /// read.
        /// </summary>
        private IFarmConsumer _farmConsumer;

        public SitCollector(
            CustomResourceWrapper<IStateInTimeService> stateInTimeService, ICollectConsumer collectConsumer,
            IPrincipalProcessor processor, ICollectStatus collectStatus, SitConfiguration sitConfiguration,
            IManagedObjectConfiguration managedObjectConfiguration, CancellationToken cancellationToken, ILog logger)
        {
            _stateInTimeService = stateInTimeService;
            _collectConsumer = collectConsumer;
            _sitConfiguration = sitConfiguration;
            _managedObjectConfiguration = managedObjectConfiguration;
            _processor = processor;

            // The scheduler is built here, with the configured thread count, so it already exists
            // when Collect queues the root task.
            _taskScheduler = new TaskScheduler(GetScheduleThreadCount(), cancellationToken);
            _collectStatus = collectStatus;
            _logger = logger;
            _cancellationToken = cancellationToken;
        }


        /// <inheritdoc />
        public void Collect()
        {
            try
            {
                // The processor is started before any task can call ProcessPrincipal or
                // GenerateId, and stopped only after every task has finished.
                _processor.BeginAsyncProcessing();
                // Only this root task is queued from outside; it queues the per-web-application
                // tasks itself.
                _taskScheduler.ScheduleTask(() => CollectSite(_taskScheduler, _collectConsumer));
                // Tells the scheduler no more tasks come from outside, so FinishHandle can be
                // signalled once the queued tasks and the tasks they add are all done.
                _taskScheduler.FinishExternalScheduling();

                // Blocks until all worker tasks end; the flags and _exception below are read only
                // after this point.
                _taskScheduler.FinishHandle.WaitOne();
                _processor.EndAsyncProcessing();

                // Worker tasks swallow cancellation, so it is checked again here and reported to
                // the caller as OperationCanceledException.
                _cancellationToken.ThrowIfCancellationRequested();

                // Example: three site collections, one locked and two stored, leaves both flags
                // true and no exception; all three failing leaves _hasProcessed false and raises
                // the generic exception.
                if (_hasFatalErrors)
                {
                    if (!_hasProcessed)
                    {
                        _exception = new Exception("State-in-Time data not processed");
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info(Resources.OperationCanceledMessage);
                // Cancellation is rethrown as-is and never stored in _exception.
                throw;
            }
            catch (Exception e)
            {
                // An exception already stored by a worker task, such as a failed configuration
                // update, takes priority over a later one caught here.
                if (_exception == null)
                {
                    _exception = e;
                }

                _logger.Error(e);
            }

            if (_exception != null)
            {
                // Throwing here also surfaces failures that CollectSite stored from a worker
                // thread, which did not pass through the catch above.
                throw _exception;
            }
        }

        private int GetScheduleThreadCount()
        {
            return _sitConfiguration.ThreadCount;
        }


        /// <summary>
        /// Converts the local collection settings and managed-object selections into the
        /// configuration type the SharePoint-side service accepts.
        /// </summary>
        private SharePoint.Audit.Services.Interfaces.StateInTime.Configuration.SitConfiguration GetSitConfiguration(
            Services.Interfaces.StateInTime.SitConfiguration baseConfiguration,
            IManagedObjectConfiguration managedObjectConfiguration)
        {
            var result = new SharePoint.Audit.Services.Interfaces.StateInTime.Configuration.SitConfiguration
            {
                AllFarm = baseConfiguration.AllFarm,
                CollectListItems = baseConfiguration.CollectListItems,
                CollectSharingByLink = baseConfiguration.CollectShareByLinkObjects,
                RowLimit = (uint)baseConfiguration.ListItemQueryRowLimit
            };

            result.ExcludeSiteCollections =
                managedObjectConfiguration.ExcludedSiteCollections.Concat(managedObjectConfiguration.ExcludedSitSc)
                    .Select(cpn => cpn.TrimEnd('/')).ToHashSet();

            // An explicit include list wins; if it is empty, every site-collection URL among the
            // selected audit items becomes the include set.
            if (managedObjectConfiguration.IncludedSiteCollections.Any())
            {
                result.IncludeSiteCollections = managedObjectConfiguration.IncludedSiteCollections
                    .Select(s => s.TrimEnd('/')).ToHashSet();
            }
            else
            {
                //Add all Site collections to IncludeSiteCollections
                result.IncludeSiteCollections = managedObjectConfiguration.SelectedAuditItems.Items
                    .Where(item => item.ObjectType == SharePointObjectType.SiteCollection)
                    .Select(item => item.Url.TrimEnd('/')).ToHashSet();
            }

            result.IncludeWebApplications = managedObjectConfiguration.IncludedWebApplications
                .Select(s => s.TrimEnd('/')).ToHashSet();

            result.ExcludeWebApplications = managedObjectConfiguration.ExcludedWebApplications
                .Select(s => s.TrimEnd('/')).ToHashSet();

            // Omitted item locations are copied as they are, without slash trimming.
            var omitUrls = managedObjectConfiguration.ExcludedSitItemLocations;
            result.OmitUrls = new Collection<string>(omitUrls.ToList());

            // Every public property of the finished configuration is written to the log so each
            // run shows the filters it used.
            string objectDescription =
                ReflectionLogger.GetObjectPublicPropertiesDescription<
                    SharePoint.Audit.Services.Interfaces.StateInTime.Configuration.SitConfiguration>(result,
                    typeof(SharePoint.Audit.Services.Interfaces.StateInTime.Configuration.SitConfiguration));
            _logger.Info(Environment.NewLine + objectDescription);
            return result;
        }

        /// <summary>
        /// Runs as the root task on a scheduler thread, so it must not let exceptions escape;
        /// failures are kept in _exception for Collect to rethrow.
        /// </summary>
        private void CollectSite(ITaskScheduler taskScheduler, ICollectConsumer collectConsumer)
        {
            try
            {
                _logger.Info(Resources.BeginCollectSiteAction);

                _cancellationToken.ThrowIfCancellationRequested();

                // The configuration is sent to the service before the farm is read, so later
                // service calls return data filtered by it.
                var sitConfiguration = GetSitConfiguration(_sitConfiguration, _managedObjectConfiguration);
                UpdateSitConfiguration(sitConfiguration);
                ScheduleTasksFarmIteration(taskScheduler, collectConsumer);
            }
            catch (OperationCanceledException)
            {
                _logger.Info(Resources.OperationCanceledByUser);
            }
            catch (Exception e)
            {
                // Overwrites any earlier value, unlike the catch in Collect.
                _exception = e;
                _logger.Error(string.Format(Resources.FailedToExecuteActionFormat, nameof(CollectSite), Environment.NewLine, e));
            }
        }

        private void UpdateSitConfiguration(SharePoint.Audit.Services.Interfaces.StateInTime.Configuration.SitConfiguration configuration)
        {
            _stateInTimeService.Get().UpdateConfiguration(configuration);
        }

        /// <summary>
        /// Reads the farm and web applications on the root task and queues one collect task per web
        /// application; cancellation stops further queueing but leaves queued tasks to the
        /// scheduler.
        /// </summary>
        private void ScheduleTasksFarmIteration(ITaskScheduler taskScheduler, ICollectConsumer collectConsumer)
        {
            try
            {
                _cancellationToken.ThrowIfCancellationRequested();

                var farm = GetFarm();
                // The farm account's Id is replaced with the processor's ID before the farm object
                // is handed to a consumer.
                ProcessFarmAccount(farm.FarmAccount);

                _logger.Info(string.Format(Resources.GetObjectActionFormat, Resources.Farm, farm.Id));
                // The farm consumer is created after the farm account is processed, so it receives
                // the remapped ID.
                _farmConsumer = collectConsumer.GetFarmConsumer(farm);

                _cancellationToken.ThrowIfCancellationRequested();

                var wApplications = GetWebApplications();

                _logger.Info(string.Format(Resources.GetAllObjectsActionFormat, Resources.WebApplication,
                    wApplications.Count(), farm.Id));
                foreach (var wApplication in wApplications)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    #region principal processing

                    // Built before the web application consumer is created, so the consumer gets
                    // the account-name to ID map for zone user policies.
                    var principalsMap = GetManagedAcountIds(wApplication);
                    ProcessFarmAccount(wApplication.ManagedAccount);
                    #endregion

                    var webApplicationConsumer = _farmConsumer.GetWebApplicationConsumer(wApplication, principalsMap);
                    // The foreach variable is a new variable on each iteration, so every queued
                    // lambda captures its own web application.
                    taskScheduler.ScheduleTask(() =>
                        ExecuteCollectSite(wApplication, taskScheduler, webApplicationConsumer,
                            wApplication.IsCentralAdministration));
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info("Schedule of site collection collection task has been cancelled");
            }
            catch (Exception e)
            {
                _logger.Error(string.Format(Resources.FailedToExecuteActionFormat, Resources.GetWebApplicationAction,
                    Environment.NewLine, e));
                // Rethrown so CollectSite stores it in _exception and Collect fails.
                throw;
            }
        }

        //Get site collection tasks iteration
        private void ExecuteCollectSite(STWebApplication wApplication, ITaskScheduler taskScheduler,
            IWebApplicationConsumer webApplicationConsumer, bool isCentralAdmin)
        {
            // Site collections of one web application are collected one after another inside a
            // single task; parallelism comes only from having several web applications.
            Guid id = wApplication.Id;
            try
            {
                _logger.Info(string.Format(Resources.BeginCollectSiteCollectionEnumerationFormat,
                    Resources.WebApplication, id));
                _cancellationToken.ThrowIfCancellationRequested();

                var siteCollections = GetSiteCollections(id);

                _logger.Info(string.Format(Resources.GetAllObjectsActionFormat, Resources.SiteCollection,
                    siteCollections.Count(), id, isCentralAdmin));

                foreach (var siteCollection in siteCollections)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    CollectSiteCollection(siteCollection, webApplicationConsumer, isCentralAdmin);
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info(Resources.OperationCanceledMessage);
            }
            catch (Exception ex)
            {
                // A failed site-collection listing counts as fatal, but other web applications
                // keep running.
                _hasFatalErrors = true;
                var errorMessage = string.Format(Resources.FailedToRetrieveSiteCollectionFromWebApplicationFormat,
                    wApplication.Url, Environment.NewLine, ex);
                // The full exception goes to the log, while collect status gets the same text with
                // only the exception message.
                var errorMessageDash = string.Format(Resources.FailedToRetrieveSiteCollectionFromWebApplicationFormat,
                    wApplication.Url, Environment.NewLine, ex.Message);
                _logger.Error(errorMessage);
                _collectStatus.AddCollectError(errorMessageDash);
            }
        }

        /// <summary>
        /// Collects data from SharePoint site collection.
        /// </summary>
        /// <param name="siteCollection">Site collection object.</param>
        /// <param name="webApplicationConsumer">Consumer, which stores information from site collection object.</param>
        private void CollectSiteCollection(STSiteCollection siteCollection, IWebApplicationConsumer webApplicationConsumer, bool isWebApplicationConsumerReadOnly)
        {
            // Principal IDs are remapped in a fixed order (administrators, all distinct groups
            // with their members, then each web site's principals) so that every role assignment
            // can be rewritten to collection-wide IDs before its object is stored.
            try
            {
                // A locked site collection stores nothing: IsSiteCollectionUnlocked adds a
                // warning, and it is also logged as an error and counted as fatal.
                if (!IsSiteCollectionUnlocked(siteCollection))
                {
                    _logger.Error(string.Format(Resources.SkipFailedToCollectSiteCollectionError, siteCollection.Url, siteCollection.LockStatus));
                    _hasFatalErrors = true;
                    return;
                }

                // Users seen for the first time across every pass are collected here and stored
                // once at the end.
                List<SharePointUser> allUsers = new List<SharePointUser>();
                // Maps SharePoint principal IDs of this site collection to IDs from the processor;
                // it is scoped to one site collection, so equal local IDs in other site
                // collections get their own entries.
                Dictionary<int, int> principalsMap = new Dictionary<int, int>();
                ProcessPrincipals(siteCollection.Administrators.Cast<Principal>(), siteCollection.Id, principalsMap, allUsers);
                var webSites = GetWebSites(siteCollection.Id);
                _logger.Info(string.Format(Resources.GetAllObjectsActionFormat, Resources.WebSite, webSites.Count(), siteCollection.Id.Id));

                // Groups appear on many web sites; the comparer decides which count as the same
                // group, and only the first instance seen is kept.
                HashSet<SharePointGroup> allGroups = new HashSet<SharePointGroup>(new SPGroupEqualityComparer());
                foreach (var webSite in webSites)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    _logger.Info(string.Format("Web Site: {0}, AnonymousState: {1}{2}AnonymousMask: {3}", webSite.Url, webSite.AnonymousState, Environment.NewLine, webSite.AnonymousMask));
                    //Groups and partial principals
                    foreach (var group in webSite.SharePointGroups)
                    {
                        if (!allGroups.Contains(group))
                        {
                            allGroups.Add(group);
                        }
                    }
                }

                // Groups are remapped before the site collection consumer is created, so the
                // consumer receives groups that already carry their new IDs.
                ProcessPrincipals(allGroups.Cast<Principal>(), siteCollection.Id, principalsMap, allUsers);

                using (var siteCollectionConsumer = webApplicationConsumer.GetSiteCollectionConsumer(siteCollection, allGroups))
                {
                    // The user consumer is disposed before the site collection consumer because of
                    // the nesting of the two using blocks.
                    using (var userConsumer = siteCollectionConsumer.GetSharePointUserConsumer())
                    {
                        foreach (var webSite in webSites)
                        {
                            _cancellationToken.ThrowIfCancellationRequested();

                            // Must come before UpdateRoleAssignments, which needs map entries for
                            // every principal ID it finds.
                            ProcessPrincipals(webSite.Principals, siteCollection.Id, principalsMap, allUsers);

                            // Internal aliases of principals scattered per different web sites of same Site Collection (one set of users scattered across folders/web sites)
                            // The idea is replace them by site collection-wide (collection all users and groups) aliases 
                            // Order is important
                            UpdateRoleAssignments(webSite.RoleAssignments, siteCollection.Id, principalsMap);
                            siteCollectionConsumer.Put(webSite);
                            // For a read-only consumer the web site record is still stored, but
                            // its lists and items are not fetched.
                            if (isWebApplicationConsumerReadOnly)
                            {
                                //Skip site content
                                continue;
                            }

                            var siteContent = GetSiteContent(webSite.Id.WebSiteKey);
                            _logger.Info(string.Format(Resources.GetAllObjectsActionFormat, Resources.SiteContent,
                                siteContent.Count(), webSite.Id.WebSiteKey.SiteKey.Id, webSite.Id.Id));
                            foreach (var content in siteContent)
                            {
                                _cancellationToken.ThrowIfCancellationRequested();
                                // Content role assignments use the same map, so an item and its
                                // web site refer to principals by the same ID.
                                UpdateRoleAssignments(content.RoleAssignments, siteCollection.Id, principalsMap);
                                siteCollectionConsumer.Put(content);
                            }
                        }

                        // Stored after all web sites, so the list also holds users found only on
                        // later web sites.
                        userConsumer.Put(allUsers);
                    }
                }

                // Reached only when the whole site collection is stored; cancellation or an error
                // skips it.
                _hasProcessed = true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is swallowed here; the using blocks have already disposed both
                // consumers, and the scheduler's cancellation token stops remaining work.
                _logger.Info("SiteCollection collect process has been cancelled, due to user request. SiteCollection url: " + siteCollection.Url + ". Collector will wait until current task ,started for this URL, will be finished");
            }
            catch (Exception e)
            {
                // One failed site collection is fatal for the flag, but the loop in
                // ExecuteCollectSite goes on to the next one.
                _hasFatalErrors = true;
                var errorMessage = string.Format(Resources.FailedToCollectSiteCollectionErrorFormat, siteCollection.Url, Environment.NewLine, e);
                var errorMessageDash = string.Format(Resources.FailedToCollectSiteCollectionErrorFormat, siteCollection.Url, Environment.NewLine, e.Message);
                _logger.Error(errorMessage);
                _collectStatus.AddCollectError(errorMessageDash);
            }
        }

        /// <summary>
        /// Returns false only for NoAccess and ReadOnly, each with its own warning in collect
        /// status; every other lock status counts as unlocked.
        /// </summary>
        private bool IsSiteCollectionUnlocked(STSiteCollection siteCollection)
        {
            if (siteCollection.LockStatus == LockStatus.NoAccess)
            {
                var message = string.Format(Resources.FailedToCollectSiteCollectionNoAccessFormat, siteCollection.Url);
                _collectStatus.AddCollectWarning(message);
                return false;
            }

            if (siteCollection.LockStatus == LockStatus.ReadOnly)
            {
                var message = string.Format(Resources.FailedToCollectSiteCollectionNoRightsFormat, siteCollection.Url);
                _collectStatus.AddCollectWarning(message);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Get all principals for specified manageAccount with associated SIT Id
        /// Used for External user policies, when we do not have direct access to SharePoint object dedicated to specific web application
        /// </summary>
        /// <param name="wApplication"></param>
        /// <returns>
        /// Dictionary maps account name from web application user policies and SIT Id generated by the principal processor &lt;Account name, SIT Id&gt;
        /// </returns>
        private Dictionary<string, int> GetManagedAcountIds(STWebApplication wApplication)
        {
            //Dictionary to be returned. Account name from user policy -> SIT Id
            var result = new Dictionary<string, int>();
            // Each user policy in every zone is turned into a principal and sent through the
            // processor, which assigns it an ID.
            foreach (var kvp in wApplication.ZonePolicies)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                foreach (var userPolicy in kvp.Value.UserPolicies)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    var accountId = userPolicy.UserName;
                    var principal = GetWebApplicationPrincipal(accountId);
                    // The processor is called even for an account already in the map; only the
                    // first ID stored for an account name is kept.
                    var sitId = _processor.ProcessPrincipal(principal);
                    if (!result.ContainsKey(accountId))
                    {
                        result.Add(accountId, sitId);
                    }
                }
            }

            return result;
        }

        private Principal GetWebApplicationPrincipal(string id)
        {
            if (TryGetSecurityIdentifier(id, out byte[] sid))
            {
                return new Principal()
                {
                    Sid = sid
                };
            }

            return new Principal()
            {
                Name = id
            };
        }

        /// <summary>
        /// Returns true with the binary SID when the string parses as an SDDL SID; on failure sid
        /// stays null.
        /// </summary>
        private bool TryGetSecurityIdentifier(string sishort, out byte[] sid)
        {
            sid = null;
            try
            {
                // The constructor signals an unparsable string with ArgumentException, the only
                // exception type caught here; other exception types propagate.
                var securityIdentifier = new SecurityIdentifier(sishort);
                sid = new byte[securityIdentifier.BinaryLength];
                securityIdentifier.GetBinaryForm(sid, 0);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Rewrites each role assignment's PrincipalId in place, from the local ID to the mapped
        /// one; example: map {7→1001} turns PrincipalId 7 into 1001.
        /// </summary>
        private void UpdateRoleAssignments(IEnumerable<RoleAssignment> roleAssignments, SiteKey siteCollection,
            Dictionary<int, int> principalsMap)
        {
            foreach (var roleAssignment in roleAssignments)
            {
                if (principalsMap.ContainsKey(roleAssignment.PrincipalId))
                {
                    roleAssignment.PrincipalId = principalsMap[roleAssignment.PrincipalId];
                }
                else
                {
                    // An ID missing from the map is only logged and keeps its local value.
                    _logger.Error(string.Format("Role Assignment with PrincipalId = {0} does not found in already collected Role Assignment. SiteCollection Id: {1}", roleAssignment.PrincipalId, siteCollection.Id));
                }
            }
        }

        /// <summary>
        /// A null account, such as a web application without a managed account, is skipped;
        /// otherwise its Id is replaced with the processor's ID.
        /// </summary>
        private void ProcessFarmAccount(Principal principal)
        {
            if (principal == null)
            {
                return;
            }

            var id = _processor.ProcessPrincipal(principal);
            UpdatePrincipalId(principal, id);
        }

        /// <summary>
        /// Processes a collection of principals &lt;not including Farm account&gt;
        /// </summary>
        private void ProcessPrincipals(IEnumerable<Principal> principals, SiteKey siteCollection,
            Dictionary<int, int> principalsMap, IList<SharePointUser> allUsers)
        {
            // The map key is principal.Id, read before UpdatePrincipalId overwrites it at the end
            // of each iteration.
            foreach (var principal in principals)
            {
                var type = principal.GetPrincipalType();
                _cancellationToken.ThrowIfCancellationRequested();

                int newId;
                // Non-system SharePoint users get one generated ID per local ID in this site
                // collection. Example: local Id 7 first gets GenerateId 1001 and is added to
                // allUsers; a later object with Id 7 reuses 1001 and is not added again.
                if (type == PrincipalType.SharePointUser && !((SharePointUser)principal).IsSystem)
                {
                    if (principalsMap.ContainsKey(principal.Id))
                    {
                        newId = principalsMap[principal.Id];
                        _logger.Debug(string.Format(
                            "Same Id = {0} produced in different times: current Id = {1}, early produced Id = {2}, Site Id: {3}",
                            principal.Id, newId, principalsMap[principal.Id], siteCollection.Id));
                    }
                    else
                    {
                        newId = _processor.GenerateId();
                        principalsMap.Add(principal.Id, newId);
                        allUsers.Add((SharePointUser)principal);
                    }
                }
                else if (type == PrincipalType.SharePointGroup)
                {
                    if (principalsMap.ContainsKey(principal.Id))
                    {
                        newId = principalsMap[principal.Id];
                        _logger.Debug(string.Format(
                            "Same Id = {0} produced in different times: current Id = {1}, early produced Id = {2}, Site Id: {3}",
                            principal.Id, newId, principalsMap[principal.Id], siteCollection.Id));
                    }
                    else
                    {
                        newId = _processor.GenerateId();
                        principalsMap.Add(principal.Id, newId);
                    }

                    var group = (SharePointGroup)principal;

                    // Members are remapped before the group's own Id is overwritten below.
                    ProcessPrincipals(group.Members, siteCollection, principalsMap, allUsers);
                }
                else
                {
                    // System users and every other principal type get their ID from the processor
                    // instead of GenerateId; only the first ID for a local ID goes into the map,
                    // and a differing later ID is logged as a warning.
                    newId = _processor.ProcessPrincipal(principal);
                    // Add to main dictionary
                    if (!principalsMap.ContainsKey(principal.Id))
                    {
                        principalsMap.Add(principal.Id, newId);
                    }
                    else
                    {
                        if (newId != principalsMap[principal.Id])
                        {
                            _logger.Warn(string.Format(
                                "Same Id = {0} produced in different times: current Id = {1}, early produced Id = {2}, Site Id: {3}. Local principal, bug ...",
                                principal.Id, newId, principalsMap[principal.Id], siteCollection.Id));
                        }
                    }
                }

                UpdatePrincipalId(principal, newId);
            }
        }

        private void UpdatePrincipalId(Principal principal, int id)
        {
            principal.Id = id;
        }

        #region Wrappers to work with _stateInTimeService with ResourceGuard

        /// <summary>
        /// Thin pass-throughs to the remote service; each call fetches the service again through
        /// the wrapper's Get().
        /// </summary>
        private IEnumerable<STWebSite> GetWebSites(SiteKey siteCollection)
        {
            return RequestWebSites(siteCollection);
        }

        private IEnumerable<SiteContentObject> GetSiteContent(WebSiteKey webSite)
        {
            return RequestSiteContent(webSite);
        }

        private IEnumerable<SiteContentObject> RequestSiteContent(WebSiteKey webSite)
        {
            return _stateInTimeService.Get().GetSiteContent(webSite);
        }

        private IEnumerable<STWebApplication> GetWebApplications()
        {
            return _stateInTimeService.Get().GetWebApplications();
        }

        private IEnumerable<STWebSite> RequestWebSites(SiteKey siteCollection)
        {
            return _stateInTimeService.Get().GetWebSites(siteCollection);
        }

        private IEnumerable<STSiteCollection> GetSiteCollections(Guid webApplicationId)
        {
            return _stateInTimeService.Get().GetSiteCollections(webApplicationId);
        }

        /// <summary>
        /// Logs the request, then logs the farm Id on success; a failure is logged with the action
        /// name and rethrown to ScheduleTasksFarmIteration.
        /// </summary>
        private STFarm GetFarm()
        {
            STFarm farm;
            try
            {
                _logger.Info(Resources.GetSingleObjectActionFormat + nameof(STFarm));
                farm = _stateInTimeService.Get().GetFarm();
            }
            catch (Exception e)
            {
                _logger.Error(string.Format(Resources.FailedToExecuteActionFormat, Resources.GetSingleObjectActionFormat + nameof(STFarm), Environment.NewLine, e));
                throw;
            }

            _logger.Info(string.Format(Resources.ObjectReceivedSuccessfullyFormat, Resources.GetSingleObjectActionFormat + nameof(STFarm), farm.Id));
            return farm;
        }
        #endregion

        /// <summary>
        /// The scheduler is disposed first, then the farm consumer, the root consumer and the
        /// processor; the null checks cover a farm consumer that was never created.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _taskScheduler.Dispose();
                _farmConsumer?.Dispose();
                _collectConsumer?.Dispose();
                _processor?.Dispose();
            }
            catch (Exception e)
            {
                _logger.Error(string.Format(Resources.CannotDisposeFormat, Environment.NewLine, e));
                //do not propagate Exception
            }
        }
    }
}
