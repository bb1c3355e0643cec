/*
 * Settable configuration object: GUID, name, path, SID and type as strings, plus its session and
 * item.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.SRSConfigurationReporting
{
	public interface IConfRepObject
	{
		string ObjectGUID { get; set; }

		string ObjectName { get; set; }

		string ObjectPath { get; set; }

		string ObjectSid { get; set; }

		string ObjectType { get; set; }

		IConfRepSession Session { get; set; }

		IConfRepItem Item { get; set; }
	}
}
