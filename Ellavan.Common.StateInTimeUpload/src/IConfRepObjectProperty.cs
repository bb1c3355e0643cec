/*
 * Describes a property by its name, its original name and whether it is single-valued.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepObjectProperty
    {
        string ObjectPropertyName { get; set; }
        string ObjectOriginalPropertyName { get; set; }
        bool IsSingleValued { get; set; }
    }
}
