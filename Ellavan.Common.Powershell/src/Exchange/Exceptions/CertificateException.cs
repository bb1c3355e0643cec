/*
 * An exception that carries a CertificateErrorCode and a certificate name, with its message either
 * supplied by the caller or built from resource strings by code. FormatMessage chooses the
 * resource. The not-found and not-generated texts insert the certificate name, the not-single text
 * ignores it, and any other code falls back to an unknown-certificate message.
 */
using System;
using System.Runtime.Serialization;
using Ellavan.Common.Powershell.Properties;

namespace Ellavan.Common.Powershell.Exchange.Exceptions
{
    public class CertificateException : Exception
    {
        private readonly CertificateErrorCode _code;

        private readonly string _certificateName;

        public CertificateException(CertificateErrorCode code, string certificateName)
            : base(FormatMessage(code,certificateName))
        {
            _certificateName = certificateName;
            _code = code;
        }

        public CertificateException(CertificateErrorCode code, string message, string certificateName)
            : base(message)
        {
            _certificateName = certificateName;
            _code = code;
        }

        public CertificateException(CertificateErrorCode code, string message, Exception innerException, string certificateName)
            : base(message, innerException)
        {
            _certificateName = certificateName;
            _code = code;
        }

        /// <summary>
        /// Restores the base state from serialization data; the code and name come from the extra
        /// arguments, not from info.
        /// </summary>
        public CertificateException(CertificateErrorCode code, SerializationInfo info, StreamingContext context, string certificateName) : base(info, context)
        {
            _certificateName = certificateName;
            _code = code;
        }

        public CertificateErrorCode Code => _code;

        /// <summary>
        /// Example: E_NOT_FOUND with name X formats CertificateNotFoundException with X as {0}; a
        /// code value outside the three cases reaches the fallback.
        /// </summary>
        private static string FormatMessage(CertificateErrorCode code, string certificateName)
        {
            switch(code)
            {
                case CertificateErrorCode.E_NOT_FOUND:
                    return string.Format(Resources.CertificateNotFoundException, certificateName);
                case CertificateErrorCode.E_NOT_GENERATED:
                    return string.Format(Resources.CertificateNotGeneratedException, certificateName);
                case CertificateErrorCode.E_NOT_SINGLE:
                    return string.Format(Resources.MultipleCertificatesFoundException);
            }

            return string.Format(Resources.UnknownCertificateException);
        }

    }
}
