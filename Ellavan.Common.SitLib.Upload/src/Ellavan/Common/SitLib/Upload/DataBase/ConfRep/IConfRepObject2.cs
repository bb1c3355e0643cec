/*
 * Extends IConfRepObject with a read-only size and a hidden flag.
 */
using Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting;

namespace Ellavan.Common.SitLib.Upload.DataBase.ConfRep
{
	public interface IConfRepObject2 : IConfRepObject
	{
			int Size { get; }
			bool Hidden { get; }
	}
}
