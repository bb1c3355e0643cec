/*
 * Client for the state-in-time service, using one shared poll client for every request. It can
 * start snapshot collection, read collection results, check for duplicate scope items, list
 * snapshot times, dump a Teams list, and read user counters. The Azure and Teams variants of
 * collect and get-result differ only by a flag, which picks the command name and how service
 * records are filtered. CollectSnapshot and GetSnapshotCollectionResult both pass their response
 * through ProcessSnapshotServiceResponse. That method converts the response with
 * SnapshotCollectionResultConverter and falls back to an unknown-item result rather than throwing.
 * The counter methods report success through a bool and an out value instead of exceptions.
 */
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Messaging;
using Ellavan.Common.Messaging.Client;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureAdResources;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Ellavan.AuditCore;
using System.IO;
using Ellavan.AuditCore.NodeSerialization;

namespace Ellavan.O365.AzureServiceClient.StateInTime
{
    public class AzureStateInTimeServiceClient : IDisposable
    {
        private const string ServiceName = "Service.AzureStateInTime";
        /// <summary>
        /// The one client shared by every method here; it is created in the constructor and
        /// released in Dispose.
        /// </summary>
        private readonly ServicePollClient _svc;

        public AzureStateInTimeServiceClient()
        {
            _svc = new ServicePollClient(ServiceName);
        }

        public WorkflowComponentExecutionResult CollectAzureSnapshot(Guid monitoringPlan, Guid scopeItem)
        {
            // Uses a fresh default settings object, so both overloads reach CollectSnapshot the
            // same way.
            return CollectAzureSnapshot(monitoringPlan, scopeItem, new SnapshotCollectorSettings());
        }

        public WorkflowComponentExecutionResult CollectAzureSnapshot(Guid monitoringPlan, Guid scopeItem, SnapshotCollectorSettings snapshotSettings)
        {
            // The settings object is passed on, but CollectSnapshot does not read it when building
            // the request.
            return CollectSnapshot(monitoringPlan, scopeItem, snapshotSettings, false);
        }

        public WorkflowComponentExecutionResult CollectTeamsSnapshot(Guid monitoringPlan, Guid scopeItem)
        {
            return CollectTeamsSnapshot(monitoringPlan, scopeItem, new SnapshotCollectorSettings());
        }

        public WorkflowComponentExecutionResult CollectTeamsSnapshot(Guid monitoringPlan, Guid scopeItem, SnapshotCollectorSettings snapshotSettings)
        {
            return CollectSnapshot(monitoringPlan, scopeItem, snapshotSettings, true);
        }

        /// <summary>
        /// Returns normally when the service reports no duplicate. Otherwise it throws
        /// DuplicateItemException with the service's Message and the GUID from the ExistingScopeId
        /// attribute.
        /// </summary>
        public void ValidateItem(Guid monitoringPlan, Guid scopeItem)
        {
            var requestValidate = new ServiceRequest();
            requestValidate.Command.Name = "CheckItemDuplicate";
            requestValidate.Command.Parameters.Add(new CommandParameter("ManagedObjectGuid", monitoringPlan));
            requestValidate.Command.Parameters.Add(new CommandParameter("ScopeItemGuid", scopeItem));
            // The duplicate check gets 60 seconds, longer than the 10-second collect and 30-second
            // result requests.
            requestValidate.Command.CommandTimeout = TimeSpan.FromSeconds(60);
            var resultValidate = _svc.SendRequest(requestValidate);
            if (resultValidate.Body.GetAttributeBool("IsDuplicated"))
            {
                throw new Ellavan.Auditing.Workflow.DuplicateItemException(resultValidate.Body.GetAttributeString("Message"),
                    null, resultValidate.Body.GetAttributeGuid("ExistingScopeId"));
            }
        }

        /// <summary>
        /// The forTeams flag picks the command name, and ProcessSnapshotServiceResponse later uses
        /// it to decide whether to filter service records.
        /// </summary>
        private WorkflowComponentExecutionResult CollectSnapshot(Guid monitoringPlan, Guid scopeItem,
            SnapshotCollectorSettings snapshotSettings, bool forTeams)
        {
            var request = new ServiceRequest();
            request.Command.Name = forTeams ? "CollectTeamsSnapshot" : "CollectAzureSnapshot";
            request.Command.Parameters.Add(new CommandParameter("ManagedObjectGuid", monitoringPlan));
            request.Command.Parameters.Add(new CommandParameter("ScopeItemGuid", scopeItem));
            // The collect request gets a 10-second timeout, compared with 30 seconds for reading a
            // result.
            request.Command.CommandTimeout = TimeSpan.FromSeconds(10);
            // The collect response goes through the same conversion as a result query, so a
            // missing or unreadable body also becomes an unknown-item result.
            return ProcessSnapshotServiceResponse(_svc.SendRequest(request), forTeams);
        }

        public WorkflowComponentExecutionResult GetAzureSnapshotCollectionResult(Guid monitoringPlan, Guid scopeItem)
        {
            return GetSnapshotCollectionResult(monitoringPlan, scopeItem, false);
        }

