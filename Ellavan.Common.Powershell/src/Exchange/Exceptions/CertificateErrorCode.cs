/*
 * Error codes for certificate failures: not found, not generated, or not single.
 */
namespace Ellavan.Common.Powershell.Exchange.Exceptions
{
	public enum CertificateErrorCode
	{
		E_NOT_FOUND,
		E_NOT_GENERATED,
		E_NOT_SINGLE
	}
}
