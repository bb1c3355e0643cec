/*
 * Read-only connection and operation timeouts as plain integers.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.TimeoutManagement
{
	public interface IDatabaseTimeout
	{
		int ConnectionTimeout { get; }
		int OperationTimeout { get; }
	}
}
