// Written from its callers (AnalyzerArguments here; the collectors' Main in 013, 018 and 021): the
// arguments every collector is started with by the workflow, in the positional layout that
// AdArgumentsParser reads too:
//   <containerId> <auditSystemId> [<scopeItemId> [<scopeItemName>] ... <statusFile>] [daily|forced] [incrementalUpdate]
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
	}
}
