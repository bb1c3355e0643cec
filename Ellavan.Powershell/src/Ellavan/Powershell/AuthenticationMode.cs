namespace Ellavan.Powershell
{
	/// <summary>
	/// Authentication modes availiable for Powershell 3
	/// </summary>
	public enum AuthenticationMode
	{
		/// <summary>
		/// Numeric values are fixed and may be stored or compared as integers; keep them stable.
		/// </summary>
		Default = 0,
		Basic = 1,
		Negotiate = 2,
		NegotiateWithImplicitCredential = 3,
		Credssp = 4,
		Digest = 5,
		Kerberos = 6

	}
}
