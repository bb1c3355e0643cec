/*
 * Installs on or uninstalls from a named machine under an account, given string parameters or a
 * product code.
 */
using System.Collections.Generic;
using Ellavan.UAVR.ConfigServer;

namespace UAVRServer.AgentInstallation.Interfaces
{
    public interface IAgentInstaller
    {
        void Install(SecuredAccount account, string machine, Dictionary<string, string> parameters);
        void Uninstall(SecuredAccount account, string machine, string productCode);
    }
}
