/*
 * Fixes the container-stat type to ContainerStat; the conversion ignores the XML and returns the
 * given stat unchanged.
 */
namespace Ellavan.Common.DcLib.Ixdevo.ClApi
{
	using System.Xml;
	using Ellavan.Common.Utils;

	public abstract class IxdevoClApiService2<TDocument> : IxdevoClApiService2<TDocument, ContainerStat>, IIxdevoService2<TDocument>
	{
		protected IxdevoClApiService2(IxdevoConnection conn, Ellavan.Common.SitLib.Utils.ILog trace) : base(conn, trace)
		{
		}

		protected override ContainerStat ConvertContainerStats(XmlDocument xd, ContainerStat cs)
		{
			return cs;
		}
	}
}
