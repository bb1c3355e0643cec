using Ellavan.SQLA.Sit.ObjectModel;


internal sealed class TcpEndPointDescriptor : SerializerBase<TcpEndPoint>
{
    public string Category
    {
        get
        {
            return NwResource.SQL_TcpEndpointsObjPath;
        }
    }

    public string GetContent(TcpEndPoint instance)
    {
        // The extra values follow the common object fields in this fixed order, with enums written
        // through GetEnumValue. A parser must read them back in the same positions.
        return SerializationHelper.GetFormattedSitObject(instance, new object[]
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
}
