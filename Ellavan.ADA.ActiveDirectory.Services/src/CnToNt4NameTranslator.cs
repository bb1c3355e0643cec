/*
 * Translates canonical names into NT4 account names by passing that format pair to the inherited
 * ConvertName; the domain, credentials and cache flag go to the base constructor.
 */
namespace Ellavan.ADA.ActiveDirectory.Services {
    public class CnToNt4NameTranslator : NameTranslatorBindable {
        public CnToNt4NameTranslator(string domainName, string user, System.Security.SecureString password, bool useCache)
            : base(domainName, user, password, useCache) {
        }

        public override string ConvertName(string name) {
            return ConvertName(name, DS_NAME_FORMAT.DS_CANONICAL_NAME, DS_NAME_FORMAT.DS_NT4_ACCOUNT_NAME);
        }
    }
} // end of Ellavan.ADA.ActiveDirectory.Services
