/*
 * Builds a PSUser from a PowerShell result object by reading each Exchange recipient attribute
 * through GetAttribute with the ADWCommon attribute keys and copying it to the matching property.
 * The two object identifiers become Guids, and the directory-sync flag is read as a bool.
 */
using System;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.Extensions;
using System.Management.Automation;

namespace Ellavan.ADA.ExchangeServer
{
    public static class PSUserParser
    {
        public static PSUser Parse(PSObject pso)
        {
            PSUser user = new PSUser();
            
            user.Identity = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_IDENTITY);
            user.Name = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_NAME);
            user.DisplayName = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_DISPLAY_NAME);
            user.DistinguishedName = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_DISTINGUISHED_NAME);
            user.SamAccountName = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_SAM_ACCOUNT_NAME);
            user.UserPrincipalName = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_USER_PRINCIPAL_NAME);
            user.ObjectCategory = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_OBJECT_CATEGORY);
            user.Id = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_ID);
            // The Guid constructor throws if this attribute comes back null or is not a valid GUID
            // string, so a recipient without an Exchange object id fails the whole parse.
            user.ExchangeObjectId = new Guid(pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_EXCHANGE_OBJECT_ID));
            string externalDirectoryObjectId = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_EXTERNAL_DIRECTORY_OBJECT_ID);
            // Unlike the Exchange object id, a null or empty external directory id is allowed and
            // maps to Guid.Empty instead of throwing.
            user.ExternalDirectoryObjectId = string.IsNullOrEmpty(externalDirectoryObjectId) ? Guid.Empty : new Guid(externalDirectoryObjectId);
            user.OrganizationId = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_ORGANIZATION_ID);
            user.OriginatingServer = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_ORIGINATING_SERVER);
            user.RecipientType = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_RECIPIENT_TYPE);
            user.RecipientTypeDetails = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_RECIPIENT_DETAILS);
            user.Sid = pso.GetAttribute(ADWCommon.EXCHANGE_ATTR_SID);
            user.IsDirSynced = pso.GetAttribute<bool>(ADWCommon.EXCHANGE_ATTR_IS_DIR_SYNCED);
            
            return user;
        }
    }
}
