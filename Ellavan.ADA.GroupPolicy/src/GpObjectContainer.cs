/*
 * Holds four lists of group policy objects and converts them to and from XML as one element with a
 * named section per list. Reading and writing pass each list to a shared generic helper and visit
 * the sections in the same order (Details, GroupPolicyLinks, Security, Policy), so a reader
 * expects the sections in the order the writer emitted them.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.GroupPolicy
{
	public class GpObjectContainer: IXmlSerializable
	{
		private List<GpObject> m_GroupPolicyLinks = new List<GpObject>();
		private List<GpObject> m_Policy = new List<GpObject>();
		private List<GpObject> m_Security = new List<GpObject>();
		private List<GpObject> m_Details = new List<GpObject>();

		public IList<GpObject> GroupPolicyLinks => m_GroupPolicyLinks;
		public IList<GpObject> Policy => m_Policy;
		public IList<GpObject> Security => m_Security;
		public IList<GpObject> Details => m_Details;

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// The flag is taken before Read moves past the start tag. A self-closing container
			// element has no sections, so all four lists stay as they were.
			bool isEmptyElement = reader.IsEmptyElement;
			reader.Read();
			if (isEmptyElement)
			{
				return;
			}
			// Results are appended, so reading into a container that already holds objects keeps
			// the old entries.
			m_Details.AddRange(GenericCollectionSerializeHelper<GpObject>.ReadXml(reader, "Details"));
			m_GroupPolicyLinks.AddRange(GenericCollectionSerializeHelper<GpObject>.ReadXml(reader, "GroupPolicyLinks"));
			m_Security.AddRange(GenericCollectionSerializeHelper<GpObject>.ReadXml(reader, "Security"));
			m_Policy.AddRange(GenericCollectionSerializeHelper<GpObject>.ReadXml(reader, "Policy"));
		}

		public void WriteXml(XmlWriter writer)
		{
			GenericCollectionSerializeHelper<GpObject>.WriteXml(writer, m_Details, "Details");
			GenericCollectionSerializeHelper<GpObject>.WriteXml(writer, m_GroupPolicyLinks, "GroupPolicyLinks");
			GenericCollectionSerializeHelper<GpObject>.WriteXml(writer, m_Security, "Security");
			GenericCollectionSerializeHelper<GpObject>.WriteXml(writer, m_Policy, "Policy");
		}

		/// <summary>
		/// Writes the same four sections in the same order, but each one through a new
		/// XmlSerializer built for the list's runtime type.
		/// </summary>
		public void WriteXmlOld(XmlWriter writer)
		{
			WriteXml(writer, m_Details, "Details");
			WriteXml(writer, m_GroupPolicyLinks, "GroupPolicyLinks");
			WriteXml(writer, m_Security, "Security");
			WriteXml(writer, m_Policy, "Policy");
		}

		private void WriteXml(XmlWriter writer, object collection, string collectionName)
		{
			// The root attribute puts each list under an element named for its section instead of
			// the serializer's default root name.
			XmlSerializer currXmlSerializer = new XmlSerializer(collection.GetType(), new XmlRootAttribute(collectionName));
			currXmlSerializer.Serialize(writer, collection);
		}

		#endregion
	}
}
