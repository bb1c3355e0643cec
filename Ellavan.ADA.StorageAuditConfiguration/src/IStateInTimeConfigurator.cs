/*
 * Contract for reading and writing a state-in-time record and its pending update command,
 * including separate setters for the whole state, the status alone, or only its timestamp.
 */
using System;

namespace Ellavan.ADA.StorageAuditConfiguration
{
	public interface IStateInTimeConfigurator
	{
		StateInTimeStateConfiguration ReadState();
		StateInTimeCommandConfiguration ReadUpdateCommand();
		void UpdateState(StateInTimeStateConfiguration sitState);
		void UpdateState(StateInTimeState status, string description);
		void UpdateStatusDateTime(DateTime statusDateTime);
	}
}
