/*
 * Mutable pair of a certificate store name and serial, both null until set.
 */
namespace Ellavan.Spa.Common.Sit.Config
{
	public class CertLocation
	{
		public string StoreName { get; set; }

		public string Serial { get; set; }
	}
}
