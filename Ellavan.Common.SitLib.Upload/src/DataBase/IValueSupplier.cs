// Written from its callers (BulkDataManager, CommonImport, DatabaseOperatorFactory,
// RetryingDatabaseOperatorFactory): the interface was lost from this assembly.
namespace Ellavan.Common.SitLib.Upload.DataBase
{
	/// <summary>
	/// Hands out a value on each call; the factories here return a new database operator each time.
	/// </summary>
	public interface IValueSupplier<out T>
	{
		T GetValue();
	}
}
