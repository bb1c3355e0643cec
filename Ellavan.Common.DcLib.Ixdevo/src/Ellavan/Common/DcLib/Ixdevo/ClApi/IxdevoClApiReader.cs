/*
 * Builds XML request bodies for the remote API and starts or completes asynchronous reads of them
 * through RequestProcessorHelper. Each Begin method fills a template from LocalizedStrings with
 * XML-escaped values, wraps the result in a CDATA section and passes it to
 * RequestProcessorHelper.BeginRead; the caller later passes the returned IAsyncResult to EndRead
 * for an XmlDocument, or to Abort. Document reads first parse the filled template with Navigator
 * and drop the argument elements whose values are absent.
 */
namespace Ellavan.Common.DcLib.Ixdevo.ClApi
{
	using System;
	using System.Xml;
	using System.Xml.XPath;
	using System.Security;

	public class IxdevoClApiReader
	{
		protected readonly IxdevoConnectionSettings connSet;

		private int _docPageSize = 500;
		public int DocPageSize
		{
			get { return _docPageSize; }
			set { _docPageSize = value; }
		}

		private int _childDocPageSize = 500;
		public int ChildDocPageSize
		{
			get { return _childDocPageSize; }
			set { _childDocPageSize = value; }
		}

		public IxdevoClApiReader(IxdevoConnectionSettings connSet)
		{
			this.connSet = connSet;
		}

		private static string MakeCdata(string xml)
		{
			return "<![CDATA[" + xml + "]]>";
		}

		public IAsyncResult BeginReadTaxonomies(AsyncCallback cb, object state)
		{
			string xml = LocalizedStrings.GetTextFn();
			// ClCs leaves null and empty strings as they are, and string.Format renders a null
			// argument as an empty string.
			xml = MakeCdata(string.Format(xml, ClCs(connSet.AuditedSystemId)));
			return RequestProcessorHelper.BeginRead(xml, cb, state);
		}

		public IAsyncResult BeginReadSources(AsyncCallback cb, object state)
		{
			string xml = LocalizedStrings.GetTextFj();
			xml = MakeCdata(string.Format(xml, ClCs(connSet.AuditedSystemId)));
			return RequestProcessorHelper.BeginRead(xml, cb, state);
		}

		public IAsyncResult BeginReadSourceStats(AsyncCallback cb, object state)
		{
			string xml = LocalizedStrings.GetTextFm();
			xml = MakeCdata(string.Format(xml, ClCs(connSet.AuditedSystemId)));
			return RequestProcessorHelper.BeginRead(xml, cb, state);
		}

		public IAsyncResult BeginReadDocuments(DocumentFilter filter, string token, AsyncCallback cb, object state)
		{
			// A null SourceId formats as an empty string; the element holding it is removed below.
			string xml = string.Format(LocalizedStrings.GetTextFi(), ClCs(connSet.AuditedSystemId), DocPageSize, ClCs(filter.UrlStartPath), ClCs(token), filter.SourceId);

			if (string.IsNullOrEmpty(token))
			{
				// Requires the template's top element to have name="arguments" with a child named
				// pageToken; otherwise the indexer throws ArgumentOutOfRangeException. DeleteSelf
				// edits the shared document, so ToString on nav reflects the removal.
				Navigator nav = new Navigator(xml);
				nav["arguments"]["pageToken"].DeleteSelf();
				xml = nav.ToString();
			}

			if (string.IsNullOrEmpty(filter.UrlStartPath))
			{
				Navigator nav = new Navigator(xml);
				nav["arguments"]["filterDef"].DeleteSelf();
				xml = nav.ToString();
			}

			if (!filter.SourceId.HasValue)
			{
				Navigator nav = new Navigator(xml);
				nav["arguments"]["sourceIds"].DeleteSelf();
				xml = nav.ToString();
			}

			// CDATA is added only after pruning, because Navigator must parse the plain XML.
			return RequestProcessorHelper.BeginRead(MakeCdata(xml), cb, state);
		}

		public IAsyncResult BeginReadChildPages(int parentPageId, string token, AsyncCallback cb, object state)
		{
			string xml;
			// An empty token selects the template that has no token placeholder, so only two
			// format arguments are supplied.
			if (!string.IsNullOrEmpty(token))
				xml = string.Format(LocalizedStrings.GetTextFl(), parentPageId, ChildDocPageSize, ClCs(token));
			else
				xml = string.Format(LocalizedStrings.GetTextFk(), parentPageId, ChildDocPageSize);

			return RequestProcessorHelper.BeginRead(MakeCdata(xml), cb, state);
		}

		public IAsyncResult BeginReadContainerStats(int pageId, AsyncCallback cb, object state)
		{
			string xml = LocalizedStrings.GetTextFh();
			xml = MakeCdata(string.Format(xml, pageId, ClCs(connSet.AuditedSystemId)));
			return RequestProcessorHelper.BeginRead(xml, cb, state);
		}

		public static XmlDocument EndRead(IAsyncResult iar)
		{
			return RequestProcessorHelper.EndRead(iar);
		}

		public void Abort(IAsyncResult iar)
		{
			RequestProcessorHelper.Abort(iar);
		}

		/// <summary>
		/// Escapes XML markup characters so that values cannot break the template, e.g. "a&lt;b"
		/// becomes "a&amp;lt;b".
		/// </summary>
		private static string ClCs(string str)
		{
			if (string.IsNullOrEmpty(str))
				return str;
			return SecurityElement.Escape(str);
		}
	}
}
