/*
 * Declares an operation that performs an upgrade.
 */
namespace Ellavan.ADA.Workflow.Upgrade
{
    public interface IUpgrader
    {
        void Upgrade();
    }
}
