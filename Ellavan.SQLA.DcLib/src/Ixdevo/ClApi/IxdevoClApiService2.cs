/*
 * Converts Ixdevo XML documents into typed results through two overrides of the base service.
 * ConvertDocuments walks the document nodes under the docs root and builds one classified document
 * per node, with its distinct taxonomy nodes and creation time. ConvertContainerStats reads the
 * container detail node into ContainerDetails and pairs it with the taxonomy count from the given
 * stat. If reading or parsing any detail field throws, it logs a warning and keeps the details
 * null.
 */
using Ellavan.Common.DcLib;
using Ellavan.Common.DcLib.Ixdevo;
using Ellavan.Common.DcLib.Ixdevo.ClApi;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Ellavan.SQLA.DcLib.Ixdevo.ClApi
{
  public class IxdevoClApiService2 : Ellavan.Common.DcLib.Ixdevo.ClApi.IxdevoClApiService2<Document, ContainerStat<ContainerDetails>>
  {
    public IxdevoClApiService2(IxdevoConnection conn, Ellavan.Common.SitLib.Utils.ILog trace) : base(conn, trace)
    {
    }

    #region Protected methods

    protected override ICollection<ClassifiedDocument<Document>> ConvertDocuments(XmlDocument xd)
    {
      string url;
      Dictionary<int, Taxonomy> taxs;
      int taxId;

      List<ClassifiedDocument<Document>> res = new List<ClassifiedDocument<Document>>();

      foreach (Navigator doc in new Navigator(xd.SelectSingleNode(Constants.Ixdevo.NodeDocs))[Constants.Ixdevo.NodeGdr][Constants.Ixdevo.NodeDcs][Constants.Ixdevo.NodeDoc])
      {
        url = doc[Constants.Ixdevo.AttrDocUrl].Value;
        int dbId = int.Parse(doc[Constants.Ixdevo.AttrDbId].Value);
        int old = int.Parse(doc[Constants.Ixdevo.AttrDocOldId].Value);
        // AssumeUniversal treats a timestamp that has no offset as UTC, and the parsed value is
        // returned in local time.
        DateTime created = DateTime.Parse(doc[Constants.Ixdevo.NodeCreated].Value, null, DateTimeStyles.AssumeUniversal);
        taxs = new Dictionary<int, Taxonomy>();
        foreach (Navigator node in doc[Constants.Ixdevo.NodeTaxNodes])
        {
          taxId = int.Parse(node[Constants.Ixdevo.AttrTaxNodeId].Value);
          // A taxonomy id that repeats within one document is kept once, with the name from its
          // first occurrence.
          if (!taxs.ContainsKey(taxId))
            taxs.Add(taxId, new Taxonomy(node[Constants.Ixdevo.AttrTaxName].Value, taxId));
        }
        res.Add(
          new ClassifiedDocument<Document>(new Document(dbId, url, old, null, null), taxs.Values, created));
      }
      
      return res;
    }

    protected override ContainerStat<ContainerDetails> ConvertContainerStats(XmlDocument xd, ContainerStat cs)
    {
      Navigator n = new Navigator(xd.SelectSingleNode(Constants.Ixdevo.NodeDocs));
      n = n[Constants.Ixdevo.NodeGdr][Constants.Ixdevo.NodeDcs][Constants.Ixdevo.NodeDetail].GetChild(Constants.Ixdevo.NdeDbDetails);
      ContainerDetails details = null;
      // The cast to object makes this a plain reference null check that ignores any == overload on
      // Navigator.
      if ((object)n != null)
      {
        // A details node with no children leaves details null and skips the field reads and their
        // warning.
        if (n.HasChildren)
        {
          try
          {
            details = new ContainerDetails(
                n[Constants.Ixdevo.AttrTag].Value,
                n[Constants.Ixdevo.NodeUrl].Value,
                int.Parse(n[Constants.Ixdevo.NodeSiteViewsCount].Value),
                n[Constants.Ixdevo.NodeSiteDetails].Value,
                int.Parse(n[Constants.Ixdevo.NodeWebViewsCount].Value),
                n[Constants.Ixdevo.NodeWebDetails].Value,
                int.Parse(n[Constants.Ixdevo.NodeItemViewsCount].Value)
              );
          }
          catch (Exception ex)
          {
            // The warning text holds both the exception and the node that failed to convert.
            trace?.Warn(string.Format(Constants.Ixdevo.DbaDetailsMissed, ex, n));
          }
        }
      }
      return
        new ContainerStat<ContainerDetails>(details, cs.TaxCount);
    }

    #endregion
  }
}
