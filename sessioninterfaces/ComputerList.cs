// Part of sessioninterfaces, written from its callers (092 SessionUserControl, QuickReportUserControl):
// the audited computers of one collection run, as a session hands them to its page, and the computer
// the page picked for its report.
using System.Collections.Generic;

namespace sessioninterfaces
{
    public interface IComputer
    {
        string Name { get; }
        object Status { get; }
        string PathDump { get; }
        string ErrorText { get; }
    }

    public interface IComputerList
    {
        List<IComputer> ComputerList { get; }
        string SelectServer { get; set; }
        string SelectDump { get; set; }
    }
}
