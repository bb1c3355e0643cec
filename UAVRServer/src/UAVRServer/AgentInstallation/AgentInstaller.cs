namespace UAVRServer.AgentInstallation
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using Ellavan.UAVR.ConfigServer;
    using UAVR.Common;
    using UAVRServer.AgentInstallation.Interfaces;

    /// <summary>
    /// Agent Installer Implementation
    /// </summary>
    internal class AgentInstaller : IAgentInstaller
    {
        private readonly bool x64;
        private readonly string agentUpdatesRepository;

        public AgentInstaller(string agentUpdatesRepository, bool x64)
        {
            this.x64 = x64;
            this.agentUpdatesRepository = agentUpdatesRepository;
        }

        private string GetAgentInstallationPackagesDirectory()
        {
            // Packages are kept in per-architecture subfolders, for example repository\x64.
            return Path.Combine(agentUpdatesRepository,
                x64 ? "x64" : "x86");
        }

        /// <summary>
        /// Starts installation of agent on the remote machine
        /// </summary>
        /// <param name="credentials">Account</param>
        /// <param name="remoteComputer">Target machine.</param>
        /// <param name="parameters">Installer manifestation</param>
        public void Install(SecuredAccount credentials, string remoteComputer, Dictionary<string, string> parameters)
        {
            // The MSI is copied to the remote admin share before msiexec runs there.
            string remoteInstallationPackage = CopyMsi(
                GetAgentInstallationPackagesDirectory(),
                remoteComputer);

            string installationCommand = String.Format("/norestart /qn /i \"{0}\" REBOOT=ReallySuppress ADMINPATH=\"{1}\"  INSTALLDIR=\"{2}\""
                , remoteInstallationPackage
                , GetAdminShareFromComputer(remoteComputer)
                , UAVR.Common.InstallationConstants.AGENT_INSTALL_DIRECTORY);

            if (parameters != null)
            {
                foreach (var keyValuePair in parameters)
                {
                    // Inside an MSI property value, a quote is escaped by doubling it. Null values
                    // become empty strings. Keys are not escaped.
                    installationCommand += String.Format(" {0}=\"{1}\"", keyValuePair.Key, (keyValuePair.Value ?? string.Empty).Replace("\"", "\"\""));
                }
            }

            // A five-minute timeout. The install creates the agent service, so the call waits for
            // it to finish.
            RemoteProcess installationProcess =
                new RemoteProcess(remoteComputer, "msiexec.exe", installationCommand, credentials, new TimeSpan(0, 5, 0));

            // Installation will create new service for Ellavan Agent, so we need wait this operation completed.
            installationProcess.StartAndWaitToComplete();
        }

        /// <summary>
        /// Start uninstallation process on nthe remote machine, using credentials.
        /// </summary>
        /// <param name="credentials">Account</param>
        /// <param name="remoteComputer">Target machine</param>
        /// <param name="productId">Product code</param>
        public void Uninstall(SecuredAccount credentials, string remoteComputer, string productId)
        {
            // productId is inserted without quotes, so it must not contain spaces.
            string installationCommand = String.Format("/qn /uninstall {0} ADMINPATH=\"{1}\""
                , productId
                , GetAdminShareFromComputer(remoteComputer));

            RemoteProcess uninstallationProcess =
                new RemoteProcess(remoteComputer, "msiexec.exe", installationCommand, credentials, new TimeSpan(0, 5, 0));
            uninstallationProcess.StartAndWaitToComplete();
        }

        /// <summary>
        /// Copy agent msi package into admin shared resource on remote host.
        /// </summary>
        private static string CopyMsi(string msiSourceDir, string computer)
        {
            string remoteInstallationPackage = null;

            string adminShare = GetAdminShareFromComputer(computer);

            try
            {
                if (!Directory.Exists(adminShare))
                {
                    Directory.CreateDirectory(adminShare);
                }

                // The package is the MSI file found in msiSourceDir. The copy overwrites any
                // existing file.
                string msiFile = Directory.GetFiles(msiSourceDir, "*.msi")[0];
                remoteInstallationPackage = String.Format(@"{0}\{1}", adminShare, Path.GetFileName(msiFile));
                File.Copy(msiFile, remoteInstallationPackage, true);
            }
            catch (Exception ex)
            {
                // Any failure, including creating the directory, is wrapped with the share path.
                // The original error is kept as the inner exception.
                throw new Exception(string.Format(InstallationMessages.UnableToCopyMSI,
                    adminShare), ex);
            }

            return remoteInstallationPackage;
        }

        private static string GetAdminShareFromComputer(string computer)
        {
            return string.Format(InstallationConstants.ADMIN_SHARE_PATTERN, computer);
        }
    }
}
