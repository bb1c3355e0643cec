// Part of SyslogLib, missing from the tree and written from its caller 089 (ELM change-reporter
// provider): the name under which syslog messages stand as an event log in ELM's rules, and what the
// syslog service offers over IPC remoting (ipc://SyslogProvider/SyslogService).
namespace SyslogLib
{
    public static class Helper
    {
        /// <summary>The event-log name (and filter name) of the messages the syslog service receives.</summary>
        public const string SyslogRuleName = "Syslog";
    }

    public interface ISyslogCommunication
    {
        /// <summary>Makes the service read its options (servers, filters) again.</summary>
        void UpdateOptions();
    }
}
