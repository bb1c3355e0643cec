/*
 * Keeps a set of excluded mailbox operation names, filled once from the constructor's settings,
 * and reports whether a given operation name is in that set.
 */
using System.Collections.Generic;
using Ellavan.O365.ExchangeOnline.Settings;

namespace Ellavan.O365.MailboxAudit
{
	internal class OperationTypeFilter
	{
		public OperationTypeFilter(IEnumerable<ExcludedMailboxOperation> operations)
		{
			foreach (ExcludedMailboxOperation operation in operations)
			{
				excludedOperations.Add(operation.Operation);
			}
		}

		/// <summary>
		/// True means the operation is excluded; matching ignores case, so "abc" matches a
		/// configured "ABC".
		/// </summary>
		public bool Filter(string operation) => excludedOperations.Contains(operation);

		private readonly HashSet<string> excludedOperations = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
	}
}
