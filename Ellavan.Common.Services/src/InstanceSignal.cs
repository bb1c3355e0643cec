#define TRACE
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Threading;

/// <summary>
/// Services messaging helper
/// </summary>
internal sealed class InstanceSignal
{
    #region Fields

    /// <summary>
    /// The parent process id
    /// </summary>
    public int ParentProcessId;
    /// <summary>
    /// The ipcEvent
    /// </summary>
    private EventWaitHandle ipcEvent;
    /// <summary>
    /// The ipcDescriptor
    /// </summary>
    private string ipcDescriptor = string.Empty;
    /// <summary>
    /// The ipcTimeout
    /// </summary>
    private int ipcTimeout = -1;

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="InstanceSignal"/> class.
    /// </summary>
    /// <param name="timeout">The timeout.</param>
    public InstanceSignal(int timeout = -1)
    {
        this.ipcTimeout = timeout;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the IPC event.
    /// </summary>
    /// <returns>The event wait handle.</returns>
    public EventWaitHandle GetEventHandle()
    {
        return this.ipcEvent;
    }

    /// <summary>
    /// Creates the named event that is accessible to everyone.
    /// </summary>
    public void CreateEvent()
    {
        // A new GUID with dashes and braces removed gives a 32-character uppercase name that is
        // unique for each call.
        string uniqueName = Guid.NewGuid().ToString();
        uniqueName = uniqueName.Replace("-", string.Empty)
            .Replace("{", string.Empty)
            .Replace("}", string.Empty)
            .ToUpper();
        // The "Global\" prefix puts the event in the global kernel namespace, so processes in
        // other sessions can open it by name.
        this.ipcDescriptor = "Global\\" + uniqueName;

        bool createdNew = false;
        EventWaitHandleSecurity ewhSecurity = new EventWaitHandleSecurity();
        // The WorldSid rule lets everyone wait on and signal the event, and nothing more. This lets
        // a child process running under a different account open and signal the event.
        ewhSecurity.AddAccessRule(new EventWaitHandleAccessRule(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null), EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, System.Security.AccessControl.AccessControlType.Allow));

        // The event is auto-reset, so each Set releases only one waiter. createdNew is ignored.
        this.ipcEvent = new EventWaitHandle(false, EventResetMode.AutoReset, this.ipcDescriptor, out createdNew, ewhSecurity);
    }

    /// <summary>
    /// Adds the command line items.
    /// </summary>
    /// <returns>System.String.</returns>
    public string BuildArgument(string commandLine, int processId, bool provideTimeout)
    {
        // The timeout argument is appended only on request. The default -1 means an infinite wait.
        // Each name and its value are quoted into one argument, the form FromCommandLine reads.
        string s = commandLine + ((commandLine.Length > 0) ? " " : string.Empty);
        s += "\"-ipcWaitHandleId " + this.ipcDescriptor + "\" ";
        s += "\"-ipcProcessId " + processId.ToString() + "\" ";
        if (provideTimeout)
        {
            s += "\"-ipcTimeout " + this.ipcTimeout.ToString() + "\"";
        }

        return s;
    }

    /// <summary>
    /// Creates an instance from the command line of the current process.
    /// </summary>
    /// <returns>The instance, or null when no event is given or it cannot be opened.</returns>
    public static InstanceSignal FromCommandLine()
    {
        InstanceSignal st = new InstanceSignal();
        int i;
        foreach (string arg in Environment.GetCommandLineArgs())
        {
            i = arg.IndexOf("-ipcWaitHandleId ");
            if (i >= 0)
            {
                st.ipcDescriptor = arg.Substring(i + "-ipcWaitHandleId ".Length);
            }
            else
            {
                i = arg.IndexOf("-ipcTimeout ");
                if (i >= 0)
                {
                    st.ipcTimeout = Convert.ToInt32(arg.Substring(i + "-ipcTimeout ".Length), 10);
                }
                else
                {
                    i = arg.IndexOf("-ipcProcessId ");
                    if (i >= 0)
                    {
                        st.ParentProcessId = Convert.ToInt32(arg.Substring(i + "-ipcProcessId ".Length), 10);
                    }
                }
            }
        }

        // Without an event name the method returns null. An open failure, for example when the
        // parent has already closed the event, is traced and also returns null.
        try
        {
            if (!string.IsNullOrEmpty(st.ipcDescriptor))
            {
                // Opens the parent's event by name with the rights its security grants.
                st.ipcEvent = EventWaitHandle.OpenExisting(st.ipcDescriptor, EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify);
            }
            else
            {
                st = null;
            }
        }
        catch (Exception ex)
        {
            Trace.TraceError("An error was occurred while creating the EventWaitHandle with name " + st.ipcDescriptor + ": " + ex.ToString());
            st = null;
        }

        return st;
    }

    #endregion
}
