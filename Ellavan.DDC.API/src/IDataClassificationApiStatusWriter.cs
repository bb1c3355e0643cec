/*
 * Contract with Update, which takes a status object, and Write, which takes a folder path.
 */
namespace Ellavan.DDC.API
{
	public interface IDataClassificationApiStatusWriter
	{
		void Update(DataClassificationApiStatus configuration);
		void Write(string folderPath);
	}
}
