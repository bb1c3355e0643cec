/*
 * Adds a settable computer name to the IConfRepObject2 object contract.
 */
using System;
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
	public interface IConfRepComputerObject : IConfRepObject2
	{
		String ComputerName { get; set; }
	}
}
