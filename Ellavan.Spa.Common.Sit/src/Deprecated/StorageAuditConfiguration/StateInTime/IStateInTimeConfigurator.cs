/*
 * Declares access to stored state-in-time configuration: reading the state and the update command,
 * and writing the state either as a whole object, as a status plus description, or as only its
 * status timestamp.
 */
namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAuditConfiguration.StateInTime
{
    using System;
    using Configuration;

    public interface IStateInTimeConfigurator
    {
        StateInTimeStateConfiguration ReadState();

        StateInTimeCommandConfiguration ReadUpdateCommand();

        void UpdateState(StateInTimeStateConfiguration sitState);

        void UpdateState(Configuration.StateInTimeState status, string description);

        void UpdateStatusDateTime(DateTime statusDateTime);
    }
}
