using System.IO;

namespace Ellavan.Common.Sit.UI
{
	/// <summary>
	/// Helper class for getting path to status node for provided audited system identificator
	/// </summary>
	public static class SitStatusNodePathAccessor
	{
		/// <summary>
		/// Returns path to the SIT status node for audited system status node, identified by the specified audited system identificator
		/// </summary>
		/// <param name="auditedSystemIdentificator">Audited system identificator</param>
		/// <returns>Document path to the SIT status node</returns>
		public static string SitStateStatusNodePath(string auditedSystemIdentificator)
		{
			// The system status node path is the secondary label joined with the system id using
			// the platform separator, as written by Path.Combine. The writer builds the same node
			// by walking child names from that label.
			return Path.Combine(SitConstants.NodeStrings.SecondaryLabel, auditedSystemIdentificator);
		}

		/// <summary>
		/// Returns path to the UpdateSitCommand node for audited system status node, identified by the specified audited system identificator.
		/// </summary>
		/// <param name="auditedSystemIdentificator">Audited system identificator</param>
		/// <returns>Document path to the UpdateSitCommand node</returns>
		public static string UpdateSitCommandNodePath(string auditedSystemIdentificator)
		{
			// The command node lives under the command name, not under the status label, and is
			// keyed by the same system id.
			return Path.Combine(SitConstants.Messages.CommandName, auditedSystemIdentificator);
		}
	}
}
