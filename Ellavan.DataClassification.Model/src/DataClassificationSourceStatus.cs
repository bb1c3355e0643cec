/*
 * Marks a data classification source as awaiting (0, the default) or classified.
 */
namespace Ellavan.DataClassification
{
    public enum DataClassificationSourceStatus
    {
        Awaiting,
        Classified,
    }
}
