/*
 * Converts a TCP endpoint to and from a text record that holds the common object fields followed
 * by seven endpoint values. Deserialize creates the object first and hands it to Split along with
 * the count of seven extras, then reads those extras by position in the order Serialize wrote
 * them.
 */
using System;
using Ellavan.SQLA.Sit.ObjectModel;


internal sealed class TcpEndPointDescriptor : SerializerBase<TcpEndPoint>
{
    public override string TableName
    {
        get
        {
            return NwResource.SQL_TcpEndpointsObjPath;
        }
    }

    public override string Serialize(TcpEndPoint instance)
    {
        // The extra values follow the common object fields in this fixed order, with enums written
        // through GetEnumValue. A parser must read them back in the same positions.
        return SerializationHelper.Join(instance, new object[]
        {
            SerializationHelper.GetEnumValue(instance.Protocol),
            SerializationHelper.GetEnumValue(instance.EndPointType),
            SerializationHelper.GetEnumValue(instance.State),
            instance.IsAdmin,
            instance.Port,
            instance.IsDynamicPort,
            instance.IpAddress
        });
    }

    public override TcpEndPoint Deserialize(string data)
    {
        var point = new TcpEndPoint();
        // f holds only the seven extra values, so f[0] is Protocol rather than a common field.
        string[] f = SerializationHelper.Split(data, point, 7);
        point.Protocol = (EndPointProtocol)Enum.Parse(typeof(EndPointProtocol), f[0]);
        point.EndPointType = (EndPointType)Enum.Parse(typeof(EndPointType), f[1]);
        point.State = (EndPointState)Enum.Parse(typeof(EndPointState), f[2]);
        // bool.Parse accepts only true or false, ignoring case and surrounding whitespace, and any
        // other text throws FormatException.
        point.IsAdmin = bool.Parse(f[3]);
        point.Port = int.Parse(f[4]);
        point.IsDynamicPort = bool.Parse(f[5]);
        point.IpAddress = f[6];
        return point;
    }
}
