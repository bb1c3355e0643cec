/*
 * Given an authentication flag, username and password, returns a delegate that accepts an action.
 */
using System;

namespace Ellavan.Common.Sit.Database.ImpersonationRunner
{
    public interface IImpersonationContextRunner
    {
        Action<Action> GetImpersonationContextRunner(bool isWindowsAuthentication, string username, string password);
    }
}
