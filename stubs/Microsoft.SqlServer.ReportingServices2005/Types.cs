// Stands in for the data classes of the SQL Server Reporting Services 2005 web-service proxy (made by
// wsdl.exe; not served): the types its called methods take and return, with the members the callers
// use, serialized in the service's XML namespace.
using System.Xml.Serialization;

namespace Microsoft.SqlServer.ReportingServices2005
{
    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum ItemTypeEnum { Unknown, Folder, Report, Resource, LinkedReport, DataSource, Model }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum CredentialRetrievalEnum { Prompt, Store, Integrated, None }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum SecurityScopeEnum { System, Catalog, Model, All }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public enum ExtensionTypeEnum { Delivery, Render, Data, All }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Extension
    {
        public ExtensionTypeEnum ExtensionType { get; set; }
        public string Name { get; set; }
        public string LocalizedName { get; set; }
        public bool Visible { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class CatalogItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public ItemTypeEnum Type { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class DataSource
    {
        public string Name { get; set; }
        [XmlElement("DataSourceDefinition", typeof(DataSourceDefinition))]
        [XmlElement("DataSourceReference", typeof(DataSourceReference))]
        [XmlElement("InvalidDataSourceReference", typeof(InvalidDataSourceReference))]
        public DataSourceDefinitionOrReference Item { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    [XmlInclude(typeof(DataSourceDefinition))]
    [XmlInclude(typeof(DataSourceReference))]
    [XmlInclude(typeof(InvalidDataSourceReference))]
    public class DataSourceDefinitionOrReference
    {
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class DataSourceReference : DataSourceDefinitionOrReference
    {
        public string Reference { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class InvalidDataSourceReference : DataSourceDefinitionOrReference
    {
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class DataSourceDefinition : DataSourceDefinitionOrReference
    {
        public string Extension { get; set; }
        public string ConnectString { get; set; }
        public bool UseOriginalConnectString { get; set; }
        public bool OriginalConnectStringExpressionBased { get; set; }
        public CredentialRetrievalEnum CredentialRetrieval { get; set; }
        public bool WindowsCredentials { get; set; }
        public bool ImpersonateUser { get; set; }
        [XmlIgnore]
        public bool ImpersonateUserSpecified { get; set; }
        public string Prompt { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool Enabled { get; set; }
        [XmlIgnore]
        public bool EnabledSpecified { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Role
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Policy
    {
        public string GroupUserName { get; set; }
        public Role[] Roles { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Task
    {
        public string TaskID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Warning
    {
        public string Code { get; set; }
        public string Severity { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public string Message { get; set; }
    }

    [XmlType(Namespace = ReportingService2005.Ns)]
    public class Property
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
