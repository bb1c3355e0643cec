// using ReflectionLogger; (the reflection logger and its MaskValue attribute stand in 055, see GlobalUsings.cs)

namespace Ellavan.Spa.Common.Sit.Config
{
	/// <summary>
	/// Credentials for an account of the given kind; values are stored as passed, without checks.
	/// </summary>
	public class Account
	{
		private readonly string name;
		private readonly string password;
		private readonly Type accountType;

		public Account ( string name, string password, Type accountType )
		{
			this.name = name;
			this.password = password;
			this.accountType = accountType;
		}

		public string Name => this.name;

		/// <summary>
		/// Masked in reflection-based logging so the password is not written out.
		/// </summary>
		[MaskValue]
		public string Password => this.password;

		public Type AccountType => this.accountType;

		public enum Type
		{
			UserCredentials,
			ApplicationCredentials,
			/// <summary>The SharePoint Online collector's name for user credentials (126).</summary>
			UserName = UserCredentials,
			/// <summary>The SharePoint Online collector's name for an application's id and client secret (126).</summary>
			DataProcessor = ApplicationCredentials
		}
	}
}
