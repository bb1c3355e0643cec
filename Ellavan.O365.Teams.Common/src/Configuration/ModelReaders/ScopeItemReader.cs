/*
 * Reads one Office 365 scope item. Its id and type come from the node's own name and node type,
 * and the tenant and authentication type come from attributes. Exactly one of two credential
 * sections is then read from a mandatory child node. Any failure, including a missing child,
 * becomes a ConfigurationReadException.
 */
using System;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Common.Configuration.ModelReaders
{
    public static class ScopeItemReader
    {
        internal static ScopeItem Read(AuditCore.IACNode scopeItemNode)
        {
            try
            {
                var item = new ScopeItem
                {
                    ItemId = scopeItemNode.Name,
                    ItemType = scopeItemNode.NodeType,
                    Office365Tenant = scopeItemNode.GetStringAttribute("Office365Tenant"),
                    CredentialType = (AuthType)scopeItemNode.GetIntAttribute("AuthenticationType"),
                };

                // Every other value, including an integer that matches no AuthType member, takes
                // the application branch and needs an AzureADApplication child.
                if (item.CredentialType == AuthType.GlobalAdmin)
                {
                    item.AccountInfo = AccountInfoReader.Read(scopeItemNode.GetChildNode("AccountOptions",
                        IACNodeRead.ReadMandatory));
                }
                else
                {
                    item.AppAccountInfo = AccountInfoReader.ReadApp(scopeItemNode.GetChildNode("AzureADApplication",
                        IACNodeRead.ReadMandatory));
                }

                return item;
            }
            catch (Exception ex)
            {
                throw new ConfigurationReadException("Unable to read Office365 ScopeItem from Configuration", ex);
            }
        }

    }
}
