/*
 * Property definition: display and original name strings, plus a flag for single-valued
 * properties; property values point back to it.
 */
using Catalogs.SQLProvider.Use;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
	public interface IConfRepObjectProperty
	{
        string ObjectPropertyName { get; set; }

		string ObjectOriginalPropertyName { get; set; }

        bool IsSingleValued { get; set; }
	}
}
