// Lost type of this fork of Ellavan.ADA.StorageAuditConfiguration (the Deprecated folder), the same as
// 025's StateInTimeStateConfiguration (written there from its callers), here over this fork's StateInTimeState.
using System;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime.Configuration
{
	/// <summary>
	/// Snapshot state as persisted per audited system; UpdateCommandIdentificator is Guid.Empty
	/// when no command was recorded.
	/// </summary>
	public class StateInTimeStateConfiguration : StateInTimeConfiguration
	{
		private DateTime statusDateTime;
		private Guid updateCommandIdentificator;
		private StateInTimeState status;
		private string description;

		public DateTime StatusDateTime { get => statusDateTime; set => statusDateTime = value; }
		public Guid UpdateCommandIdentificator { get => updateCommandIdentificator; set => updateCommandIdentificator = value; }
		public StateInTimeState Status { get => status; set => status = value; }
		public string Description { get => description; set => description = value; }
	}
}
