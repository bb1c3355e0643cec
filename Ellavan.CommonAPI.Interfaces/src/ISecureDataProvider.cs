/*
 * Declares named private string storage with a write-only optional entropy setting.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    public interface ISecureDataProvider
    {
        byte[] OptionalEntropy { set; }

        void Write(string keyName, string privateData);

        string Read(string keyName);
    }
}
