using System.Linq;
using System.Text;

namespace Ellavan.Powershell
{
	/// <summary>
	/// Some kind of analog to a sql connection string Builder, helps in forming a connection string to remote audit host's powershell
	/// </summary>
	/// <remarks>
	/// connection string with all names as string but passed via corresponding properties
	/// </remarks>
	public class PowershellConnectionStringBuilder
	{
		AuthenticationMode authMode;
		string computerName;
		string configurationName;
		string connectionUri;
		int port;
		int throttleLimit;
		bool useSSL;
		string userName;

		string password;
		bool authKerberos;

		public AuthenticationMode AuthenticationMode
		{
			get { return authMode; }
			set { authMode = value; }
		}

		public string ComputerName
		{
			get { return computerName; }
			set { computerName = value; }
		}

		public string ConfigurationName
		{
			get { return configurationName; }
			set { configurationName = value; }
		}

		public string ConnectionUri
		{
			get { return connectionUri; }
			set { connectionUri = value; }
		}

		public int Port
		{
			get { return port; }
			set { port = value; }
		}

		public int ThrottleLimit
		{
			get { return throttleLimit; }
			set { throttleLimit = value; }
		}

		public bool UseSSL
		{
			get { return useSSL; }
			set { useSSL = value; }
		}
		public string UserName
		{
			get { return userName; }
			set { userName = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}

		public bool AuthKerberos
		{
			get { return authKerberos; }
			set { authKerberos = value; }
		}

		public string ConnectionString
		{
			get
			{
				return GetConnectionString();
			}
		}

	private string GetConnectionString()
	{
		// Starts from a fixed non-empty prefix, so the result is never empty even when no property
		// is set.
		var SB = new StringBuilder("SUCCESS");	//nonempty connection string - could get filled with other params
				// Only non-empty names and positive numbers are appended; zero or negative Port
				// and ThrottleLimit are treated as unset.
				if(!string.IsNullOrEmpty(ComputerName))
			SB.AppendFormat("Computername={0}, ", PowershellHelpers.CommonHelper.EscapeString(ComputerName));
		if (!string.IsNullOrEmpty(ConfigurationName))
			SB.AppendFormat("Configurationname={0}, ", ConfigurationName);
		if (!string.IsNullOrEmpty(ConnectionUri))
			SB.AppendFormat("Connectionuri={0}, ", ConnectionUri);
		if (Port > 0)
			SB.AppendFormat("Port={0}, ",Port);
		if (ThrottleLimit > 0)
			SB.AppendFormat("Throttlelimit={0}, ", ThrottleLimit);
		// SSL and Kerberos flags are appended as bare tokens with no separator, in this fixed
		// order.
		if (UseSSL)
			SB.Append("SSL");
		if (AuthKerberos)
			SB.Append("KERB");
		return SB.ToString();
	}
	}
}
