using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// The object types of one data source as they stand in the classification server's queries:
    /// the file (content) types and the folder (container) types, given by the derived class.
    /// </summary>
    public abstract class DcObjectTypesQueryBuilder : IDcObjectTypesQueryBuilder
    {
        private readonly HashSet<int> _fileTypes;
        private readonly HashSet<int> _folderTypes;

        protected DcObjectTypesQueryBuilder(IEnumerable<int> fileTypes, IEnumerable<int> folderTypes)
        {
            _fileTypes = new HashSet<int>(fileTypes);
            _folderTypes = new HashSet<int>(folderTypes);
        }

        /// <summary>
        /// A comma-separated list for an IN clause.
        /// </summary>
        public string FileTypesQuery() => ToQuery(_fileTypes);

        public string FolderTypesQuery() => ToQuery(_folderTypes);

        public string FileFolderTypesQuery() => ToQuery(_fileTypes.Concat(_folderTypes));

        public bool HasFolderType(int type) => _folderTypes.Contains(type);

        public abstract int ConvertRawTypeToDbRawType(int rawType);

        public abstract int ConvertDbRawTypeToRawType(int dbRawType);

        /// <summary>
        /// No folder status is excluded unless the data source says so.
        /// </summary>
        public virtual int[] ExcludingFolderStatuses() => new int[0];

        public virtual int ConvertStringTypeToDbRawType(string rawType)
            => ConvertRawTypeToDbRawType(int.Parse(rawType, CultureInfo.InvariantCulture));

        private static string ToQuery(IEnumerable<int> types)
            => string.Join(",", types.OrderBy(x => x).Select(x => x.ToString(CultureInfo.InvariantCulture)));
    }
}
