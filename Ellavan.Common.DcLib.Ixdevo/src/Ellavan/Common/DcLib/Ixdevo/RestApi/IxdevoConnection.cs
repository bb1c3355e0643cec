/*
 * Wraps connection settings, stored as given and left publicly replaceable.
 */
namespace Ellavan.Common.DcLib.Ixdevo.RestApi
{
	public class IxdevoConnection
	{
		public IxdevoConnectionSettings Settings;

		public IxdevoConnection(IxdevoConnectionSettings st)
		{
			Settings = st;
		}
	}
}
