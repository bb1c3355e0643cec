/*
 * Holds the parsed values; ScopeItemId and ErrorFileName are set only by the four-token form, and
 * otherwise they stay Guid.Empty and null.
 */
using System;

namespace Ellavan.O365.ExchangeReportingLibrary.Helpers
{
	public class ExchangeOnlinePermissionsArguments
	{
		public Guid ContainerId { get; set; }
		public Guid ScopeItemId { get; set; }
		public ExecutionMode ExecutionMode { get; set; }
		public string ErrorFileName { get; set; }
	}
}
