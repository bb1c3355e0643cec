using System.Collections.Generic;
using System.Security;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Common.DataContracts;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    /// <summary>
    /// Picks a working PowerShell server, sharing one connection manager and record list across all
    /// instances.
    /// </summary>
    public class PowerShellConnectionServerFactory
    {
        private static AALConnectionManager manager;
        private static IRecordsManager recordManager;

        public string GetValidAALPowerShellConnection(string forestName, string userName, SecureString userPwd, List<string> errors)
        {
            // The static fields are created once, from the first caller's forest and credentials.
            // Later calls with other arguments reuse those objects, and there is no locking around
            // the null checks.
            EnsureInitialized(forestName, userName, userPwd, errors);

            var validPowerShellSession =
                   manager.GetAALValidPowerShellServer(new AALPowerShellConnectionValidator(),
                       Singleton<AALValidPowerShellSessionCreator>.Instance, recordManager);

            return validPowerShellSession;
        }

        private void EnsureInitialized(string forestName, string userName, SecureString userPwd, List<string> errors)
        {
            if (manager == null)
            {
                manager = new AALConnectionManager(forestName, userName, userPwd, errors);
            }
            if (recordManager == null)
            {
                recordManager = new Common.EllavanLists.RecordListManager(forestName, EllaVanListNames.ListName[UserListNames.AALServerList]);
            }
        }
    }
}
