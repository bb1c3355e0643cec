/*
 * Immutable record of a source id and a URL, both fixed at construction.
 */
namespace Ellavan.Common.DcLib.Ixdevo
{
	public class NamedDocument
	{
		private readonly int _srcId;
		private readonly string _url;

		public NamedDocument(int srcId, string url)
		{
			_srcId = srcId;
			_url = url;
		}

		public int SourceId
		{
			get { return _srcId; }
		}
		public string Url
		{
			get { return _url; }
		}
	}
}
