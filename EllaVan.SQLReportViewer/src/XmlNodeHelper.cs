/*
 * Reads and writes the state text of one entry in an audit XML document. GetReportNode takes the
 * first element with the audit tag name. Under it, it finds the first child whose type element
 * matches the given name, ignoring case under the current culture. The get and set methods then
 * work on that child's state element.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;

internal static class XmlNodeHelper
{
    private static readonly string AUDIT_XML_PATH = StringDecoder.LookupString(-310048059);

    private static readonly string AUDIT_XML_TAG_TYPE = StringDecoder.LookupString(-310029001);

    private static readonly string AUDIT_XML_TAG_STATE = StringDecoder.LookupString(-310048468);

    #region XmlHelperFunctions

    public static string GetElementValue(XmlDocument xmlDoc, string reportName)
    {
        XmlNode node = GetReportNode(xmlDoc, reportName);

        // A missing audit node, matching entry or state element yields an empty string rather than
        // an exception.
        if (node == null)
            return string.Empty;

        XmlElement elem = node[AUDIT_XML_TAG_STATE];

        if (elem == null)
            return string.Empty;

        return elem.InnerText;
    }

    public static void SetElementValue(XmlDocument xmlDoc, string reportName, string state)
    {
        XmlNode node = GetReportNode(xmlDoc, reportName);

        // Setting is skipped silently in the same cases, so this method never creates an element.
        if (node == null)
            return;

        XmlElement elem = node[AUDIT_XML_TAG_STATE];

        if (elem == null)
            return;

        elem.InnerText = state;
    }

    private static bool IsReportNode(XmlNode node, string reportName)
    {
        XmlElement elem = node[AUDIT_XML_TAG_TYPE];

        if (elem == null)
            return false;

        return elem.InnerText.Equals(reportName, StringComparison.CurrentCultureIgnoreCase);
    }

    private static IEnumerable<XmlNode> EnumerateNodes(XmlNodeList nodeList)
    {
        foreach(XmlNode node in nodeList)
            yield return node;
    }

    private static XmlNode GetReportNode(XmlDocument xmlDoc, string reportName)
    {
        XmlNode parentNode = GetAuditXmlNode(xmlDoc);

        if (parentNode == null)
            return null;

        List<XmlNode> nodeList = new List<XmlNode>(EnumerateNodes(parentNode.ChildNodes));
        
        return nodeList.Find(delegate(XmlNode node)
                                   {
                                       return IsReportNode(node, reportName);
                                   });
    }

    private static XmlNode GetAuditXmlNode(XmlDocument xmlDoc)
    {
        // XmlNodeList's indexer returns null when no element has the tag, and GetReportNode checks
        // for that null.
        return xmlDoc.GetElementsByTagName(AUDIT_XML_PATH)[0];
    }

    #endregion XmlHelperFunctions
}
