/*
 * Supplies a complex-property processor that keeps the multi-string handling of its base class but
 * marks each change detail it creates as a simple value.
 */
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling
{
    internal class SingleMultiValuePropertyProcessor : MultiStringComplexPropertyProcessor
    {
        public SingleMultiValuePropertyProcessor(string propertyName, System.Action<string> logger) : base(propertyName, logger)
        {
        }

        public override AzureAdChangeDetail CreateDetail()
        {
            // Both name fields get the same property name.
            var checkedChange = new AzureAdChangeDetail { PropertyName = PropertyName, PropertyNameInternal = PropertyName, PropertyType = DetailValueType.Simple };
            return checkedChange;
        }
    }
}
