/*
 * Builds a ComputerIdentity from a managed object name, an item value and a computer address.
 */
namespace UAVRServer.ManagedObjectManagement.ComputerIdentification
{
    public interface IComputerIdentityProvider
    {
        ComputerIdentity Identify(string managedObject, string itemValue, string computerAddress);
    }
}
