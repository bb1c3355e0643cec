// Small lookup and filter classes of Ellavan.ADA.Common missing from the tree, written from their callers.
using System;
using System.Diagnostics;
using System.Text;
using Ellavan.ADA.ActiveDirectory.Services;

namespace Ellavan.ADA.Common
{
    /// <summary>Escapes a value for an LDAP search filter (RFC 4515): \ * ( ) and NUL become \hh.</summary>
    public static class LdapEscaper
    {
        public static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder result = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': result.Append("\\5c"); break;
                    case '*': result.Append("\\2a"); break;
                    case '(': result.Append("\\28"); break;
                    case ')': result.Append("\\29"); break;
                    case '\0': result.Append("\\00"); break;
                    default: result.Append(c); break;
                }
            }
            return result.ToString();
        }
    }

    /// <summary>
    /// Component identities of the product (ActiveDirectoryLongTermArchiveSnapshotReader). The product's
    /// component GUIDs are not in the tree: GetComponentId gives Guid.Empty.
    /// </summary>
    public static class Product
    {
        public enum ComponentName
        {
            ActiveDirectory
        }

        public static Guid GetComponentId(ComponentName component)
        {
            return Guid.Empty;
        }
    }
}

namespace Ellavan.ADA.Common.AAL
{
    using Ellavan.ADA.Common.Exchange2010;

    /// <summary>The filter that lets every admin audit log event pass (ExchangeFullColectFilter's role filters).</summary>
    public class DefaultCmdletFilter : ICmdletFilter
    {
        public bool Predicate(AALResult._Event aalEvent)
        {
            return true;
        }
    }
}

namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>Name lookups of the admin audit log converters (AALPropvalsProcessor).</summary>
    public static class AALUtils
    {
        /// <summary>The account name (DOMAIN\name) of a SID in the domain; the SID itself when it cannot be resolved.</summary>
        public static string GetObjectNameByObjectGUID(string sid, string domainName)
        {
            try
            {
                string name = NameTranslatorFactory.Instance.CreateSidToNt4NameTranslator(domainName, true).ConvertName(sid);
                return string.IsNullOrEmpty(name) ? sid : name;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("AALUtils: {0} not resolved in {1}. {2}", sid, domainName, ex.Message);
                return sid;
            }
        }
    }
}
