/*
 * Contract supplying query text for file, folder and combined types, conversions between raw,
 * database and string type codes, and folder status exclusions.
 */
namespace Ellavan.DataClassification.Core
{
    public interface IDcObjectTypesQueryBuilder
    {
        string FileTypesQuery();

        string FolderTypesQuery();

        string FileFolderTypesQuery();

        bool HasFolderType(int type);

        int ConvertRawTypeToDbRawType(int rawType);

        int ConvertDbRawTypeToRawType(int dbRawType);

        int[] ExcludingFolderStatuses();

        int ConvertStringTypeToDbRawType(string rawType);
    }
}
