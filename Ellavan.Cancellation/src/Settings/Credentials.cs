/*
 * Exposes the user and password attributes of a credentials node, reading them on each property
 * access; disposing the wrapper disposes that node.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Cancellation.Settings
{
  public class Credentials : IDisposable
  {
    private readonly IACNode _credentials;

    public Credentials(IACNode credentials)
    {
      _credentials = credentials;
    }

    public string User => _credentials.GetAttributeString("User");

    public string Password => _credentials.GetAttributeString("Password");

    public void Dispose()
    {
      ((IDisposable)_credentials)?.Dispose();
    }
  }
}
