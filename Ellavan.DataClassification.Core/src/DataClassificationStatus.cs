/*
 * Gives two object states fixed integer values; only ToDelete and Classified exist.
 */
namespace Ellavan.DataClassification.Core
{
    internal enum DataClassificationStatus
    {
        ToDelete = 9,
        Classified = 400
    }
}
