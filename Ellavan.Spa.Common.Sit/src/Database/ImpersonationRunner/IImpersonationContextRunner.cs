/*
 * Declares a factory returning a wrapper that runs a given action, optionally under the supplied
 * account name and password.
 */
namespace Ellavan.Spa.Common.Sit.Database.ImpersonationRunner
{
    using System;

    internal interface IImpersonationContextRunner
    {
        Action<Action> GetImpersonationContextRunner(bool useImpersonation, string accountName, string password);
    }
}
