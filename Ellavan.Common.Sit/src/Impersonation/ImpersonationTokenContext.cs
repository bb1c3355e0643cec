/*
 * Pairs a token with an active impersonation of it, so one Dispose ends the impersonation and then
 * releases the token.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.Impersonation
{
  public class ImpersonationTokenContext : IDisposable
  {
    private readonly ImpersonationToken _impersonationToken;

    private readonly ImpersonationContext _impersonationContext;

    /// <summary>
    /// Impersonation starts here, and this object takes over disposal of the token.
    /// </summary>
    public ImpersonationTokenContext(ImpersonationToken token)
    {
      _impersonationToken = token;
      _impersonationContext = new ImpersonationContext(token);
    }

    /// <summary>
    /// Both steps always run, context first so impersonation ends before its token is closed; any
    /// failures are collected and rethrown together as one AggregateException.
    /// </summary>
    public void Dispose()
    {
      Exception impersonationContextDisposeException = null;
      Exception impersonationTokenDisposeException = null;

      List<Exception> collectedExceptions = new List<Exception>();

      try
      {
        _impersonationContext.Dispose();
      }
      catch (Exception ex)
      {
        impersonationContextDisposeException = ex;
        collectedExceptions.Add(impersonationContextDisposeException);
      }

      try
      {
        _impersonationToken.Dispose();
      }
      catch (Exception ex)
      {
        impersonationTokenDisposeException = ex;
        collectedExceptions.Add(impersonationTokenDisposeException);
      }

      if (collectedExceptions.Count > 0)
      {
        throw new AggregateException(collectedExceptions);
      }
    }
  }
}
