/*
 * Holds one container: its Guid, its zero session id and its sessions, with a multi-line text form
 * that lists each session on its own line.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.Common.SitLib.Management.Configuration
{
	public class StateInTimeContainerInfo
	{
		public Guid ContainerGuid { get; set; }
		public Guid ZeroSessionIdentificator { get; set; }

		/// <summary>
		/// Getter-only and already initialized, so readers add to it with AddRange rather than
		/// replacing it.
		/// </summary>
		public List<StateInTimeSessionInfo> Sessions { get; } = new List<StateInTimeSessionInfo>();

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendFormat("Container Identificator: {0}", this.ContainerGuid);
			sb.AppendLine();
			sb.AppendFormat("Zero session Identificator: {0}", this.ZeroSessionIdentificator);
			sb.AppendLine();
			sb.AppendLine("Sessions:");

			foreach (StateInTimeSessionInfo session in this.Sessions)
			{
				sb.AppendLine(session.ToString());
			}

			return sb.ToString();
		}
	}
}
