// Ignore Spelling: Sta

namespace Ellavan.Auditing.Services
{
	using System;
	using Ellavan.Common.Services;
	using Ellavan.Common.Services.IO;

	/// <summary> Helpers class for tracing initialization. </summary>
	public class TraceInitializationHelper
	{
		/// <summary> Initializes container tracing. Updated trace file path including container and scope item names. </summary>
		public static void InitContainerTracing(Guid container, string containerName, string @staPath, string tracePath,
			Func<TracingSettings> tracingSettingsLoader, string suffix = null)
		{
			// Passing an empty item GUID makes the trace path and suffix depend on the container
			// alone.
			InitTracing(container, containerName, Guid.Empty, null, tracingSettingsLoader, @staPath, tracePath, suffix);
		}

		/// <summary> Initializes scope item tracing. Updated trace file path including container, scope item, plan and scope item names. </summary>
		public static void InitScopeItemTracing(Guid container, string containerName, Guid item, string itemName,
			string @staPath, string tracePath, Func<TracingSettings> tracingSettingsLoader, string suffix = null)
		{
			InitTracing(container, containerName, item, itemName, tracingSettingsLoader, @staPath, tracePath, suffix);
		}

		/// <summary>
		/// The container GUID fills the plan slot of the path helper, so the folder is
		/// tracePath\container\item.
		/// </summary>
		private static void InitTracing(Guid container, string containerName, Guid item, string itemName,
			Func<TracingSettings> tracingSettingsLoader, string @staPath, string tracePath, string suffix)
		{
			string traceFilesPrefix = suffix;

			// update trace file path, e.g. in case of user changed it or plan was modified
			// note: trace file prefix cannot be modified
			tracePath = TraceFilePropertiesHelper.GetTracePath(tracePath, container, containerName, item, itemName);
			// The suffix comes only from the passed suffix and GUIDs, not from names, so renaming
			// does not change file names.
			traceFilesPrefix = TraceFilePropertiesHelper.GetTraceFileSuffix(suffix, container, item);
			// Tracing is reopened on the new path first, then the loaded settings are applied on
			// top.
			ReopenableTraceManager.InitTracing(tracePath, traceFilesPrefix);
			ReopenableTraceManager.UpdateTraceParams(tracingSettingsLoader());
		}
	}
}
