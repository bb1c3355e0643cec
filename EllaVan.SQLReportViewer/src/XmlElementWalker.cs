/*
 * Runs a callback on every element that has one fixed looked-up tag name, in document order;
 * ReportDocument.ForEachNode passes its calls here.
 */
using System;
using System.Xml;
using System.Xml.XPath;

internal static class XmlElementWalker
{
    private static readonly string _TagName = StringDecoder.LookupString(-310043925);

    public static void ForEachElement(XmlDocument document, Action<XmlNode> action)
    {
        InvokeForElements(document, action);
    }

    private static void InvokeForElements(XmlDocument document, Action<XmlNode> action)
    {
        XmlNodeList nodes = document.GetElementsByTagName(_TagName);
        // GetElementsByTagName returns a live list, so elements with this tag that the action adds
        // or removes change what the loop visits.
        if (nodes.Count > 0)
        {
            foreach (XmlNode node in nodes)
            {
                action(node);
            }
        }
    }
}
