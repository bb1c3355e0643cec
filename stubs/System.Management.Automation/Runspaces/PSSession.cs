// Stand-in for System.Management.Automation.Runspaces.PSSession: a remote session, as New-PSSession
// returns it. With no engine (see NoEngine) New-PSSession returns nothing, so no caller here gets one;
// the type holds what the product reads of it.
namespace System.Management.Automation.Runspaces
{
    public class PSSession
    {
        internal PSSession(Runspace runspace)
        {
            Runspace = runspace;
        }

        public Runspace Runspace { get; }

        public Guid InstanceId { get; } = Guid.NewGuid();
    }
}
