/*
 * Describes a subtree of objects by its root id plus three id arrays for files, folders and list
 * items, and serialises it as one CSV line of four fields. Each array is packed into a single
 * field by CsvHelper.JoinArray and unpacked by CsvHelper.SplitArray, so the outer split always
 * sees four fields. ConvertToCsv, ConvertFromCsv and Header must keep the same field order. Equals
 * and GetHashCode both use the same four members, which keeps them consistent for use in hashed
 * collections.
 */
using Ellavan.Spa.Common;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection
{
    public class ObjectsSubtreeInfo
    {
        private readonly int _rootId;

        private readonly int[] _filesIds;

        private readonly int[] _foldersIds;

        private readonly int[] _listItemIds;

        /// <summary>
        /// The arrays are stored as given, not copied, so the instance shares them with the caller,
        /// and later changes to their contents show through the properties.
        /// </summary>
        public ObjectsSubtreeInfo(int rootId, int[] fileIds, int[] foldersIds, int[] listItemIds)
        {
            _rootId = rootId;
            _filesIds = fileIds;
            _foldersIds = foldersIds;
            _listItemIds = listItemIds;
        }

        public int RootId => _rootId;
        public int[] FilesIds => _filesIds;
        public int[] FoldersIds => _foldersIds;
        public int[] ListItemIds => _listItemIds;

        public override string ToString()
        {
            // Each array is listed with ';' between ids, so a FilesIds of {3, 7} prints as
            // "FilesIds: 3;7, ", and a null array makes string.Join throw.
            return new System.Text.StringBuilder(nameof(RootId))
                .Append(": ")
                .Append(RootId)
                .Append(", ")
                .Append(nameof(FilesIds))
                .Append(": ")
                .Append(string.Join(";", FilesIds))
                .Append(", ")
                .Append(nameof(FoldersIds))
                .Append(": ")
                .Append(string.Join(";", FoldersIds))
                .Append(", ")
                .Append(nameof(ListItemIds))
                .Append(": ")
                .Append(string.Join(";", ListItemIds))
                .Append(", ")
                .ToString();
        }
        #region Csv
        public static string ConvertToCsv(ObjectsSubtreeInfo target)
        {
            return CsvHelper.Join(new[]
            {
                target.RootId.ToString(),
                CsvHelper.JoinArray(target.FilesIds, x => x.ToString()),
                CsvHelper.JoinArray(target.FoldersIds, x => x.ToString()),
                CsvHelper.JoinArray(target.ListItemIds, x => x.ToString())
            });
        }

        public static ObjectsSubtreeInfo ConvertFromCsv(string csv)
        {
            // Four fields are expected: the root id, then the three packed arrays, each unpacked
            // and parsed element by element with int.Parse.
            var fields = CsvHelper.Split(csv, 4);

            return new ObjectsSubtreeInfo(int.Parse(fields[0]),
                CsvHelper.SplitArray(fields[1], x => int.Parse(x)), 
                CsvHelper.SplitArray(fields[2], x => int.Parse(x)),
                CsvHelper.SplitArray(fields[3], x => int.Parse(x)));
        }

        private static readonly string _header = CsvHelper.Join(new[]
        {
            nameof(ObjectsSubtreeInfo.RootId), 
            nameof(ObjectsSubtreeInfo.FilesIds),
            nameof(ObjectsSubtreeInfo.FoldersIds),
            nameof(ObjectsSubtreeInfo.ListItemIds)
        });

        public static string Header => _header;
        #endregion
        public override bool Equals(object obj)
        {
            var info = obj as ObjectsSubtreeInfo;
            if (info == null)
            {
                return false;
            }

            // The default comparer for int[] compares arrays by reference, so two instances are
            // equal only when they hold the very same array objects, not merely arrays with equal
            // contents.
            return this.RootId == info.RootId &&
                   System.Collections.Generic.EqualityComparer<int[]>.Default.Equals(this._filesIds, info._filesIds) &&
                   System.Collections.Generic.EqualityComparer<int[]>.Default.Equals(this._foldersIds, info._foldersIds) &&
                   System.Collections.Generic.EqualityComparer<int[]>.Default.Equals(this._listItemIds, info._listItemIds);
        }

        public override int GetHashCode()
        {
            // The root id is added to the seed, then each array hash is folded in by multiplying
            // by a fixed factor, so the position of each array affects the result; array hashes
            // are reference-based, matching Equals.
            var hashCode = 1978767506;
            hashCode = hashCode + this._rootId.GetHashCode();
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<int[]>.Default.GetHashCode(this._filesIds);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<int[]>.Default.GetHashCode(this._foldersIds);
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<int[]>.Default.GetHashCode(this._listItemIds);
            return hashCode;
        }
    }
}
