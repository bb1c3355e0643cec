/*
 * Sends commands to the activity-record service through one shared poll client and writes each raw
 * response body to disk as pretty-printed XML. Each request carries the monitoring-plan and
 * scope-item GUIDs. GetTeamsChanges and GetServiceRecords can also carry a continuation cookie.
 * Every method writes to its own fixed file name, so a repeat call overwrites the previous dump.
 * The folder is chosen by OutputFolder on each call. Dispose releases the client, and none of the
 * methods should be called after it.
 */
using Ellavan.Common.Messaging;
using Ellavan.Common.Messaging.Client;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCore;
using System;
using Ellavan.AuditCore.NodeSerialization;
using System.IO;

namespace Ellavan.O365.AzureServiceClient.ActivityData
{
    public class AzureActivityDataServiceClient : IDisposable
    {
        private const string ServiceName = "Service.AzureActivityRecord";
        /// <summary>
        /// The single client used by all three commands; it is created in the constructor and
        /// released only in Dispose.
        /// </summary>
        private readonly ServicePollClient _svc;

        public AzureActivityDataServiceClient()
        {
            _svc = new ServicePollClient(ServiceName);
        }

        public void GetTeamsChanges(Guid monitoringPlan, Guid scopeItem, string cookie = null)
        {
            ServiceRequest request = new ServiceRequest();
            request.Command.Name = "GetTeamsChanges";
            request.Command.Parameters.Add(new CommandParameter("ManagedObjectGuid", monitoringPlan));
            request.Command.Parameters.Add(new CommandParameter("ScopeItemGuid", scopeItem));
            // A null cookie leaves the TeamsCookie parameter out altogether, so a first call sends
            // only the two GUIDs.
            if (cookie != null)
            {
                request.Command.Parameters.Add(new CommandParameter("TeamsCookie", cookie));
            }
            ServiceResponse response = _svc.SendRequest(request);
            // The whole response body is serialized, whatever it contains, and nothing is returned
            // to the caller; the file is the only output.
            IACBlob blob = ACNodeFactory.MakeSerializer(NodeSerializationFormat.Xml).Serialize(response.Body, NodeSerializationOpts.Pretty, true);
            File.WriteAllBytes(Path.Combine(OutputFolder(), @"TeamChanges.txt"), blob.GetData());
        }

        public void CollectTeamsChanges(Guid monitoringPlan, Guid scopeItem)
        {
            ServiceRequest request = new ServiceRequest();
            request.Command.Name = "CollectTeamsChanges";
            request.Command.Parameters.Add(new CommandParameter("ManagedObjectGuid", monitoringPlan));
            request.Command.Parameters.Add(new CommandParameter("ScopeItemGuid", scopeItem));
            ServiceResponse response = _svc.SendRequest(request);
            IACBlob blob = ACNodeFactory.MakeSerializer(NodeSerializationFormat.Xml).Serialize(response.Body, NodeSerializationOpts.Pretty, true);
            File.WriteAllBytes(Path.Combine(OutputFolder(), @"Result.txt"), blob.GetData());
        }

        public void GetServiceRecords(Guid monitoringPlan, Guid scopeItem, string cookie = null)
        {
            ServiceRequest request = new ServiceRequest();
            request.Command.Name = "GetServiceRecords";
            request.Command.Parameters.Add(new CommandParameter("ManagedObjectGuid", monitoringPlan));
            request.Command.Parameters.Add(new CommandParameter("ScopeItemGuid", scopeItem));
            // The batch size is fixed at 1000 and cannot be changed by the caller.
            request.Command.Parameters.Add(new CommandParameter("BatchSize", 1000));
            // As with the Teams cookie, the ServiceRecordCookie parameter is added only when the
            // caller passes a non-null value.
            if(cookie != null)
            {
                request.Command.Parameters.Add(new CommandParameter("ServiceRecordCookie", cookie));
            }
            ServiceResponse response = _svc.SendRequest(request);
            IACBlob blob = ACNodeFactory.MakeSerializer(NodeSerializationFormat.Xml).Serialize(response.Body, NodeSerializationOpts.Pretty, true);
            File.WriteAllBytes(Path.Combine(OutputFolder(), @"ServiceRecords.txt"), blob.GetData());
        }


        private static string OutputFolder()
        {
            // The folder is checked again on every call, so creating or removing D:\Temp between
            // calls changes where the next file goes; without it the user's temp path is used.
            return Directory.Exists(@"D:\Temp") ? @"D:\Temp" : Path.GetTempPath();
        }

        public void Dispose()
        {
            _svc.Dispose();
        }
    }
}
