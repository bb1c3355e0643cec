/*
 * Looks up a name through an attribute processor and returns a given fallback when TryGetName
 * fails. The short form uses the source name itself as the fallback.
 */
namespace Ellavan.ADA.Common
{
	public class AttributeProcessorServices
	{
		public static string GetNameOrSourceName(
			IAttributeProcessor attributeProcessor, string objectType, string sourceName)
		{
			return GetNameOrDefault(attributeProcessor, objectType, sourceName, sourceName);
		}

		public static string GetNameOrDefault(
			IAttributeProcessor attributeProcessor, string objectType, string sourceName, string defaultName)
		{
			string name;
			if (attributeProcessor.TryGetName(objectType, sourceName, out name))
			{
				return name;
			}
			return defaultName;
		}
	}
}
