/*
 * Read-only view of one computer object with its ACL values, property values, a size and an
 * optional Guid that may be null.
 */
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
	public interface IConfRepObjectValue2
	{
		IConfRepComputerObject ConfRepObject { get; }

		ICollection<IConfRepSecurityValue2> AclCollection { get; }

		ICollection<IConfRepObjectPropertyValue> PropertyValues { get; }

		int Size { get; }

		Guid? ObjectGuid { get; }
	}
}
