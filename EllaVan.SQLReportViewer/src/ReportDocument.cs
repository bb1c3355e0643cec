/*
 * Wraps a report definition file loaded as XML for reading, editing and saving back to the same
 * file. The constructor loads from the report's SourcePath with XmlResolver set to null, so
 * external resources are not resolved during the load. Value access goes through XmlNodeHelper and
 * element iteration through XmlElementWalker. Edits stay in memory until Save overwrites
 * SourcePath.
 */
using System;
using System.IO;
using System.Xml;
using EllaVan.SQLReportViewer;

internal sealed class ReportDocument
{
    private Report _Report;
    private XmlDocument _Document;
    private readonly string _NameTag = StringDecoder.LookupString(-310048270);

    public ReportDocument(Report report)
    {
        _Report = report;
        _Document = new XmlDocument();
        _Document.XmlResolver = null;
        // FileShare.Read lets other readers open the file during the load. The stream is closed
        // before the constructor returns, so Save can later write to the same path.
        using (FileStream stream = File.Open(report.SourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            _Document.Load(stream);
        }
    }

    public string GetReportName()
    {
        XmlNodeList nodes = _Document.GetElementsByTagName(_NameTag);
        // Only the first element with the name tag counts. Item(0) returns null for an empty list,
        // and that case gives an empty name.
        XmlNode node = nodes.Item(0);
        if (node == null)
        {
            return string.Empty;
        }
        return node.InnerText;
    }

    public ReportType GetReportType()
    {
        return DetectReportType();
    }

    public string GetXmlValue(string name)
    {
        return XmlNodeHelper.GetElementValue(_Document, name);
    }

    public void SetXmlValue(string name, string value)
    {
        XmlNodeHelper.SetElementValue(_Document, name, value);
    }

    public void ForEachNode(Action<XmlNode> action)
    {
        XmlElementWalker.ForEachElement(_Document, action);
    }

    public void Save()
    {
        _Document.Save(_Report.SourcePath);
    }

    private ReportType DetectReportType()
    {
        // The checks run in a fixed order. The default is Report, and matching element text makes
        // it Snapshot. Any element whose tag is "Chart" then overrides this to Chart, so a
        // document that matches both is reported as Chart.
        ReportType type = ReportType.Report;

        XmlNodeList nodes = _Document.GetElementsByTagName(StringDecoder.LookupString(-310048284));
        if (nodes != null && nodes.Count > 0)
        {
            foreach (XmlNode node in nodes)
            {
                // Contains is a case-sensitive ordinal substring test on the element's whole inner
                // text, which includes the text of its descendants.
                if (node.InnerText.Contains(StringDecoder.LookupString(-310048298)))
                {
                    type = ReportType.Snapshot;
                    break;
                }
            }
        }

        XmlNodeList chartNodes = _Document.GetElementsByTagName(ReportType.Chart.ToString());
        if (chartNodes != null && chartNodes.Count > 0)
        {
            type = ReportType.Chart;
        }
        return type;
    }
}
