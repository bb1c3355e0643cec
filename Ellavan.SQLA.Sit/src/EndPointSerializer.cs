/*
 * Converts an EndPoint to and from a text row. Serialize adds the protocol, endpoint type, state
 * and admin flag after the fields that Join writes, and Deserialize reads them back by position.
 */
using System;
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class EndPointSerializer : SerializerBase<EndPoint>
{
	public override string TableName => SitEntityNames.EndPointReader;

	public override string Serialize(EndPoint instance)
	{
		EndPoint point = instance;
		return SerializationHelper.Join(point, new object[] { SerializationHelper.GetEnumValue(point.Protocol), SerializationHelper.GetEnumValue(point.EndPointType), SerializationHelper.GetEnumValue(instance.State), instance.IsAdmin });
	}

	public override EndPoint Deserialize(string data)
	{
		var point = new EndPoint();
		// Split fills the fields the two methods share and returns the four extra values. Indexes
		// 0 to 3 follow the order used in Serialize, and Enum.Parse or bool.Parse throws if the
		// text doesn't match.
		string[] f = SerializationHelper.Split(data, point, 4);
		point.Protocol = (EndPointProtocol)Enum.Parse(typeof(EndPointProtocol), f[0]);
		point.EndPointType = (EndPointType)Enum.Parse(typeof(EndPointType), f[1]);
		point.State = (EndPointState)Enum.Parse(typeof(EndPointState), f[2]);
		point.IsAdmin = bool.Parse(f[3]);
		return point;
	}
}
