/*
 * State record of one audited system: its status, with that status's description and time, and the
 * id of the update command.
 */
using System;

namespace Ellavan.Common.SitLib.Management.Configuration
{
	public class StateInTimeStateConfiguration : StateInTimeConfiguration
	{
		public DateTime StatusDateTime { get; set; }
		public Guid UpdateCommandIdentificator { get; set; }

		public StateInTimeState Status { get; set; }
		public string Description { get; set; }
	}
}
