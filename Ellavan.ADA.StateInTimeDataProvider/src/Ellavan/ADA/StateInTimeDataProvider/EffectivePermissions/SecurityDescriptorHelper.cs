/*
 * Replaces SID aliases in a security descriptor string, picking the parser by whether the object's
 * distinguished name marks a configuration object. In a forest root domain both cases share one
 * parser that resolves against the domain's SID. Otherwise two separate parsers both resolve
 * against the well-known null SID.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Security;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class SecurityDescriptorHelper
    {
        static readonly System.Security.Principal.SecurityIdentifier nullSid =
            new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.NullSid, null);

        private readonly SddlParser parser;
        private readonly SddlParser configParser;

        public SecurityDescriptorHelper(DomainSnapshot snapshot)
        {
            if (snapshot.DomainInfo.IsForestRootDomain)
            {
                parser = new SddlParser(new DomainSidAliasResolver(snapshot.DomainInfo.Sid));
                configParser = parser;
            }
            else
            {
                parser = new SddlParser(new SidAliasResolver(nullSid));
                configParser = new SddlParser(new SidAliasResolver(nullSid));
            }
        }

        public string ReplaceSidAliasesInSecurityDescriptor(string sd, ADObject adObject)
        {
            // The distinguished name is read from the object's property table under
            // ADObject.g_strDN.
            var objectDn = ((ADProp)adObject.m_arrProps[ADObject.g_strDN]).m_value;
            return DistinguishedNameParser.IsConfigurationObject(objectDn) ? ((ISddlParser)configParser).ReplaceSidStrings(sd) : ((ISddlParser)parser).ReplaceSidStrings(sd);
        }
    }
}
