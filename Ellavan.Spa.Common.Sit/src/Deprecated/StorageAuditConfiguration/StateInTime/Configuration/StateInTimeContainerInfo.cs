// Lost type of this fork of Ellavan.ADA.StorageAuditConfiguration (the Deprecated folder), the same as
// 025's StateInTimeContainerInfo (written there from its callers), here over this fork's StateInTimeState.
using System;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration
{
	/// <summary>
	/// One container with the session recorded for it, as stored under a long-term or database
	/// containers node.
	/// </summary>
	public class StateInTimeContainerInfo
	{
		private Guid containerGuid;
		private Guid zeroSessionIdentificator;
		/// <summary>
		/// Read-only reference; callers fill it through AddRange or Add rather than replacing it.
		/// </summary>
		private readonly List<StateInTimeSessionInfo> sessions = new List<StateInTimeSessionInfo>();

		public Guid ContainerGuid { get => containerGuid; set => containerGuid = value; }
		public Guid ZeroSessionIdentificator { get => zeroSessionIdentificator; set => zeroSessionIdentificator = value; }
		public List<StateInTimeSessionInfo> Sessions => sessions;

		public override string ToString()
		{
			var result = new StringBuilder();
			result.AppendFormat("ContainerGUID: {0}", ContainerGuid); result.AppendLine();
			result.AppendFormat("ZeroSession: {0}", ZeroSessionIdentificator); result.AppendLine();
			result.AppendLine("Sessions: ");

			foreach (var session in Sessions)
			{
				result.AppendLine(session.ToString());
			}

			return result.ToString();
		}
	}
}
