/*
 * Item contract holding only a settable name.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
	public interface IConfRepItem
	{
		string Name { get; set; }
	}
}
