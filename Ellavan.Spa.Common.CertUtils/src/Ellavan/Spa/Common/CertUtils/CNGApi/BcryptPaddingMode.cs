/*
 * Bit flags naming the RSA padding scheme for NCrypt signing.
 */
namespace Ellavan.Spa.Common.CertUtils.CNGApi
{
    public enum BcryptPaddingMode
    {
        None = 0x1,
        Pkcs1 = 0x2,
        Oaep = 0x4,
        Pss = 0x8
    }
}
