/*
 * Lists the authentication mechanisms a PowerShell connection can use.
 */
namespace Ellavan.Common.Powershell
{
	public enum AuthenticationMode
	{
		Default,
		Basic,
		Negotiate,
		NegotiateWithImplicitCredential,
		Credssp,
		Digest,
		Kerberos
	}
}
