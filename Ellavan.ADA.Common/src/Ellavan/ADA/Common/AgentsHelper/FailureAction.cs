/*
 * Actions that can follow a failure: run, restart, reboot, or none.
 */
namespace Ellavan.ADA.Common.AgentsHelper
{
    public enum FailureAction
    {
        run,
        restart,
        reboot,
        none
    }
}
