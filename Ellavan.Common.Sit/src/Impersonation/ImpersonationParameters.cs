/*
 * Immutable credential pair read by the impersonation cache, whose user name may carry a domain
 * that the cache splits off.
 */
namespace Ellavan.Common.Sit.Impersonation
{
  public class ImpersonationParameters
  {
    private readonly string _password;

    private readonly string _userName;

    public ImpersonationParameters(string userName, string password)
    {
      _userName = userName;
      _password = password;
    }

    public string UserName
    {
      get
      {
        return _userName;
      }
    }

    public string Password
    {
      get
      {
        return _password;
      }
    }
  }
}
