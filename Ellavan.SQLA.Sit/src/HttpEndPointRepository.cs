/*
 * Reads the server's HTTP endpoints. The command takes no database name, and ReadObject turns each
 * returned row into an HttpEndPoint. The writer's endpoint consumer receives the results. Each
 * object combines general endpoint settings with site, URL, ports, authentication flags, realm,
 * default logon and compression.
 */
using System.Data;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;

internal sealed class HttpEndPointRepository : CollectorBase<HttpEndPoint>, ServerCollector, IDbLoadable
{
	public override SitObjectType ObjectKind => SitObjectType.HttpEndPoint;

	protected override IDbCommand CreateCommand()
	{
		return Database.CreateHttpEndPointsCommand();
	}

	protected override IDisposableConsumer<HttpEndPoint> CreateConsumer()
	{
		return Writer.GetHttpEndPointsConsumer();
	}

	protected override HttpEndPoint ReadObject(IDataReader reader)
	{
		HttpEndPoint httpEndPoint = new HttpEndPoint();
		// LoadEndPoint fills the general endpoint fields from the same reader row first, and the
		// lines below add only the HTTP-specific columns.
		SecurityLoader.LoadEndPoint(httpEndPoint, reader);
		httpEndPoint.Site = SqlHelper.GetValue<string>(reader, FormatStrings.Get(1048347897));
		httpEndPoint.Url = SqlHelper.GetValue<string>(reader, FormatStrings.Get(1048347874));
		httpEndPoint.IsClearPortEnabled = SqlHelper.GetValue<bool>(reader, FormatStrings.Get(1048347859));
		// Ports are read as int? while each enabled flag is a separate bool, so an endpoint can
		// hold no port number regardless of its flag.
		httpEndPoint.ClearPort = SqlHelper.GetValue<int?>(reader, FormatStrings.Get(1048347831));
		httpEndPoint.IsSslPortEnabled = SqlHelper.GetValue<bool>(reader, FormatStrings.Get(1048347814));
		httpEndPoint.SslPort = SqlHelper.GetValue<int?>(reader, FormatStrings.Get(1048347800));
		httpEndPoint.IsAnonymousEnabled = SqlHelper.GetValue<bool>(reader, FormatStrings.Get(1048347785));
		// Each authentication scheme has its own flag, so several schemes can be enabled on one
		// endpoint at the same time.
		httpEndPoint.IsBasicAuthEnabled = SqlHelper.GetValue<bool>(reader, FormatStrings.Get(1048347746));
		httpEndPoint.IsDigestAuthEnabled = SqlHelper.GetValue<bool>(reader, FormatStrings.Get(1048347718));
		httpEndPoint.IsKerberosAuthEnabled = SqlHelper.GetValue<bool>(reader, FormatStrings.Get(1048347685));
		httpEndPoint.IsNtlmAuthEnabled = SqlHelper.GetValue<bool>(reader, FormatStrings.Get(1048347674));
		httpEndPoint.IsIntegratedAuthEnabled = SqlHelper.GetValue<bool>(reader, FormatStrings.Get(1048348159));
		httpEndPoint.AuthorizationRealm = SqlHelper.GetValue<string>(reader, FormatStrings.Get(1048348126));
		httpEndPoint.DefaultLogonName = SqlHelper.GetValue<string>(reader, FormatStrings.Get(1048348080));
		httpEndPoint.IsCompressionEnabled = SqlHelper.GetValue<bool>(reader, FormatStrings.Get(1048348053));
		return httpEndPoint;
	}
}
