/*
 * Declares reading and writing named private string data in a key-value store.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    public interface ILsaStoreProvider
    {
        string Read(string keyName);
        
        void Write(string keyName, string privateData);

    }
}
