/*
 * Adapts ADChangeBuilder to the IAttributeProcessor interface: the constructor creates one builder
 * for the given domain name, and Process and TryGetName forward their arguments to it unchanged.
 */
using System.Resources;

namespace Ellavan.ADA.Common
{
    public class ChangeBuilderAttributeProcessor : IAttributeProcessor
    {
        readonly ADChangeBuilder AttributeProcessor;
        public ChangeBuilderAttributeProcessor(string domainName)
        {
            AttributeProcessor = new ADChangeBuilder(domainName);
        }

        public void Process(string objectType, ref string name, ref string value)
        {
            AttributeProcessor.ProcessPropNames(objectType, ref name, ref value);
        }

        public bool TryGetName(string objectType, string sourceName, out string name)
        {
            return AttributeProcessor.TryGetName(objectType, sourceName, out name);
        }
    }
}
