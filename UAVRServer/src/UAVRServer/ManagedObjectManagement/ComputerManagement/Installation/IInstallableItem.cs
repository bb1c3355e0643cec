/*
 * Exposes a computer's installation state and settings. Operations start an install, upgrade or
 * uninstall with given settings, and finish it through Complete or through Fail with a message.
 */
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
using UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry;

namespace UAVRServer.ManagedObjectManagement.ComputerManagement.Installation
{
    public interface IInstallableItem
    {
        InstallationState State { get; }
        ComputerSettings Settings { get; }
        void StartInstallation(ComputerSettings settings);
        void StartUpgrade(ComputerSettings settings);
        void StartUnInstallation(ComputerSettings settings);
        void Complete();
        void Fail(string message);
    }
}
