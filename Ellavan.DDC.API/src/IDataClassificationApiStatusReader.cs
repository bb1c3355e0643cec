/*
 * Contract that reads a data classification API status, given a folder path.
 */
namespace Ellavan.DDC.API
{
	public interface IDataClassificationApiStatusReader
	{
		DataClassificationApiStatus Read(string folderPath);
	}
}
