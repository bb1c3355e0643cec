/*
 * Turns catalog XML into documents and container statistics for the generic REST service base.
 * Each entity under domains/entities becomes a classified document built from its url, ids,
 * timestamp and attachment ids. The domain_stat node, when present and well formed, becomes
 * container details; otherwise the details are null. The incoming TaxCount is kept either way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.Common.DcLib.Ixdevo.RestApi;
using Ellavan.SQLA.DcLib.Core;

namespace Ellavan.SQLA.DcLib.Ixdevo
{
	public class IxdevoRestApiService2 : IxdevoRestApiService2<Document, ContainerStat<ContainerDetails>>
	{
		public IxdevoRestApiService2(IxdevoConnection conn, Ellavan.Common.SitLib.Utils.ILog trace) : base(conn, trace)
		{
		}

		protected override ICollection<ClassifiedDocument<Document>> ConvertDocuments(XmlDocument xd)
		{
			string u = null;

			var docs = new List<ClassifiedDocument<Document>>();
			var nodes = xd["AIDD-CATALOG-DOC"]["domains"]["entities"].ChildNodes;
			foreach (XmlNode node in nodes)
			{
				// A missing element or unparseable value throws out of this method, since nothing
				// here catches it.
				var currUrl = node["url"].InnerText;
				u = currUrl;
				var srcId = int.Parse(node["domain_id"].InnerText);
				var tblId = int.Parse(node["entity_id"].InnerText);
				var tblTimeStampStr = node["entity_timestamp"].InnerText;
				// Timestamps without a zone are read as UTC.
				var tblTimeStamp = DateTime.Parse(tblTimeStampStr, null, DateTimeStyles.AssumeUniversal);

				var taxCategories = new Dictionary<int, Taxonomy>();
				var taxCategs = node["attachments"].ChildNodes;
				foreach (XmlNode taxCategNode in taxCategs)
				{
					var id = int.Parse(taxCategNode["attachment_id"].InnerText);
					// Repeated attachment ids are kept once: ids 3, 5, 3 give two taxonomies, both
					// with null names.
					if (!taxCategories.ContainsKey(id))
						taxCategories.Add(id, new Taxonomy(null, id));
				}

				// now construct object:
				var cd = new Document(srcId, u, tblId, null, null);
				var doc = new ClassifiedDocument<Document>(cd, taxCategories.Values, tblTimeStamp);
				docs.Add(doc);
			}
			return docs;
		}

		protected override ContainerStat<ContainerDetails> ConvertContainerStats(XmlDocument xd, ContainerStat cs)
		{
			var dbNode = xd["AIDD-CATALOG-DOC"]["domains"]["domain_stat"];
			ContainerDetails cdetails = null;
			if (dbNode != null)
			{
				if (dbNode.HasChildNodes)
				{
					try
					{
						// A missing child or a bad number, such as domain_size_in_kbytes "abc", is
						// caught below and logged with the node's XML, and the details stay null.
						cdetails = new ContainerDetails(
							dbNode["instance_name"].InnerText,
							dbNode["domain_name"].InnerText, int.Parse(dbNode["domain_size_in_kbytes"].InnerText),
							dbNode["server_name"].InnerText, int.Parse(dbNode["num_of_permissions"].InnerText),
							dbNode["user_name"].InnerText, int.Parse(dbNode["num_of_exceptions"].InnerText)
						);
					}
					catch (Exception ex)
					{
						trace?.Warn($"Failed to read db stat: {ex}{Environment.NewLine}XML:{dbNode.OuterXml}");
					}
				}
			}
			return new ContainerStat<ContainerDetails>(cdetails, cs.TaxCount);
		}
	}
}
