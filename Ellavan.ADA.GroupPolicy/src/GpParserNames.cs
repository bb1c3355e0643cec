/*
 * Holds the name lists a group policy parser consults, plus a map from special property names to
 * file names. One shared instance is loaded lazily from an XML file under the install path and
 * kept in a static field, and CreateDefault builds the same shape in code. The XML form is three
 * list elements of string items, then a SpecialProps element of Pair entries, each holding a key
 * string followed by a value string. ReadXml expects these elements in exactly the order WriteXml
 * produces them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Resources;

namespace Ellavan.ADA.GroupPolicy
{
	public class GpParserNames: IXmlSerializable
	{

		/// <summary>
		/// These fields stay null until a getter or ReadXml first touches them, and each getter
		/// creates an empty list on demand.
		/// </summary>
		private List<string> m_PolicyGuids;
		private List<string> m_ObjectNames;
		private List<string> m_EmptyTableValues;
		private List<string> m_AdministrativeTemplates;

		public IList<string> PolicyGuids
		{
			get
			{
				if (m_PolicyGuids == null) { m_PolicyGuids = new List<string>(); }
				return m_PolicyGuids;
			}
		}

		public IList<string> ObjectNames
		{
			get
			{
				if (m_ObjectNames == null) { m_ObjectNames = new List<string>(); }
				return m_ObjectNames;
			}
		}

		public IList<string> EmptyTableValues
		{
			get
			{
				if (m_EmptyTableValues == null) { m_EmptyTableValues = new List<string>(); }
				return m_EmptyTableValues;
			}
		}

		public IList<string> AdministrativeTemplates
		{
			get
			{
				if (m_AdministrativeTemplates == null) { m_AdministrativeTemplates = new List<string>();}
				return m_AdministrativeTemplates;
			}
		}

		private Dictionary<string, string> m_SpecialProps;
		public IDictionary<string, string> SpecialProps
		{
			get
			{
				if (m_SpecialProps == null) { m_SpecialProps = new Dictionary<string,string>(); }
				return m_SpecialProps;
			}
		}

		/// <summary>
		/// Cached on first successful load and then reused for the life of the process; the file is
		/// not read again.
		/// </summary>
		// The first cells of the two rows an audit setting's change is reported in (old, then new
		// value; before, then after the changes): hidden in the product, each holds its own name.
		public string AuditOld
		{
			get { return "AuditOld"; }
		}

		public string AuditNew
		{
			get { return "AuditNew"; }
		}

		public string AuditBeforeChanges
		{
			get { return "AuditBeforeChanges"; }
		}

		public string AuditAfterChanges
		{
			get { return "AuditAfterChanges"; }
		}

		static GpParserNames m_Instanse = null;

		public static GpParserNames Instanse()
		{
			if (m_Instanse == null)
			{
				// The path joins the registry install path, then a subfolder and a file name taken
				// from resources. If opening or deserializing throws, the field stays null, so the
				// next call tries the file again.
				string fileName = Path.Combine(Path.Combine(Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.InstallPath, UntranslatableRes.GPOExec), UntranslatableRes.GpParserNamesFile);
				XmlSerializer serializer = new XmlSerializer(typeof(GpParserNames));
				using (System.IO.Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					m_Instanse = (GpParserNames)serializer.Deserialize(stream);
				}
			}
			return m_Instanse;
		}

		/// <summary>
		/// Builds an instance without reading any file: one policy GUID, three object names, "[]"
		/// as the only empty-table value, four template field names, and two special properties
		/// mapped to XML file names.
		/// </summary>
		public static GpParserNames CreateDefault()
		{
			GpParserNames result = new GpParserNames();
			result.PolicyGuids.Add("31B2F340-016D-11D2-945F-00C04FB984F9");
			result.ObjectNames.AddRange(new List<string>() { "{8FC0B734-A0E1-11D1-A7D3-0000F87571E3}",
				"{F9C5B594-A17F-11D1-A822-00C04FB987F3}",
				"Policy" });
			result.EmptyTableValues.Add("[]");
			result.AdministrativeTemplates.AddRange(new List<string>() { "DataSource", "Comment", "SupportedOn", "VersionNumber" });
			//special parsers
			result.SpecialProps["RegistrySettings"] = "gp_registry.xml";
			result.SpecialProps["{A3CCFC41-DFDB-43a5-8D26-0FE8B954DA51}"] = "drive_maps.xml";
			return result;
		}

		private void SaveConfig(string fileName)
		{
			// Replaces the shared instance before writing, so later Instanse calls return these
			// defaults without reading the file. FileMode.Create overwrites an existing file.
			m_Instanse = CreateDefault();
			XmlSerializer serializer = new XmlSerializer(typeof(GpParserNames));
			using (System.IO.Stream stream = new FileStream(fileName, FileMode.Create))
			{
				serializer.Serialize(stream, m_Instanse);
			}
		}
		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{


			// This flag is captured before Read advances past the start tag. An empty root element
			// leaves every list and the map untouched.
			bool isEmptyElement = reader.IsEmptyElement;
			reader.Read();

			if (isEmptyElement)
			{
				return;
			}

			DeserializeListOfStringsFromXml(reader, ref m_PolicyGuids, "PolicyGuids");
			DeserializeListOfStringsFromXml(reader, ref m_ObjectNames, "ObjectNames");
			DeserializeListOfStringsFromXml(reader, ref m_EmptyTableValues, "EmptyTableValues");

			// read dictionary
			reader.ReadStartElement("SpecialProps");
			// Each pass reads one Pair, key first and then value. A pair whose key comes back null
			// is skipped, and a repeated key keeps the later value. MoveToContent skips whitespace
			// so that the loop condition can see the closing SpecialProps tag.
			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				reader.ReadStartElement(m_SpecialPropsGroupName);
				string name = (string)m_ValueSerializer.Deserialize(reader);
				string value = (string)m_ValueSerializer.Deserialize(reader);
				if (name != null)
				{
					SpecialProps[name] = value;
				}
				reader.ReadEndElement();
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		private void DeserializeListOfStringsFromXml(System.Xml.XmlReader reader, ref List<string> collection, string collectionName)
		{
			// The list is created through the ref parameter, so the field is set even when the XML
			// list is empty.
			if (collection == null)
			{
				collection = new List<string>();
			}
			reader.MoveToContent();
			bool isEmptyList = reader.IsEmptyElement;
			reader.ReadStartElement(collectionName);
			if (isEmptyList)
			{
				return;
			}
			// Reads string elements until the closing list tag; an empty list element written by
			// WriteXml is self-closing and has no separate end tag.
			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				// Items are appended in document order, so any entries already in the list are
				// kept.
				string value = (string)m_ValueSerializer.Deserialize(reader);
				collection.Add(value);
				reader.MoveToContent();
			}
			reader.ReadEndElement();
		}

		static readonly XmlSerializer m_ValueSerializer = new XmlSerializer(typeof(string));
		static readonly string m_SpecialPropsGroupName = "Pair";

		public void WriteXml(System.Xml.XmlWriter writer)
		{
			//write lists
			WriteXml(writer, m_PolicyGuids, "PolicyGuids");
			WriteXml(writer, m_ObjectNames, "ObjectNames");
			WriteXml(writer, m_EmptyTableValues, "EmptyTableValues");
			
			writer.WriteStartElement("SpecialProps");
			// Each Pair holds the key string followed by its value, the same order ReadXml reads
			// them in.
			foreach (string key in m_SpecialProps.Keys)
			{
				writer.WriteStartElement(m_SpecialPropsGroupName);
				m_ValueSerializer.Serialize(writer, key);
				string val = m_SpecialProps[key];
				m_ValueSerializer.Serialize(writer, val);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Each string is wrapped in its own serializer element inside one element named for the
		/// list. An empty list produces that element with no children.
		/// </summary>
		protected void WriteXml(System.Xml.XmlWriter writer, List<string> collection, string collectionName)
		{
			writer.WriteStartElement(collectionName);
			foreach (string value in collection)
			{
				m_ValueSerializer.Serialize(writer, value);
			}
			writer.WriteEndElement();
		}

		#endregion
	}
}
