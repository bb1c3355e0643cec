// Stand-in for System.Management.Automation.Remoting.PSRemotingTransportException (a WinRM transport
// failure, with its WinRM error code).
namespace System.Management.Automation.Remoting
{
    public class PSRemotingTransportException : RuntimeException
    {
        public PSRemotingTransportException()
        {
        }

        public PSRemotingTransportException(string message) : base(message)
        {
        }

        public PSRemotingTransportException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public int ErrorCode { get; set; }
    }
}
