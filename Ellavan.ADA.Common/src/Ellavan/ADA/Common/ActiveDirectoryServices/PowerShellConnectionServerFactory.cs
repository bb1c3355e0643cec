using System.Collections.Generic;
using System.Security;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Common.DataContracts;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
    /// <summary>
    /// Picks a working PowerShell server, building a connection manager and record list from the
    /// arguments of each call.
    /// </summary>
    public class PowerShellConnectionServerFactory
    {
        public string GetValidAALPowerShellConnection(string forestName, string userName, SecureString userPwd, List<string> errors)
        {
            // Each call uses its own objects, built from this caller's forest, credentials and error list.
            var connectionManager = new AALConnectionManager(forestName, userName, userPwd, errors);
            IRecordsManager recordsManager = new Common.EllavanLists.RecordListManager(forestName, EllaVanListNames.ListName[UserListNames.AALServerList]);

            var validPowerShellSession =
                   connectionManager.GetAALValidPowerShellServer(new AALPowerShellConnectionValidator(),
                       Singleton<AALValidPowerShellSessionCreator>.Instance, recordsManager);

            return validPowerShellSession;
        }
    }
}
