/*
 * Holds the plain data records for data classification: database connection settings, classes,
 * data sources, classified objects, cached paths, scan status, versions and configuration. Several
 * classes carry XmlSerializer attributes that set their element names, so their XML layout follows
 * those names rather than the property names. The data source and version records keep their
 * values as text and add ignored typed properties that convert that text on every read and write.
 * Constructors fill nested objects and lists so that a new instance never starts with those
 * members null.
 */
using System;
using System.Xml.Serialization;
using Ellavan.CommonAPI.Common;

namespace Ellavan.DataClassification
{
    /// <summary>
    /// Connection parameters for a SQL Server database, written to XML under the element names
    /// given on each property.
    /// </summary>
    public class Connection
    {
        private string sqlServer;

        [XmlElement(ElementName = "SqlServer")]
        public string SqlServer
        {
            get { return sqlServer; }
            set { sqlServer = value; }
        }

        private string databaseName;

        [XmlElement(ElementName = "DatabaseName")]
        public string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value; }
        }

        private bool integratedSecurity;

        [XmlElement(ElementName = "IntegratedSecurity")]
        public bool IntegratedSecurity
        {
            get { return integratedSecurity; }
            set { integratedSecurity = value; }
        }

        private string userID;

        [XmlElement(ElementName = "UserID")]
        public string UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        private string password;

        /// <summary>
        /// XmlIgnore leaves the password out of serialized XML, so after a round trip through
        /// XmlSerializer this property is null and must be set again by the caller.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>
        /// An int field, so it reads as 0 when the XML has no ConnectTimeout element.
        /// </summary>
        private int connectTimeout;

        [XmlElement(ElementName = "ConnectTimeout")]
        public int ConnectTimeout
        {
            get { return connectTimeout; }
            set { connectTimeout = value; }
        }
    }
    /// <summary>
    /// Has no XML attributes, so if serialized its elements take the property names ClassId and
    /// Name.
    /// </summary>
    public class DataClassificationClass
    {
        private int classId;

        public int ClassId
        {
            get { return classId; }
            set { classId = value; }
        }

        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
    public class DataClassificationDataSource
    {
        private string path;
        [XmlElement(ElementName = "Path")]
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Holds the timestamp as text in UTC; only this text is serialized, and the DateTime
        /// property below is a view over it.
        /// </summary>
        private string classifyDateTime;
        [XmlElement(ElementName = "ClassifyDateTime")]
        public string ClassifyDateTimeText
        {
            get { return classifyDateTime; }
            set { classifyDateTime = value; }
        }

        /// <summary>
        /// Ignored by XmlSerializer because the value is already stored through
        /// ClassifyDateTimeText.
        /// </summary>
        [XmlIgnore]
        public DateTime ClassifyDateTime
        {
            // Parses the stored text again on each read and converts it to local time. For
            // example, with a UTC+2 clock, stored text for 08:00 UTC reads back as 10:00 local.
            get { return IsoDateTimeParser.Parse(this.ClassifyDateTimeText, IsoDateTimeParser.IsoFormatType.Default).ToLocalTime(); }
            // Converts to UTC before formatting, so the stored text is always UTC. A DateTime of
            // Unspecified kind is treated as local by ToUniversalTime.
            set { this.ClassifyDateTimeText = IsoDateTimeParser.ToString(value.ToUniversalTime(), IsoDateTimeParser.IsoFormatType.Default); }
        }
    }
    /// <summary>
    /// One discovered item, with its page links, its state and the ids of the classes assigned to
    /// it.
    /// </summary>
    public class DataClassificationObject
    {
        private long index;
        private int pageId;
        private int parentPageId;
        private int sourcePageId;
        private string pageUrl;
        private int status;
        /// <summary>
        /// Unlike DataClassificationDataSource, this keeps a plain DateTime with no text form or
        /// time zone conversion.
        /// </summary>
        private DateTime classifyDateTime;
        private DataObjectType type;
        private System.Collections.Generic.List<int> classifications;
        private DataDiscoveryObjectUploadStatus uploadStatus;
        private int indentLevel;
        private int monitoringPlanId;
        private int itemId;
        private int rawType;
        /// <summary>
        /// Sets defaults so a new object starts marked ToDelete and with an empty class list.
        /// </summary>
        public DataClassificationObject()
        {
            this.UploadStatus = DataDiscoveryObjectUploadStatus.ToDelete;
            // An empty list lets callers Add ids at once, but the setter below can still replace
            // it with null.
            this.Classifications = new System.Collections.Generic.List<int>();
        }

        public long Index
        {
            get { return index; }
            set { index = value; }
        }

        public int PageId
        {
            get { return pageId; }
            set { pageId = value; }
        }

        public int ParentPageId
        {
            get { return parentPageId; }
            set { parentPageId = value; }
        }

        public int SourcePageId
        {
            get { return sourcePageId; }
            set { sourcePageId = value; }
        }

        public string PageUrl
        {
            get { return pageUrl; }
            set { pageUrl = value; }
        }

        public int Status
        {
            get { return status; }
            set { status = value; }
        }

        public DateTime ClassifyDateTime
        {
            get { return classifyDateTime; }
            set { classifyDateTime = value; }
        }

        public DataObjectType Type
        {
            get { return type; }
            set { type = value; }
        }

        public System.Collections.Generic.List<int> Classifications
        {
            get { return classifications; }
            set { classifications = value; }
        }

        public DataDiscoveryObjectUploadStatus UploadStatus
        {
            get { return uploadStatus; }
            set { uploadStatus = value; }
        }

        public int IndentLevel
        {
            get { return indentLevel; }
            set { indentLevel = value; }
        }

        public int MonitoringPlanId
        {
            get { return monitoringPlanId; }
            set { monitoringPlanId = value; }
        }

        public int ItemId
        {
            get { return itemId; }
            set { itemId = value; }
        }

        public int RawType
        {
            get { return rawType; }
            set { rawType = value; }
        }
    }
    /// <summary>
    /// Keeps a subset of the object fields (path, types and page ids), so a path can be linked to
    /// its page and parent page.
    /// </summary>
    public class DataClassificationPathCache
    {
        private string path;

        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        private DataObjectType type;

        public DataObjectType Type
        {
            get { return type; }
            set { type = value; }
        }

        private int rawType;

        public int RawType
        {
            get { return rawType; }
            set { rawType = value; }
        }

        private int pageId;

        public int PageId
        {
            get { return pageId; }
            set { pageId = value; }
        }

        private int parentPageId;

        public int ParentPageId
        {
            get { return parentPageId; }
            set { parentPageId = value; }
        }
    }
    public class DataClassificationSettings
    {
        private Connection connection;

        [XmlElement(ElementName = "Connection")]
        public Connection Connection
        {
            get { return connection; }
            set { connection = value; }
        }

        /// <summary>
        /// Creates a Connection so Connection is not null right after construction. XmlSerializer
        /// runs this constructor first and replaces the value if the XML has a Connection element.
        /// </summary>
        public DataClassificationSettings()
        {
            this.Connection = new Connection();
        }

    }
    /// <summary>
    /// Serialized as a DataClassificationStatus root element; IsNullable false means a null
    /// instance is not written with xsi:nil.
    /// </summary>
    [XmlRootAttribute(ElementName = "DataClassificationStatus", IsNullable = false)]
    public class DataClassificationStatus
    {
        private LastScanStatus lastScanStatus;

        [XmlElement(ElementName = "LastScanStatus")]
        public LastScanStatus LastScanStatus
        {
            get { return lastScanStatus; }
            set { lastScanStatus = value; }
        }

        public DataClassificationStatus()
        {
            // Ensures LastScanStatus exists even when the XML has no LastScanStatus element.
            this.LastScanStatus = new LastScanStatus();
        }


    }
    /// <summary>
    /// Stores both versions as text, which is what gets serialized; the Version properties parse
    /// and format that text.
    /// </summary>
    [XmlRootAttribute(ElementName = "DataClassificationVersion", IsNullable = false)]
    public class DataClassificationVersion
    {
        private string databaseVersion;
        [XmlElement(ElementName = "DatabaseVersion")]
        public string DatabaseVersionText
        {
            get { return databaseVersion; }
            set { databaseVersion = value; }
        }

        private string productVersion;
        [XmlElement(ElementName = "ProductVersion")]
        public string ProductVersionText
        {
            get { return productVersion; }
            set { productVersion = value; }
        }

        [XmlIgnore]
        public Version DatabaseVersion
        {
            // new Version throws on null, empty or badly formed text, so call HasDatabaseVersion
            // first when the text may be missing. For example, "1.2.3" gives Major 1, Minor 2,
            // Build 3.
            get { return new Version(this.DatabaseVersionText); }
            // A null value throws NullReferenceException here instead of clearing the text.
            set { this.DatabaseVersionText = value.ToString(); }
        }

        [XmlIgnore]
        public Version ProductVersion
        {
            get { return new Version(this.ProductVersionText); }
            set { this.ProductVersionText = value.ToString(); }
        }

        /// <summary>
        /// Tests the text and not the Version property, so it never throws on an empty version;
        /// dcVersion itself must not be null.
        /// </summary>
        public static bool HasDatabaseVersion(DataClassificationVersion dcVersion)
        {
            return !String.IsNullOrEmpty(dcVersion.DatabaseVersionText);
        }
    }
    /// <summary>
    /// Groups the user and core configuration, and its constructor creates both parts so neither
    /// starts null.
    /// </summary>
    public class DataDiscoveryConfiguration
    {
        public DataDiscoveryConfiguration()
        {
            UserConfiguration = new DataDiscoveryUserConfiguration();
            CoreConfiguration = new DataDiscoveryCoreConfiguration();
        }

        private DataDiscoveryUserConfiguration userConfiguration;

        public DataDiscoveryUserConfiguration UserConfiguration
        {
            get { return userConfiguration; }
            set { userConfiguration = value; }
        }

        private DataDiscoveryCoreConfiguration coreConfiguration;

        public DataDiscoveryCoreConfiguration CoreConfiguration
        {
            get { return coreConfiguration; }
            set { coreConfiguration = value; }
        }

    }
}
