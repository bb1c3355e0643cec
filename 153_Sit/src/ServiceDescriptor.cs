using System;
using Ellavan.SQLA.Sit.ObjectModel;

internal sealed class ServiceDescriptor : SerializerBase<Service>
{
	public string TypeLabel()
	{
		return FormatStrings.Get(1048355642);
	}

	public Service CreateFromName(string name)
	{
		Service service = new Service();
		SerializationHelper.InitFromCis(name, service);
		return service;
	}

	public string CreateKey(Service service)
	{
		// No extra fields go into the key, so only the base identity tells services apart.
		return SerializationHelper.CreateKeyHash(service, Array.Empty<object>());
	}
}
