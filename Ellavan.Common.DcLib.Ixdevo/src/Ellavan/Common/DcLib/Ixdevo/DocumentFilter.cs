/*
 * Immutable pair of a URL start path and an optional source id, both fixed by the constructor;
 * either may be null.
 */
namespace Ellavan.Common.DcLib.Ixdevo
{
	public class DocumentFilter
	{
		private readonly string _urlStartPath;
		private readonly int? _srcId;

		public DocumentFilter(string urlStartPath, int? srcId)
		{
			_urlStartPath = urlStartPath;
			_srcId = srcId;
		}

		public string UrlStartPath
		{
			get { return _urlStartPath; }
		}
		public int? SourceId
		{
			get { return _srcId; }
		}
	}
}
