/*
 * Translates a SID string into an NT4 account name through the bindable base, reusing its binding,
 * optional credentials and optional result cache.
 */
using System.Security;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    public class SidToNt4NameTranslator : NameTranslatorBindable
    {
        public SidToNt4NameTranslator(string domainName, string user, SecureString password, bool useCache)
            : base(domainName, user, password, useCache)
        {
        }

        public override string ConvertName(string name)
        {
            return ConvertName(name, DS_NAME_FORMAT.DS_SID_OR_SID_HISTORY_NAME, DS_NAME_FORMAT.DS_NT4_ACCOUNT_NAME);
        }
    }
}
