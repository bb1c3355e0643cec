/*
 * Builds the connection string for an on-premises Exchange 2010 server. It writes a short
 * PowerShell script that sets $uri, and sets $configXml unless serialization is turned off. That
 * script, together with this object's settings, goes to PowershellConnectionStringBuilder, whose
 * output is returned.
 */
namespace Ellavan.Powershell.Exchange
{
    public class Exchange2010ConnectionStringBuilder
    {
        private bool _noSerialization;

        public Exchange2010ConnectionStringBuilder(bool NoSerialization)
        {
            _noSerialization = NoSerialization;
        }

        public Ellavan.Powershell.AuthenticationMode AuthenticationMode { get; set; }
        public string ComputerName { get; set; }
        public int Port { get; set; }
        public int ThrottleLimit { get; set; }
        public bool UseSSL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ConnectionString
        {
            // The script text uses a {0} placeholder that is filled with the escaped ComputerName.
            // When serialization is on, a blank line and a $configXml assignment, which raises
            // MaximumReceivedObjectSize, are appended after $uri.
            get
            {
                //ExchangeOn-premise
                var scriptConnectionString = "$uri = 'http://{0}/PowerShell'\r\n" +
                    (_noSerialization ? string.Empty : "\r\n$configXml = \"<PSSessionConfigurationData><Param Name='MaximumReceivedObjectSize' value='1048576000'/></PSSessionConfigurationData>\"");

                // The whole script, not a bare URI, goes in as ConnectionUri. ConfigurationName is
                // always the default constant and AuthKerberos is always true, whatever the caller
                // sets.
                var builder = new PowershellConnectionStringBuilder() {
                    AuthenticationMode = this.AuthenticationMode,
                    ConfigurationName = PowershellConstants.DefaultPowershellSessionConfigName,
                    ConnectionUri = string.Format(scriptConnectionString, Ellavan.Powershell.PowershellHelpers.CommonHelper.EscapeString(ComputerName)),
                    Port = Port,
                    ThrottleLimit = ThrottleLimit,
                    UseSSL = UseSSL,
                    UserName = UserName,
                    Password = Password,
                    AuthKerberos = true
                };

                return builder.ConnectionString;
            }
        }
    }
}
