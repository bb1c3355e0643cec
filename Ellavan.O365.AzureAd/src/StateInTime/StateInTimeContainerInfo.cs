/*
 * Holds one container's GUID, its zero-session GUID and its sessions, as read from or written to a
 * container node by StateInTimeConfigurator.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.O365.AzureAd.StateInTime
{
	internal class StateInTimeContainerInfo
	{
		private Guid ctxContainerGuid;

		private Guid ctxZeroSessionIdentificator;

		private readonly List<StateInTimeSessionInfo> ctxSessions = new List<StateInTimeSessionInfo>();

		public Guid ContainerGuid
		{
			get
			{
				return ctxContainerGuid;
			}
			set
			{
				ctxContainerGuid = value;
			}
		}

		public Guid ZeroSessionIdentificator
		{
			get
			{
				return ctxZeroSessionIdentificator;
			}
			set
			{
				ctxZeroSessionIdentificator = value;
			}
		}

		/// <summary>
		/// Returns the same list instance every time, and callers add sessions to it directly, as
		/// ReadContainerInfo does.
		/// </summary>
		public List<StateInTimeSessionInfo> Sessions => ctxSessions;

		/// <summary>
		/// Builds multi-line text: the container GUID, the zero-session GUID, then one line for
		/// each session from its own ToString.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.AppendFormat("Container Guid: {0}", ContainerGuid);
			stringBuilder.AppendLine();
			stringBuilder.AppendFormat("Zero Session Identificator: {0}", ZeroSessionIdentificator);
			stringBuilder.AppendLine();
			stringBuilder.AppendLine("Sessions:");
			foreach (StateInTimeSessionInfo sessionInfo in Sessions)
			{
				stringBuilder.AppendLine(sessionInfo.ToString());
			}
			return stringBuilder.ToString();
		}
	}
}
