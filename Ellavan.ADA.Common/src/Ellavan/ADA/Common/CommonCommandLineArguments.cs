// Written from its callers (AnalyzerArguments here; the collectors' Main in 013, 018 and 021): the
// arguments every collector is started with by the workflow, in the positional layout that
// AdArgumentsParser reads too:
//   <containerId> <auditSystemId> [<scopeItemId> [<scopeItemName>] ... <statusFile>] [daily|forced] [incrementalUpdate]
// or, for one scope item, in the form the container workflows start it with (TryParseItemLine).
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common
{
	public class CommonCommandLineArguments
	{
		public CommonCommandLineArguments()
		{
			AdditionalArguments = new List<string>();
		}

		public Guid ContainerId { get; set; }

		public Guid AuditSystemId { get; set; }

		/// <summary>Guid.Empty when the collector runs for the whole container.</summary>
		public Guid ScopeItemId { get; set; }

		public string ScopeItemName { get; set; }

		/// <summary>The status file the collector writes its result to; set only with a scope item.</summary>
		public string ErrorFileName { get; set; }

		/// <summary>Every argument after the positional ones (flags such as "daily", and the status file).</summary>
		public List<string> AdditionalArguments { get; set; }
	}

	public static class CommonCommandLineArgumentsParser
	{
		/// <summary>
		/// False when the container or audit-system GUID is missing or malformed. A third argument
		/// that is a GUID selects the scope item; the last argument is then the status file and the
		/// fourth the item's name.
		/// </summary>
		public static bool TryParse(string[] args, out CommonCommandLineArguments arguments)
		{
			arguments = null;
			if (args != null && args.Length > 0 && args[0].StartsWith(ItemLineContainerKey + "=", StringComparison.Ordinal))
				return TryParseItemLine(args, out arguments);
			Guid containerId;
			Guid auditSystemId;
			if (args == null || args.Length < 2 || !GuidServices.TryParse(args[0], out containerId) || !GuidServices.TryParse(args[1], out auditSystemId))
				return false;

			arguments = new CommonCommandLineArguments { ContainerId = containerId, AuditSystemId = auditSystemId };
			int firstAdditional = 2;
			Guid scopeItemId;
			if (args.Length > 2 && GuidServices.TryParse(args[2], out scopeItemId))
			{
				arguments.ScopeItemId = scopeItemId;
				arguments.ErrorFileName = args[args.Length - 1];
				firstAdditional = 3;
				if (args.Length > 4)
				{
					arguments.ScopeItemName = args[3];
					firstAdditional = 4;
				}
			}
			for (int i = firstAdditional; i < args.Length; i++)
				arguments.AdditionalArguments.Add(args[i]);
			return true;
		}

		private const string ItemLineContainerKey = "ContainerId";
		private const string ItemLineErrorFileSwitch = "-ErrorCode";

		/// <summary>
		/// The line a container workflow starts the collector with for one scope item (026's AsItemArgumentsBuilder,
		/// ended by 030's FileBasedWorkflowComponentWithResult):
		///   ContainerId=&lt;id&gt;&amp;AuditedSystemId=&lt;id&gt;&amp;ScopeId=&lt;id&gt;&amp;ScopeName="&lt;name&gt;"[ daily|forced] -ErrorCode "&lt;statusFile&gt;"
		/// Everything after the switch is the status file's path, also when it comes unquoted and split at its spaces.
		/// </summary>
		private static bool TryParseItemLine(string[] args, out CommonCommandLineArguments arguments)
		{
			arguments = null;
			var values = new Dictionary<string, string>(StringComparer.Ordinal);
			foreach (string pair in args[0].Split(new[] { '&' }, 4))
			{
				int equals = pair.IndexOf('=');
				if (equals > 0)
					values[pair.Substring(0, equals)] = pair.Substring(equals + 1);
			}
			string text;
			Guid containerId, auditSystemId, scopeItemId;
			if (!values.TryGetValue(ItemLineContainerKey, out text) || !GuidServices.TryParse(text, out containerId)
				|| !values.TryGetValue("AuditedSystemId", out text) || !GuidServices.TryParse(text, out auditSystemId)
				|| !values.TryGetValue("ScopeId", out text) || !GuidServices.TryParse(text, out scopeItemId))
				return false;
			arguments = new CommonCommandLineArguments { ContainerId = containerId, AuditSystemId = auditSystemId, ScopeItemId = scopeItemId };
			if (values.TryGetValue("ScopeName", out text))
				arguments.ScopeItemName = text.Trim('"');
			int errorFileSwitch = Array.IndexOf(args, ItemLineErrorFileSwitch);
			int end = errorFileSwitch < 0 ? args.Length : errorFileSwitch;
			for (int i = 1; i < end; i++)
				arguments.AdditionalArguments.Add(args[i]);
			if (errorFileSwitch >= 0 && errorFileSwitch + 1 < args.Length)
				arguments.ErrorFileName = string.Join(" ", args, errorFileSwitch + 1, args.Length - errorFileSwitch - 1);
			return true;
		}
	}
}
