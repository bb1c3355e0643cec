/*
 * Property description: display name, original name and single-valued flag, all settable.
 */
using System;

namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
	public interface IConfRepObjectProperty
	{
		string ObjectPropertyName { get; set; }

		String ObjectOriginalPropertyName { get; set; }

		bool IsSingleValued { get; set; }
	}
}
