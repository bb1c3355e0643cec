/*
 * One property value of a configuration object: the property definition plus the current value and
 * the before value, both held as strings.
 */
using Catalogs.SQLProvider.Use;
using System.Security.Principal;
using System.Security.AccessControl;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
    public interface IConfRepObjectPropertyValue
    {
        IConfRepObjectProperty ObjectProperty { get; set; }
        string Value { get; set; }
        string BeforeValue { get; set; }        
    }
}