        public WorkflowComponentExecutionResult GetTeamsSnapshotCollectionResult(Guid monitoringPlan, Guid scopeItem)
        {
            return GetSnapshotCollectionResult(monitoringPlan, scopeItem, true);
        }

        /// <summary>
        /// Same request shape as CollectSnapshot apart from the command name and a 30-second
        /// timeout.
        /// </summary>
        private WorkflowComponentExecutionResult GetSnapshotCollectionResult(Guid monitoringPlan, Guid scopeItem, bool forTeams)
        {
            ServiceRequest request = new ServiceRequest();
            request.Command.Name = forTeams ? "GetTeamsSnapshotCollectionResult" : "GetAzureSnapshotCollectionResult";
            request.Command.Parameters.Add(new CommandParameter("ManagedObjectGuid", monitoringPlan));
            request.Command.Parameters.Add(new CommandParameter("ScopeItemGuid", scopeItem));
            request.Command.CommandTimeout = TimeSpan.FromSeconds(30);
            return ProcessSnapshotServiceResponse(_svc.SendRequest(request), forTeams);
        }

        /// <summary>
        /// Both a missing body and a body the converter rejects produce the helper's unknown-item
        /// result with an empty string. The caller gets that result instead of an exception or
        /// null.
        /// </summary>
        private static WorkflowComponentExecutionResult ProcessSnapshotServiceResponse(ServiceResponse serviceResponse, bool teams)
        {
            if (serviceResponse.Body == null)
            {
                return WorkflowComponentExecutionResultHelper.CreateUnknownItemResult(string.Empty);
            }

            WorkflowComponentExecutionResult output;
            if (!SnapshotCollectionResultConverter.TryConvert(serviceResponse.Body, out output))
            {
                return WorkflowComponentExecutionResultHelper.CreateUnknownItemResult(string.Empty);
            }

            // For Azure, only records whose Source equals CollectorResources.EventSource are kept;
            // for example, two records with sources EventSource and another value leave one. For
            // Teams, every record is kept. The converter always sets ServiceRecords to a list, so
            // Any does not meet null here.
            if (output.ServiceRecords.Any() && !teams)
            {
                output.ServiceRecords.RemoveAll(sr => sr.Source != CollectorResources.EventSource);
            }

            return output;
        }

        public void Dispose()
        {
            _svc.Dispose();
        }

        /// <summary>
        /// Returns an empty collection when there is no body or the body has no children. An entry
        /// is skipped silently if it lacks a SessionTime attribute or that attribute is not a valid
        /// ISO 8601 string.
        /// </summary>
        public Collection<DateTime> GetAzureSnapshots(Guid monitoringPlan, Guid scopeItem)
        {
            Collection<DateTime> snapshots = new Collection<DateTime>();
            ServiceRequest request = new ServiceRequest();
            request.Command.Name = "GetAzureSessions";
            request.Command.Parameters.Add(new CommandParameter("ManagedObjectGuid", monitoringPlan));
            request.Command.Parameters.Add(new CommandParameter("ScopeItemGuid", scopeItem));
            ServiceResponse result = _svc.SendRequest(request);
            if (result.Body != null && result.Body.ChildrenDict.Any())
            {
                // Only the first child of the body is read as the session list; any further
                // children are ignored.
                IACNode sessions = result.Body.ChildrenDict.Values.First();
                // Times are added in the order the child dictionary yields them, and no sorting is
                // done.
                foreach (IACNode node in sessions.ChildrenDict.Values)
                {
                    IACNodeAttribute attribute = node.CheckAttribute("SessionTime");
                    DateTime time;
                    if (attribute != null && DateTimeFunctions.TryParceIso8601String(attribute.GetString(), out time))
                    {
                        snapshots.Add(time);
                    }

                }
            }
            return snapshots;
        }

        /// <summary>
        /// Returns nothing: the Teams list for the given snapshot is written as pretty XML to a
        /// fixed file (in D:\Temp, or the temp folder where there is none), overwriting any earlier
        /// one. A response without a body writes nothing.
        /// </summary>
        public void GetTeams(Guid monitoringPlan, Guid scopeItem, DateTime snapshot)
        {
            ServiceRequest request = new ServiceRequest();
            request.Command.Name = "GetTeams";
            request.Command.Parameters.Add(new CommandParameter("ManagedObjectGuid", monitoringPlan));
            request.Command.Parameters.Add(new CommandParameter("ScopeItemGuid", scopeItem));
            // The snapshot time is sent as an ISO 8601 string under the same SessionTime name that
            // GetAzureSnapshots parses, so a value returned there can be passed back here.
            request.Command.Parameters.Add(new CommandParameter("SessionTime", DateTimeFunctions.DateTimeToIso8601String(snapshot)));
            ServiceResponse result = _svc.SendRequest(request);
            if (result.Body == null)
            {
                return;
            }
            IACBlob blob = ACNodeFactory.MakeSerializer(NodeSerializationFormat.Xml).Serialize(result.Body, NodeSerializationOpts.Pretty, true);

           // Uses the same folder rule as OutputFolder in AzureActivityDataServiceClient, written
           // inline.
           File.WriteAllBytes(Path.Combine(Directory.Exists(@"D:\Temp") ? @"D:\Temp" : Path.GetTempPath(), @"Teams.txt"), blob.GetData());
        }

