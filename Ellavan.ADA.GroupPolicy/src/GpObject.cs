using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Ellavan.ADA.AuditDataModel;

namespace Ellavan.ADA.GroupPolicy
{
  /// <summary>
  /// Represents group policy object.
  /// </summary>
  public class GpObject : IObject, IXmlSerializable
  {
    /// <summary>
    /// Serializers are built once and shared, because constructing an XmlSerializer is costly.
    /// </summary>
    private static readonly XmlSerializer XmlStringSerializer = new XmlSerializer(typeof(string));

    /// <summary>
    /// The root name must match between Serialize and Deserialize; changing it breaks reading of
    /// XML already stored.
    /// </summary>
    private static readonly XmlSerializer XmlAttributeSerializer = new XmlSerializer(typeof(List<ObjectProperty>),
      new XmlRootAttribute("ArrayOfProperty"));
    private List<ObjectProperty> _arrayOfProperties = new List<ObjectProperty>();

    private Guid _objectGuid;

    private string _objectName;

    private string _objectPath;

    private string _objectType;

    private Guid _policyGuid;

    private string _policyName;

    private int _policyVersion;

    /// <summary>
    /// Gets or sets the GUID of the AD object.
    /// </summary>
    public Guid ObjectGuid
    {
      get
      {
        return _objectGuid;
      }
      set
      {
        _objectGuid = value;
      }
    }

    /// <summary>
    /// Gets or sets the name of the AD object.
    /// </summary>
    public string ObjectName
    {
      get
      {
        return _objectName;
      }
      set
      {
        _objectName = value;
      }
    }

    /// <summary>
    /// Gets or sets the distinguished name of the AD object.
    /// </summary>
    public string ObjectPath
    {
      get
      {
        return _objectPath;
      }
      set
      {
        _objectPath = value;
      }
    }

    /// <summary>
    /// Gets or sets the type of the AD object.
    /// </summary>
    public string ObjectType
    {
      get
      {
        return _objectType;
      }
      set
      {
        _objectType = value;
      }
    }

    /// <summary>
    /// Gets the collection of object's properties and values.
    /// </summary>
    public IList<ObjectProperty> Properties
    {
      get { return _arrayOfProperties; }
    }

    /// <summary>
    /// Gets or sets the GUID of the group policy object.
    /// </summary>
    public Guid PolicyGuid
    {
      get
      {
        return _policyGuid;
      }
      set
      {
        _policyGuid = value;
      }
    }

    /// <summary>
    /// Gets or sets the name of the group policy object.
    /// </summary>
    
    public string PolicyName
    {
      get
      {
        return _policyName;
      }
      set
      {
        _policyName = value;
      }
    }

    /// <summary>
    /// Gets or sets the version of the group policy object.
    /// </summary>
    public int PolicyVersion
    {
      get
      {
        return _policyVersion;
      }
      set
      {
        _policyVersion = value;
      }
    }

    public XmlSchema GetSchema()
    {
      return null;
    }

    /// <summary>
    /// Elements are read in a fixed order that must match WriteXml; any reordering, missing or
    /// extra element throws XmlException.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      // The wrapper element is consumed here, while WriteXml writes only its contents, so the
      // caller must write the Container element around it.
      reader.ReadStartElement("Container");

      PolicyName = reader.ReadElementString("Name"); //Name

      reader.ReadStartElement("Id");
      var id = reader.ReadContentAsString();
      // An Id that is not a valid GUID throws FormatException, and a non-numeric Version throws
      // from int.Parse.
      PolicyGuid = new Guid(id);
      reader.ReadEndElement(); //Id

      reader.ReadStartElement("Version");
      // int.Parse uses the current culture while ToString in WriteXml also does, so both sides
      // must run with compatible number formats.
      PolicyVersion = int.Parse(reader.ReadContentAsString());
      reader.ReadEndElement(); //Version

      reader.ReadStartElement("ObjectId");
      ObjectGuid = new Guid(reader.ReadContentAsString());
      reader.ReadEndElement(); //ObjectId

      ObjectName = reader.ReadElementString("ObjectName"); //ObjectName

      ObjectPath = reader.ReadElementString("ObjectPath"); //ObjectPath

      ObjectType = reader.ReadElementString("ObjectType"); //ObjectType

      // Replaces the whole property list; the deserialized list is read from the ArrayOfProperty
      // element that follows ObjectType.
      _arrayOfProperties = (List<ObjectProperty>)XmlAttributeSerializer.Deserialize(reader);

      reader.ReadEndElement(); //Container
    }

    /// <summary>
    /// A null string property produces an empty element, so null comes back as an empty string
    /// after a round trip.
    /// </summary>
    public void WriteXml(XmlWriter writer)
    {
      writer.WriteElementString("Name", PolicyName);
      writer.WriteElementString("Id", PolicyGuid.ToString());
      writer.WriteElementString("Version", PolicyVersion.ToString());
      writer.WriteElementString("ObjectId", ObjectGuid.ToString());
      writer.WriteElementString("ObjectName", ObjectName);
      writer.WriteElementString("ObjectPath", ObjectPath);
      writer.WriteElementString("ObjectType", ObjectType);

      XmlAttributeSerializer.Serialize(writer, _arrayOfProperties);
    }
  }
}
