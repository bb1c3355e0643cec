/*
 * Declares byte-array encryption and decryption with a write-only optional entropy setting.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    public interface IDataEncryptor
    {
        byte[] OptionalEntropy { set; }
        byte[] Encrypt(byte[] userData);
        byte[] Decrypt(byte[] encryptedData);
    }
}
