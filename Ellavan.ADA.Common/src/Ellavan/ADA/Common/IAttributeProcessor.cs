/*
 * Contract rewriting an attribute's name and value in place, and mapping source names.
 */
namespace Ellavan.ADA.Common
{
    public interface IAttributeProcessor
    {
        void Process(string objectType, ref string name, ref string value);

        bool TryGetName(string objectType, string sourceName, out string name);
    }
}
