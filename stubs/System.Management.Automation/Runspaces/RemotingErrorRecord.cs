// Stand-in for System.Management.Automation.Runspaces.RemotingErrorRecord and
// System.Management.Automation.Remoting.OriginInfo: an error record that says which remote computer and
// runspace it came from (called members only: OriginInfo.PSComputerName, OriginInfo.RunspaceID).
using System.Management.Automation.Remoting;

namespace System.Management.Automation.Runspaces
{
    public class RemotingErrorRecord : ErrorRecord
    {
        public RemotingErrorRecord(ErrorRecord errorRecord, OriginInfo originInfo)
            : base(errorRecord.Exception, errorRecord.FullyQualifiedErrorId, ErrorCategory.NotSpecified, errorRecord.TargetObject)
        {
            OriginInfo = originInfo;
        }

        public OriginInfo OriginInfo { get; }
    }
}

namespace System.Management.Automation.Remoting
{
    public class OriginInfo
    {
        public OriginInfo(string computerName, Guid runspaceID)
        {
            PSComputerName = computerName;
            RunspaceID = runspaceID;
        }

        public string PSComputerName { get; }

        public Guid RunspaceID { get; }
    }
}
