/*
 * Provides a placeholder complex-property processor that reports a property name and produces no
 * change details for any input.
 */
using System.Collections.Generic;
using Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors
{
    /// <summary>
    /// Property processor without any logic. Preserve input data type.
    /// </summary>
    internal class ComplexPropertyProcessorStub : ComplexPropertyProcessorBase
    {
        private readonly string myPropName;

        /// <summary>
        /// No logger is passed to the base. The name is kept in a field of this class and returned
        /// by the PropertyName override.
        /// </summary>
        public ComplexPropertyProcessorStub(string propertyName) : base(null)
        {
            this.myPropName = propertyName;
        }

        public override string PropertyName => this.myPropName;

        public override IEnumerable<AzureAdChangeDetail> HandleProperty(AzureAdChangeDetail originalDataType)
        {
            return new List<AzureAdChangeDetail>();
        }
    }
}
