// Stands in for the SQL Server Reporting Services 2005 web-service proxy class ReportingService2005
// (made by wsdl.exe from ReportService2005.asmx; not served). Called members only. Each call is a SOAP
// 1.1 request to the endpoint in Url, through System.Web.Services' SoapHttpClientProtocol, in the
// service's XML namespace; a fault from the server comes back as a SoapException.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Microsoft.SqlServer.ReportingServices2005
{
    [WebServiceBinding(Name = "ReportingService2005Soap", Namespace = ReportingService2005.Ns)]
    [XmlInclude(typeof(DataSourceDefinition))]
    [XmlInclude(typeof(DataSourceReference))]
    public class ReportingService2005 : SoapHttpClientProtocol
    {
        internal const string Ns = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        [SoapDocumentMethod(Ns + "/CreateReport", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Warnings")]
        public Warning[] CreateReport(string Report, string Parent, bool Overwrite, [XmlElement(DataType = "base64Binary")] byte[] Definition, Property[] Properties)
        {
            return (Warning[])Invoke("CreateReport", new object[] { Report, Parent, Overwrite, Definition, Properties })[0];
        }

        [SoapDocumentMethod(Ns + "/CreateFolder", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CreateFolder(string Folder, string Parent, Property[] Properties)
        {
            Invoke("CreateFolder", new object[] { Folder, Parent, Properties });
        }

        [SoapDocumentMethod(Ns + "/CreateDataSource", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CreateDataSource(string DataSource, string Parent, bool Overwrite, DataSourceDefinition Definition, Property[] Properties)
        {
            Invoke("CreateDataSource", new object[] { DataSource, Parent, Overwrite, Definition, Properties });
        }

        [SoapDocumentMethod(Ns + "/GenerateModel", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Warnings")]
        public Warning[] GenerateModel(string DataSource, string Model, string Parent, Property[] Properties)
        {
            return (Warning[])Invoke("GenerateModel", new object[] { DataSource, Model, Parent, Properties })[0];
        }

        [SoapDocumentMethod(Ns + "/GetItemDataSources", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("DataSources")]
        public DataSource[] GetItemDataSources(string Item)
        {
            return (DataSource[])Invoke("GetItemDataSources", new object[] { Item })[0];
        }

        [SoapDocumentMethod(Ns + "/SetItemDataSources", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetItemDataSources(string Item, DataSource[] DataSources)
        {
            Invoke("SetItemDataSources", new object[] { Item, DataSources });
        }

        [SoapDocumentMethod(Ns + "/GetReportDefinition", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Definition", DataType = "base64Binary")]
        public byte[] GetReportDefinition(string Report)
        {
            return (byte[])Invoke("GetReportDefinition", new object[] { Report })[0];
        }

        [SoapDocumentMethod(Ns + "/GetDataSourceContents", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Definition")]
        public DataSourceDefinition GetDataSourceContents(string DataSource)
        {
            return (DataSourceDefinition)Invoke("GetDataSourceContents", new object[] { DataSource })[0];
        }

        [SoapDocumentMethod(Ns + "/ListChildren", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("CatalogItems")]
        public CatalogItem[] ListChildren(string Item, bool Recursive)
        {
            return (CatalogItem[])Invoke("ListChildren", new object[] { Item, Recursive })[0];
        }

        [SoapDocumentMethod(Ns + "/GetItemType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Type")]
        public ItemTypeEnum GetItemType(string Item)
        {
            return (ItemTypeEnum)Invoke("GetItemType", new object[] { Item })[0];
        }

        [SoapDocumentMethod(Ns + "/DeleteItem", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void DeleteItem(string Item)
        {
            Invoke("DeleteItem", new object[] { Item });
        }

        [SoapDocumentMethod(Ns + "/ListExtensions", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Extensions")]
        public Extension[] ListExtensions(ExtensionTypeEnum ExtensionType)
        {
            return (Extension[])Invoke("ListExtensions", new object[] { ExtensionType })[0];
        }

        [SoapDocumentMethod(Ns + "/ListTasks", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Tasks")]
        public Task[] ListTasks(SecurityScopeEnum SecurityScope)
        {
            return (Task[])Invoke("ListTasks", new object[] { SecurityScope })[0];
        }

        [SoapDocumentMethod(Ns + "/ListRoles", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Roles")]
        public Role[] ListRoles(SecurityScopeEnum SecurityScope)
        {
            return (Role[])Invoke("ListRoles", new object[] { SecurityScope })[0];
        }

        [SoapDocumentMethod(Ns + "/GetPolicies", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Policies")]
        public Policy[] GetPolicies(string Item, out bool InheritParent)
        {
            object[] results = Invoke("GetPolicies", new object[] { Item });
            InheritParent = (bool)results[1];
            return (Policy[])results[0];
        }

        [SoapDocumentMethod(Ns + "/SetPolicies", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetPolicies(string Item, Policy[] Policies)
        {
            Invoke("SetPolicies", new object[] { Item, Policies });
        }

        [SoapDocumentMethod(Ns + "/SetRoleProperties", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void SetRoleProperties(string Name, string Description, Task[] Tasks)
        {
            Invoke("SetRoleProperties", new object[] { Name, Description, Tasks });
        }
    }
}
