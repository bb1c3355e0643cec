namespace Ellavan.ADA.Common.ActiveDirectoryChangesServices
{
    /// <summary>
    /// Written from its implementer (ActiveDirectoryChangesStorage) and its caller (026's
    /// TransactionHandler, which empties it once the changes are buffered).
    /// </summary>
    public interface IChangeStorage<T>
    {
        void Clear();
    }
}
