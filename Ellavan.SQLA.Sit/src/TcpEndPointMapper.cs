/*
 * Collects TCP endpoints at server level. Each row from the transport query is loaded as a general
 * endpoint and then given its port, its dynamic-port flag and its host address.
 */
using Ellavan.Common.SitLib.Utils;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.Sit.ObjectModel;
using Ellavan.SQLA.Sit.Snapshot.Common;
using System.Data;

internal sealed class TcpEndPointMapper : CollectorBase<TcpEndPoint>, ServerCollector, IDbLoadable
{
	protected override System.Data.IDbCommand CreateCommand()
	{
		return Database.CreateConnectionCommandOfTransport();
	}

	protected override IDisposableConsumer<TcpEndPoint> CreateConsumer()
	{
		return Writer.GetTcpEndPointsConsumer();
	}

	protected override TcpEndPoint ReadObject(IDataReader reader)
	{
		TcpEndPoint point = new TcpEndPoint();
		// The general endpoint fields are filled first, and the TCP columns below are then read by
		// name with SqlHelper.GetValue.
		SecurityLoader.LoadEndPoint(point, reader);
		point.Port = SqlHelper.GetValue<int>(reader, "PortNo");
		point.IsDynamicPort = SqlHelper.GetValue<bool>(reader, "DynamicPortRange");
		point.IpAddress = SqlHelper.GetValue<string>(reader, "HostAddress");
		return point;
	}

	public override SitObjectType ObjectKind => SitObjectType.TcpEndPoint;
}
