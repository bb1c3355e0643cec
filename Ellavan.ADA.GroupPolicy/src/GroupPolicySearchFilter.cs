/*
 * Holds a path and setting pair used as a group policy search filter and gives it a custom XML
 * form of two child elements, Path then Setting, which ReadXml expects back in that same fixed
 * order.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Ellavan.ADA.GroupPolicy
{
    [Serializable]
    public class GroupPolicySearchFilter: IXmlSerializable
    {
		private string path;
        private string setting;

        public string Path
		{
			get { return path; }
			set { path = value; }
		}
        public string Setting
        {
            get { return setting; }
            set { setting = value; }
        }

        #region IXmlSerializable members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The flag must be captured before Read moves past the start tag; an empty element
            // leaves both properties unchanged.
            bool isEmptyElement = reader.IsEmptyElement;
            // Read the start tag.
            reader.Read();         
            if (isEmptyElement)    // Empty element; no more data to read.
                return;
            // Read the child element.
            Path = reader.ReadElementString("Path");
            Setting = reader.ReadElementString("Setting");
            // Read the end tag.
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("Path", Path);
            writer.WriteElementString("Setting", Setting);
        }
        #endregion
    }
}
