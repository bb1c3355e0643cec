using Ellavan.SQLA.Sit.ObjectModel;

/// <summary>
/// Endpoint keys are composite: protocol, type, state and admin flag all take part.
/// </summary>
internal sealed class EndPointSerializer : SerializerBase<EndPoint>
{
	public string GetTypeName()
	{
		return SitEntityNames.EndPointReader;
	}

	public string GetKeyFor(EndPoint instance)
	{
		EndPoint point = instance;
		// Endpoints differing only in protocol, type, state or admin flag get distinct keys.
		return SerializationHelper.BuildKey(point, new object[] { SerializationHelper.GetCorrectString(point.Protocol), SerializationHelper.GetCorrectString(point.EndPointType), SerializationHelper.GetCorrectString(instance.State), instance.IsAdmin });
	}
}