        public bool TryGetEnabledUsersCount(Guid monitoringPlan, Guid scopeItem, out int count)
        {
            // Passing null means no SessionTime parameter is sent.
            return GetEnabledUsersCount(monitoringPlan, scopeItem, null, out count);
        }

        public bool TryGetEnabledUsersCount(Guid monitoringPlan, Guid scopeItem, DateTime snapshotTime, out int count)
        {
            return GetEnabledUsersCount(monitoringPlan, scopeItem, snapshotTime, out count);
        }

        public bool TryGetUsageInfo(Guid monitoringPlan, Guid scopeItem, out UsageInfo count)
        {
            // The null literal cannot convert to DateTime, so this call binds to the private
            // DateTime? overload.
            return TryGetUsageInfo(monitoringPlan, scopeItem, null, out count);
        }

        public bool TryGetUsageInfo(Guid monitoringPlan, Guid scopeItem, DateTime snapshotTime, out UsageInfo count)
        {
            // The cast to DateTime? is needed. Without it the call would bind to this public
            // overload again and recurse without end.
            return TryGetUsageInfo(monitoringPlan, scopeItem, (DateTime?)snapshotTime, out count);
        }

        /// <summary>
        /// Succeeds only when all four counter attributes are present. If any one is missing, or
        /// the body is null, it returns false and leaves usageCounters null.
        /// </summary>
        private bool TryGetUsageInfo(Guid monitoringPlan, Guid scopeItem, DateTime? snapshotTime, out UsageInfo usageCounters)
        {
            usageCounters = null;
            ServiceRequest request = new ServiceRequest();
            request.Command.Name = "GetUsageInfo";
            request.Command.Parameters.Add(new CommandParameter("ManagedObjectGuid", monitoringPlan));
            request.Command.Parameters.Add(new CommandParameter("ScopeItemGuid", scopeItem));
            if (snapshotTime.HasValue)
            {
                // SessionTime is added only for a specific snapshot; without it the request
                // carries just the two GUIDs.
                request.Command.Parameters.Add(new CommandParameter("SessionTime", DateTimeFunctions.DateTimeToIso8601String(snapshotTime.Value)));
            }
            ServiceResponse result = _svc.SendRequest(request);
            if (result.Body != null)
            {
                IACNodeAttribute allUsersCountAttribute = result.Body.CheckAttribute("AllUsersCount");
                IACNodeAttribute enabledUsersCountAttribute = result.Body.CheckAttribute("EnabledUsersCount");
                IACNodeAttribute cloudOnlyUsersCountAttribute = result.Body.CheckAttribute("CloudOnlyUsersCount");
                IACNodeAttribute guestUsersCountAttribute = result.Body.CheckAttribute("GuestUsersCount");
                if (allUsersCountAttribute != null && enabledUsersCountAttribute != null &&
                    cloudOnlyUsersCountAttribute != null && guestUsersCountAttribute != null)
                {
                    usageCounters = new UsageInfo
                    {
                        AllUsersCount = allUsersCountAttribute.GetInt32(),
                        EnabledUsersCount = enabledUsersCountAttribute.GetInt32(),
                        CloudOnlyUsersCount = cloudOnlyUsersCountAttribute.GetInt32(),
                        GuestUsersCount = guestUsersCountAttribute.GetInt32()
                    };
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false with count 0 unless the body has an EnabledUsersCount attribute. This is a
        /// separate command from GetUsageInfo, which returns the same counter along with three
        /// others.
        /// </summary>
        private bool GetEnabledUsersCount(Guid monitoringPlan, Guid scopeItem, DateTime? snapshotTime, out int count)
        {
            count = 0;
            bool success = false;
            ServiceRequest request = new ServiceRequest();
            request.Command.Name = "GetEnabledUsersCount";
            request.Command.Parameters.Add(new CommandParameter("ManagedObjectGuid", monitoringPlan));
            request.Command.Parameters.Add(new CommandParameter("ScopeItemGuid", scopeItem));
            if (snapshotTime.HasValue)
            {
                request.Command.Parameters.Add(new CommandParameter("SessionTime", DateTimeFunctions.DateTimeToIso8601String(snapshotTime.Value)));
            }
            ServiceResponse result = _svc.SendRequest(request);
            if (result.Body != null)
            {
                IACNodeAttribute countAttribute = result.Body.CheckAttribute("EnabledUsersCount");
                if (countAttribute != null)
                {
                    count = countAttribute.GetInt32();
                    success = true;
                }
            }
            return success;
        }

    }

    /// <summary>
    /// Holds the attribute name the converter uses to read a result's time; it is the same string
    /// these clients send as the SessionTime request parameter.
    /// </summary>
    internal class CoreTransportMetadataConst
    {
        public const string SessionTimeUtcAttributeName = "SessionTime";
    }
}
