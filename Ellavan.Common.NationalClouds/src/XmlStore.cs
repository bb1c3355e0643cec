/*
 * IStreamSerializer that converts T to and from XML on a stream, using one XmlSerializer built for
 * typeof(T) in the constructor and reused on every call.
 */
using System.IO;
using System.Xml.Serialization;

internal sealed class XmlStore<T> : IStreamSerializer<T>
{
	private readonly XmlSerializer serializer;

	#region Constructor

	public XmlStore()
	{
		serializer = new XmlSerializer(typeof(T));
	}

	#endregion Constructor

	#region Methods

	public void Serialize(Stream writer, T value)
	{
		this.serializer.Serialize(writer, value);
	}

	public T Deserialize(Stream reader)
	{
		return (T)this.serializer.Deserialize(reader);
	}
	#endregion Methods
}
