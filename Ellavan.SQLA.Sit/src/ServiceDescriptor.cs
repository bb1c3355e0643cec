/*
 * Converts a Service to and from a string with no extra fields, since Join gets an empty array.
 */
using System;
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class ServiceDescriptor : SerializerBase<Service>
{
	public override string TableName => FormatStrings.Get(1048355642);

	public override Service Deserialize(string name)
	{
		Service service = new Service();
		// Split's returned fields are ignored because Service adds none of its own.
		SerializationHelper.Split(name, service);
		return service;
	}

	public override string Serialize(Service service)
	{
		return SerializationHelper.Join(service, Array.Empty<object>());
	}
}
