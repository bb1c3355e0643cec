using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ellavan.AuditCore;
using Ellavan.Interop.Security;


namespace Ellavan.Interop.Interfaces.Nla
{
    /// <summary>
    /// Fixed COM interface ID. Anything binding through COM depends on it, so changing it breaks
    /// callers even when the members stay the same. Dispose the manager when finished.
    /// </summary>
    [GuidAttribute("57E9210A-C534-4BBC-99B2-BAE5E362AA7E")]
    public interface INLAEnvironmentSettingsManager : IDisposable
    {
        /// <summary>
        /// Returns the list of domain controllers names.
        /// </summary>
        /// <param name="securityToken">NLA security context</param>
        /// <param name="domainName">OPTIONAL. If not specified uses computer's domain name</param>
        /// <param name="dcOmitFilter">OPTIONAL. If specified, only domain controllers passing the filter are returned</param>
        /// <returns>List of domain controllers names</returns>
        string[] GetDomainControllersList(SecurityToken securityToken, string domainName, INameFilter dcOmitFilter);

        /// <summary>
        /// Verifies audit policies on domain controllers specified by names
        /// </summary>
        /// <param name="securityToken">NLA security context</param>
        /// <param name="dcNames">List of domain controllers names to verify</param>
        /// <returns>AuditPolicies node. Structure described in PublicTypes/Nla.h</returns>
        IACNode CheckAuditPolicies(SecurityToken securityToken, string[] dcNames);

        /// <summary>
        /// Creates auto-audit controller. Auto-audit controller is responsible for calculating and creating needed
        /// auto-audit changes. After using controller, caller has to release it - otherwise resources are not collected!
        /// </summary>
        /// <param name="securityToken">NLA security context</param>
        /// <param name="domainName">OPTIONAL. If not specified uses computer's domain name</param>
        /// <param name="dcNames">OPTIONAL. If not specified - data for all domain controllers is collected. In another
        /// case - data only for specified domain controllers is collected; Note: this list is used as -AllDCs- list by autoaudit controller</param>
        /// <param name="dcOmitFilter">OPTIONAL. If not specified all found domain controllers are used. Otherwise only domain controllers
        /// passing the filter are used. Note: when dcNames is specified, this filter is applied to the list of them</param>
        /// <returns>Auto-audit controller object. Note: you need to manually free it when you finish using it!</returns>
        IAutoauditController GetAutoauditController(SecurityToken securityToken, string domainName, string[] dcNames, INameFilter dcOmitFilter);

        #region Autoaudit_API
        /// <summary>
        /// Autoaudit calls need a controller from GetAutoauditController that has not yet been
        /// released.
        /// </summary>
        void AdjustDomainAuditPolicies(SecurityToken securityToken, IAutoauditController controller, string[] dcNames);

        /// <summary>
        /// Returns an IACNode, the type ApplyAutoauditChanges takes, so a get-then-apply sequence
        /// can pass the node straight through.
        /// </summary>
        IACNode GetAutoauditChanges(SecurityToken securityToken, IAutoauditController controller, string[] domainControllersToAutoaudit);

        /// <summary>
        /// Returns nothing. Callers who need a record of what was applied must keep the node they
        /// passed in.
        /// </summary>
        void ApplyAutoauditChanges(SecurityToken securityToken, IAutoauditController controller, IACNode changes);
        #endregion

        /// <summary>
        /// Runs GPUpdate on specified domain controllers
        /// </summary>
        IACNode RunGPUpdate(SecurityToken securityToken, string[] dcNames, bool remoteAgentIsAllowed);

        /// <summary>
        /// Runs GPUpdate on all correct domain controllers in the domain SecurityToken->GetSecurityInfo()->Domain
        /// </summary>
        /// <param name="securityToken">NLA security context</param>
        /// <param name="dcNames">OPTIONAL. If not specified all domain controllers are used - EN_AllDCs list is not modified (otherwise modified)</param>
        IACNode RunGPUpdateForAll(SecurityToken securityToken, string[] dcNames, INameFilter dcRemoteAgentAllowFilter);

        /// <summary>
        /// Sends an appropriate notification to the specified domain controller
        /// </summary>
        /// <param name="securityToken">NLA security context</param>
        /// <param name="domainControllerName">Domain controller, to which the notification should be sent</param>
        /// <param name="taskWasScheduled">Receives "true" if the task was successfully scheduled</param>
        void UpdateFirewallRules(SecurityToken securityToken, string domainControllerName, out bool taskWasScheduled);
    }
}
