/*
 * Plain holder for a computer's name, source type and account, with a readable one-line form.
 */
using ComputerCollectionManagement.Interfaces;
using Ellavan.UAVR.ConfigServer;
using Ellavan.UAVR.Server.Interfaces.AgentStatuses;
using UAVRServer.ManagedObjectManagement.ComputerManagement.Interfaces;

namespace UAVRServer.ManagedObjectManagement.ComputerManagement.ComputerRegistry
{
    public class ComputerSettings
    {
        private SecuredAccount account;
        private string computerName;
        private ComputerSourceType sourceType;
        public SecuredAccount Account { get => account; set => account = value; }
        public string ComputerName { get => computerName; set => computerName = value; }
        public ComputerSourceType SourceType { get => sourceType; set => sourceType = value; }

        public override string ToString()
        {
            // Doubled braces print as literal braces, giving {CompName: PC1, CompType: <type>,
            // Account: <account>}; a null Account prints as empty text.
            string r = "{{CompName: {0}, CompType: {1}, Account: {2}}}";
            string name = this.ComputerName;
            object sType = this.SourceType;
            object users = this.Account;
            return string.Format(r, name, sType, users);
        }
    }
}
