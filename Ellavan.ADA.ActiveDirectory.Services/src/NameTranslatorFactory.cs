/*
 * Holds one process-wide factory whose user and password are handed to every translator it
 * creates. Instance is null until one of the Initialize overloads runs. Each Initialize call
 * replaces the factory, while translators already created keep the credentials they received.
 */
using System.Security;

namespace Ellavan.ADA.ActiveDirectory.Services
{
    public class NameTranslatorFactory
    {
        public static NameTranslatorFactory Instance => instance;

        public static void Initialize()
        {
            // Null user and password make the created translators bind without explicit
            // credentials.
            instance = new NameTranslatorFactory(null, null);
        }

        private NameTranslatorFactory(string user, SecureString password)
        {
            this.user = user;
            this.password = password;
        }

        public static void Initialize(string user, SecureString password)
        {
            instance = new NameTranslatorFactory(user, password);
        }

        public CnToDnNameTranslator CreateCnToDnNameTranslator(string domain, bool cache = false)
        {
            return new CnToDnNameTranslator(domain, user, password, cache);
        }

        public CnToNt4NameTranslator CreateCnToNt4NameTranslator(string domain, bool cache = false)
        {
            return new CnToNt4NameTranslator(domain, user, password, cache);
        }

        public SidToNt4NameTranslator CreateSidToNt4NameTranslator(string domain, bool cache = false)
        {
            return new SidToNt4NameTranslator(domain, user, password, cache);
        }

        static NameTranslatorFactory instance;

        string user;
        SecureString password;
    }
}
