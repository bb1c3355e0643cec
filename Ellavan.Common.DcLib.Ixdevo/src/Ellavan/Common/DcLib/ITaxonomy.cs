/*
 * Describes a taxonomy entry by its name and an integer bit id.
 */
#region Using directives


#endregion


namespace Ellavan.Common.DcLib
{
public interface ITaxonomy
{
    string Name { get; }
    int BitId { get; }
}

}
