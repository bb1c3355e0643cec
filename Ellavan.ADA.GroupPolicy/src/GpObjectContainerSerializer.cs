/*
 * Saves a GpObjectContainer to the named file as XML and loads one back from it, creating a new
 * generic Serializer for the container type on each call.
 */
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.GroupPolicy
{
	public static class GpObjectContainerSerializer
	{
		public static void Serialize(GpObjectContainer gpObjectContainer, string filename)
		{
			Serializer<GpObjectContainer> serializer = new Serializer<GpObjectContainer>();
			serializer.SerializeToXml(gpObjectContainer, filename);
		}

		public static GpObjectContainer Deserialize(string filename)
		{
			Serializer<GpObjectContainer> serializer = new Serializer<GpObjectContainer>();
			return serializer.DeserializeFromXml(filename);
		}
	}
}
