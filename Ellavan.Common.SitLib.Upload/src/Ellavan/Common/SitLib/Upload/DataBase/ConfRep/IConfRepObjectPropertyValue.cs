/*
 * Pairs one object property with a current value and a before value, both strings, all settable.
 */
using System;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
	public interface IConfRepObjectPropertyValue
	{
		IConfRepObjectProperty ObjectProperty { get; set; }

		String Value { get; set; }

		String BeforeValue { get; set; }
	}
}
