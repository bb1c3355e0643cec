/*
 * Tells folders (0) apart from files (1) among data objects.
 */
namespace Ellavan.DataClassification
{
    public enum DataObjectType
    {
        Folder = 0,

        File = 1
    }
}
