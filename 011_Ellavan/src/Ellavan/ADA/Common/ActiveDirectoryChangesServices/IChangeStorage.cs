namespace Ellavan.ADA.Common.ActiveDirectoryChangesServices
{
    /// <summary>
    /// Written from its implementer (ActiveDirectoryChangesStorage): marks a storage of change
    /// records. No caller goes through it, so it declares nothing more.
    /// </summary>
    public interface IChangeStorage<T>
    {
    }
}
