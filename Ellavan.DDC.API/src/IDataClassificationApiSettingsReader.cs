/*
 * Contract for loading the data classification API settings, taking no arguments.
 */
namespace Ellavan.DDC.API
{
	public interface IDataClassificationApiSettingsReader
	{
		DataClassificationApiSettings Read();
	}
}
