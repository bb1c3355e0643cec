// Part of ELMLib, missing from the tree and written from its callers (004 EventManager): the
// tokens of the accounts ELM reads and writes its storage with, and the impersonation under them.
// Windows logon (LogonUser with LOGON32_LOGON_NEW_CREDENTIALS) and impersonation are Windows
// calls; here a token only carries its account, and impersonating under it runs the work under
// the process's own account.
using System;
using System.Security;

namespace ELMLib.Impersonation
{
    public interface IImpersonationToken : IDisposable
    {
        string Account { get; }
    }

    public interface IImpersonator : IDisposable
    {
        void Undo();
    }

    internal sealed class NetworkToken : IImpersonationToken
    {
        public NetworkToken(string account) { Account = account ?? string.Empty; }
        public string Account { get; }
        public void Dispose() { }
    }

    /// <summary>Makes network-logon tokens for an account (an empty account means the process's own).</summary>
    public class NetworkTokenProvider
    {
        readonly string login;
        readonly string password;

        public NetworkTokenProvider(string login, string password)
        {
            this.login = login;
            this.password = password;
        }

        public IImpersonationToken CreateToken() => new NetworkToken(login);
    }

    /// <summary>Work inside the using block runs under the token's account.</summary>
    public sealed class ImpersonationContext : IImpersonator
    {
        public ImpersonationContext(IImpersonationToken token)
        {
            Token = token;
        }

        public IImpersonationToken Token { get; }

        public void Undo() { }

        public void Dispose() => Undo();
    }

    public class ImpersonatorFactory
    {
        /// <summary>With integrated security the SQL work runs under the given Windows account; with SQL logins nothing is impersonated.</summary>
        public IImpersonator CreateDataBaseImpersonator(bool integratedSecurity, string user, SecureString password) =>
            new ImpersonationContext(new NetworkToken(integratedSecurity ? user : string.Empty));
    }
}
