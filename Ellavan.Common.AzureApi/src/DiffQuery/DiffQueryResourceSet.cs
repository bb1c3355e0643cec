/*
 * Four resource sets whose lowercase names match strings in GraphAPIRelativeNames.
 */
namespace Ellavan.Common.AzureApi.DiffQuery
{
    public enum DiffQueryResourceSet
    { 
        directoryObjects,
        groups,
        users,
        contacts
    }
}
