/*
 * Holds Group Policy changes split into four lists (link, policy, security and detail) and reads
 * and writes them as XML through IXmlSerializable. The lists are created with the object and
 * exposed as live IList views, so callers add to them directly. WriteXml and ReadXml handle the
 * four lists in one fixed element order, which lets the forward-only reader put each element group
 * back into its own list.
 */
namespace Ellavan.ADA.GroupPolicy
{
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System.Xml;
    using System.Collections.Generic;
    using Ellavan.Common.Services;
    using Ellavan.ADA.Common.Utils;
    using Ellavan.ADA.Common;

    /// <summary>
    /// This class is a container for Group Policy changes. The data can 
    /// be serialized and deserialized using the GroupPolicyChangeContainerSerializer.
    /// </summary>
    public class GroupPolicyChangeContainer : IXmlSerializable, ICloneable<GroupPolicyChangeContainer>
    {
        private List<GpChange> linkChanges = new List<GpChange>();
        private List<GpChange> policyChanges = new List<GpChange>();
        private List<GpChange> securityChanges = new List<GpChange>();
        private List<GpChange> detailChanges = new List<GpChange>();

        /// <summary>
        /// Constructor
        /// </summary>
        public GroupPolicyChangeContainer()
        {
        }

        /// <summary>
        /// Get Link changes
        /// </summary>
        public IList<GpChange> Links
        {
            get
            {
                return this.linkChanges;
            }
        }

        /// <summary>
        /// Get Policy changes
        /// </summary>
        public IList<GpChange> Policy
        {
            get
            {
                return this.policyChanges;
            }
        }

        /// <summary>
        /// Get Security changes
        /// </summary>
        public IList<GpChange> Security
        {
            get
            {
                return this.securityChanges;
            }
        }

        /// <summary>
        /// Properties changes
        /// </summary>
        public IList<GpChange> Details
        {
            get
            {
                return this.detailChanges;
            }
        }

        /// <summary>
        /// Returning null is what IXmlSerializable expects when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserialize this object from XML
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            // The empty flag must be read before Read moves past the start element; for an empty
            // element all four lists stay as they were.
            bool isEmptyElement = reader.IsEmptyElement;
            reader.Read();

            if (isEmptyElement)
            {
                return;
            }

            // Groups are read in the same order WriteXml writes them (change, linkChange,
            // securityChange, policyChange). Changing the order on either side would leave groups
            // unread or put them in the wrong list. Entries are appended to the current contents
            // rather than replacing them.
            this.detailChanges.AddRange(GenericCollectionSerializeHelper<GpChange>.ReadXml(reader, "change"));
            this.linkChanges.AddRange(GenericCollectionSerializeHelper<GpChange>.ReadXml(reader, "linkChange")); 
            this.securityChanges.AddRange(GenericCollectionSerializeHelper<GpChange>.ReadXml(reader, "securityChange"));
            this.policyChanges.AddRange(GenericCollectionSerializeHelper<GpChange>.ReadXml(reader, "policyChange"));  
        }

        /// <summary>
        /// Writes item to xml
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            GenericCollectionSerializeHelper<GpChange>.WriteXml(writer, this.detailChanges, "change");
            GenericCollectionSerializeHelper<GpChange>.WriteXml(writer, this.linkChanges, "linkChange");
            GenericCollectionSerializeHelper<GpChange>.WriteXml(writer, this.securityChanges, "securityChange");
            GenericCollectionSerializeHelper<GpChange>.WriteXml(writer, this.policyChanges, "policyChange");
        }

        /// <summary>
        /// Creates clone of object
        /// </summary>
        /// <returns></returns>
        public GroupPolicyChangeContainer Clone()
        {
            // The clone gets new lists filled with the same entries, so adding to or removing from
            // one container's lists does not affect the other.
            var ret = new GroupPolicyChangeContainer();

            ret.Details.AddRange(Details);
            ret.Links.AddRange(Links);
            ret.Security.AddRange(Security);
            ret.Policy.AddRange(Policy);

            return ret;
        }
    }
}
