/*
 * Settable directory group object; its nullable flags keep an unset value apart from false, and
 * the two list properties hold several proxy addresses and provisioning options.
 */
using System.Collections.Generic;

namespace Ellavan.Common.AzureApi.Common
{
    public interface IGraphGroup : IGraphObject
    {
        string Mail { get; set; }
        string Description { get; set; }
        string DisplayName { get; set; }
        string MailNickname { get; set; }
        string Visibility { get; set; }
        /// <summary>
        /// The sync time is kept as a string, not as a parsed date.
        /// </summary>
        string LastDirSyncTime { get; set; }
        string OnPremisesSecurityIdentifier { get; set; }
        bool? SecurityEnabled { get; set; }
        string ObjectType { get; set; }
        bool? DirSyncEnabled { get; set; }
        bool? MailEnabled { get; set; }
        List<string> ProxyAddresses { get; set; }
        List<string> ResourceProvisioningOptions { get; set; }
    }
}
