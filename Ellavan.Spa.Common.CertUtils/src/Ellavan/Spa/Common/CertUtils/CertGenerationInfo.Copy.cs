// The other half of CertGenerationInfo, written from its callers (Clone, CertEnroller): a copy of
// any ICertGenerationInfo with its own extension list.
namespace Ellavan.Spa.Common.CertUtils
{
    public partial class CertGenerationInfo
    {
        public CertGenerationInfo(ICertGenerationInfo source)
            : this(source.SubjectName, source.NotBefore, source.NotAfter, source.CryptoAlgorithm, source.KeyLength, source.Extensions)
        {
        }
    }
}
