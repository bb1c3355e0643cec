/*
 * Turns command-line arguments into ExchangeOnlinePermissionsArguments. Two forms are accepted:
 * two tokens for a container GUID and an execution mode, or four tokens that add a scope item GUID
 * before the mode and an error file name after it. The mode is parsed case-insensitively and must
 * be a defined enum member. A false result can still leave a partly filled arguments object when a
 * later token fails.
 */
using Ellavan.Common.Services;
using System;

namespace Ellavan.O365.ExchangeReportingLibrary.Helpers
{
	public class ExchangeOnlinePermissionsArgumentParser
	{
		public static bool TryParseArguments(string[] args, out ExchangeOnlinePermissionsArguments arguments)
		{
			arguments = null;
			// 030's FileBasedWorkflowComponentWithResult gives an item "container scope mode -ErrorCode "file""; an unquoted file is split at its spaces.
			if (args.Length > 4 && args[3] == "-ErrorCode")
				args = new[] { args[0], args[1], args[2], string.Join(" ", args, 4, args.Length - 4) };
			// For example, the tokens c, s, m, -ErrorCode, C:\My, Errors.txt become c, s, m,
			// "C:\My Errors.txt", and the flag itself is dropped. With exactly four tokens nothing
			// is joined, and the fourth token is used as it is.
			switch (args.Length)
			{
				case 2:
					Guid containerId;
					if (!GuidServices.TryParse(args[0], out containerId))
					{
						return false;
					}

					arguments = new ExchangeOnlinePermissionsArguments
					{
						ContainerId = containerId,
					};

					ExecutionMode executionMode;
					// IsDefined rejects numeric strings that Enum.TryParse accepts, such as "99"
					// when no member has that value.
					if (!Enum.TryParse(args[1], true, out executionMode)
						|| !Enum.IsDefined(typeof(ExecutionMode), executionMode))
					{
						return false;
					}

					arguments.ExecutionMode = executionMode;
					break;
				case 4:
					Guid containerId1;
					if (!GuidServices.TryParse(args[0], out containerId1))
					{
						return false;
					}

					arguments = new ExchangeOnlinePermissionsArguments
					{
						ContainerId = containerId1,
					};

					Guid scopeId;
					if (!GuidServices.TryParse(args[1], out scopeId))
					{
						return false;
					}

					arguments.ScopeItemId = scopeId;

					ExecutionMode executionMode1;
					if (!Enum.TryParse(args[2], true, out executionMode1)
						|| !Enum.IsDefined(typeof(ExecutionMode), executionMode1))
					{
						return false;
					}

					arguments.ExecutionMode = executionMode1;
					arguments.ErrorFileName = args[3];
					break;
				// Any other count, including one token or three, fails, and arguments stays null.
				default:
					return false;
			}

			return true;
		}
	}
}
