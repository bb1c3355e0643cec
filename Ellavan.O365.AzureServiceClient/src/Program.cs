using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Time;
using Ellavan.O365.AzureServiceClient.ActivityData;
using Ellavan.O365.AzureServiceClient.StateInTime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Ellavan.O365.AzureServiceClient
{
    /// <summary>
    /// Missing from the tree; written from its caller, 102's UtilityServiceClient, which starts this
    /// exe as "Ellavan.O365.AzureServiceClient.exe command planId scopeId" and counts exit code 0 as
    /// success. The command names a method of the two clients that takes a plan and a scope item
    /// (ResolveTenantName: 102's resolve step, run here).
    /// </summary>
    public static class Program
    {
        public const int Success = 0;
        public const int InvalidArguments = 1;
        public const int CommandFailed = 2;

        // Each returns the text to print, or null when the service gave no usable answer.
        private static readonly Dictionary<string, Func<Guid, Guid, string>> Commands =
            new Dictionary<string, Func<Guid, Guid, string>>(StringComparer.OrdinalIgnoreCase)
            {
                { "CollectAzureSnapshot", (p, s) => StateInTime(c => Text(c.CollectAzureSnapshot(p, s))) },
                { "CollectTeamsSnapshot", (p, s) => StateInTime(c => Text(c.CollectTeamsSnapshot(p, s))) },
                { "GetAzureSnapshotCollectionResult", (p, s) => StateInTime(c => Text(c.GetAzureSnapshotCollectionResult(p, s))) },
                { "GetTeamsSnapshotCollectionResult", (p, s) => StateInTime(c => Text(c.GetTeamsSnapshotCollectionResult(p, s))) },
                { "ValidateItem", (p, s) => StateInTime(c => { c.ValidateItem(p, s); return "not a duplicate"; }) },
                { "GetAzureSnapshots", (p, s) => StateInTime(c => string.Join(Environment.NewLine, c.GetAzureSnapshots(p, s).Select(DateTimeFunctions.DateTimeToIso8601String))) },
                { "TryGetEnabledUsersCount", (p, s) => StateInTime(c => c.TryGetEnabledUsersCount(p, s, out int n) ? n.ToString() : null) },
                { "TryGetUsageInfo", (p, s) => StateInTime(c => c.TryGetUsageInfo(p, s, out UsageInfo u)
                    ? $"All {u.AllUsersCount}, enabled {u.EnabledUsersCount}, cloud only {u.CloudOnlyUsersCount}, guests {u.GuestUsersCount}" : null) },
                { "GetTeamsChanges", (p, s) => ActivityData(c => c.GetTeamsChanges(p, s)) },
                { "CollectTeamsChanges", (p, s) => ActivityData(c => c.CollectTeamsChanges(p, s)) },
                { "GetServiceRecords", (p, s) => ActivityData(c => c.GetServiceRecords(p, s)) },
                // 102's naming handler resolves and stores the tenant name; 102 references this exe,
                // so it is reached by name (its dll stands beside the exe that 102 starts).
                { "ResolveTenantName", (p, s) => (string)Type.GetType("Ellavan.O365.AzureAd.AzureAdScopeNamingHandler, Ellavan.O365.AzureAd", true)
                    .GetMethod("ResolveTenantName", new[] { typeof(Guid), typeof(Guid) }).Invoke(null, new object[] { p, s }) },
            };

        public static int Main(string[] args)
        {
            if (args.Length != 3)
                return Usage("Expected 3 arguments, got " + args.Length + ".");
            if (!Commands.TryGetValue(args[0], out var command))
                return Usage("Unknown command: " + args[0]);
            if (!Guid.TryParse(args[1], out var plan) || !Guid.TryParse(args[2], out var scope))
                return Usage("The monitoring plan and the scope item must be GUIDs.");

            try
            {
                var text = command(plan, scope);
                if (text == null)
                {
                    Console.Error.WriteLine("{0}: the service gave no result.", args[0]);
                    return CommandFailed;
                }
                Console.WriteLine(text);
                return Success;
            }
            catch (Exception ex)
            {
                if (ex is System.Reflection.TargetInvocationException && ex.InnerException != null)
                    ex = ex.InnerException;
                Trace.TraceError("{0} failed: {1}", args[0], ex);
                Console.Error.WriteLine("{0} failed: {1}", args[0], ex.Message);
                return CommandFailed;
            }
        }

        private static int Usage(string error)
        {
            Console.Error.WriteLine(error);
            Console.Error.WriteLine("Usage: Ellavan.O365.AzureServiceClient.exe <command> <monitoringPlanId> <scopeItemId>");
            Console.Error.WriteLine("Commands: " + string.Join(", ", Commands.Keys));
            return InvalidArguments;
        }

        // A failed snapshot result fails the run; any other status is printed.
        private static string Text(WorkflowComponentExecutionResult result) =>
            result.Status == WorkflowComponentStatus.Failed ? throw new ApplicationException(result.ToString()) : result.ToString();

        private static string StateInTime(Func<AzureStateInTimeServiceClient, string> call)
        {
            using (var client = new AzureStateInTimeServiceClient())
                return call(client);
        }

        // These write the service's answer to a file of their own (in D:\Temp, or the temp folder
        // where there is none); nothing is printed.
        private static string ActivityData(Action<AzureActivityDataServiceClient> call)
        {
            using (var client = new AzureActivityDataServiceClient())
                call(client);
            return "done";
        }
    }
}
