/*
 * Declares a source of the product conveyor settings container.
 */
namespace Ellavan.ADA.Workflow.Common
{
    public interface IConveyorSettingsCreator
    {
        ProductConveyorSettingsContainer GetProductConveyorSettings();
    }
}
