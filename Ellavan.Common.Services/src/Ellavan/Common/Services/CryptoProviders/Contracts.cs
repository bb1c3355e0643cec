/*
 * A protection scope, per user or per machine, and a contract that encrypts and decrypts byte
 * arrays.
 */
namespace Ellavan.Common.Services.CryptoProviders
{
	public enum ProtectionScope
	{
		CurrentUser,
		LocalMachine
	}
}

namespace Ellavan.Common.Services.Security.CryptoProviders
{
	public interface ICryptoProvider
	{
		byte[] Encrypt(byte[] data);		
		byte[] Decrypt(byte[] data);
	}
}
