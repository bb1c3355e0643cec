using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Ellavan.Auditing.Utils.ExecProcess;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Caching;
using Ellavan.Common.Services.Threading;


namespace Ellavan.O365.AzureAd.Utils
{
	public class UtilityServiceClient
	{
		public const string ResolveTenantNameCommand = "ResolveTenantName";

		/// <summary>
		/// Runs the client executable next to this assembly as "command planId scopeId" and waits
		/// up to timeout milliseconds, 180000 (three minutes) by default. The run cannot be
		/// cancelled, because CancellationToken.None is passed.
		/// </summary>
		public static WorkflowComponentStatus Execute(Guid monitorinPlanId, Guid scopeId, string command,
			int timeout = 180 * 1000)
		{
			var serviceClientFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Ellavan.O365.AzureServiceClient.exe");
			var serviceClientArgs = String.Join(" ", command, monitorinPlanId,scopeId );
			return
				new ProcessWorkflowComponent(new ProcessStartInfo(serviceClientFile, serviceClientArgs) {UseShellExecute = false},
					TimeSpan.FromMilliseconds(timeout)).Run(new CancellationTokenDotNetWrapper(CancellationToken.None)).Status;

		}
	}
}
