/*
 * Pairs a root object id with three id arrays and stores them as one four-column CSV line. Each
 * array is packed into a single field by JoinArray and unpacked by SplitArray. Header,
 * ConvertToCsv and ConvertFromCsv share the order RootId, FilesIds, FoldersIds, ListItemIds.
 * Equals and GetHashCode combine the same four members.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static Ellavan.Spa.Common.CsvHelper;


namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    public class ObjectsSubtreeInfo
    {
        private readonly int rootId;

        private readonly int[] fileIds;

        private readonly int[] foldersIds;

        private readonly int[] listItemIds;

        /// <summary>
        /// Keeps the array references that are passed in, so later changes made through the
        /// caller's arrays show up here and in Equals and GetHashCode.
        /// </summary>
        public ObjectsSubtreeInfo(int rootId, int[] fileIds, int[] foldersIds, int[] listItemIds)
        {
            this.rootId = rootId;
            this.fileIds = fileIds;
            this.foldersIds = foldersIds;
            this.listItemIds = listItemIds;
        }

        public int RootId => rootId;

        public int[] FilesIds => fileIds;

        public int[] FoldersIds => foldersIds;

        public int[] ListItemIds => listItemIds;

        /// <summary>
        /// Joins the ids in each array with ";". For example, RootId 1 with files {4,5} prints
        /// "RootId: 1, FilesIds: 4;5, ...". A null array makes string.Join throw
        /// ArgumentNullException.
        /// </summary>
        public override string ToString()
        {
            return new StringBuilder(nameof(RootId))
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

        private static readonly string csvHeader;

        static ObjectsSubtreeInfo()
        {
            csvHeader = Ellavan.Spa.Common.CsvHelper.Join(new string[]
            {
                nameof(RootId),
                nameof(FilesIds),
                nameof(FoldersIds),
                nameof(ListItemIds),
            });
        }

        /// <summary>
        /// Each array becomes one field, converted element by element with int.ToString, so the
        /// line has four fields whatever the array lengths are.
        /// </summary>
        public static string ConvertToCsv(ObjectsSubtreeInfo target)
        {
            string[] args = new string[4];
            args[0] = target.RootId.ToString();
            args[1] = Ellavan.Spa.Common.CsvHelper.JoinArray(target.FilesIds, (itemId) => itemId.ToString());
            args[2] = Ellavan.Spa.Common.CsvHelper.JoinArray(target.FoldersIds, (itemId) => itemId.ToString());
            args[3] = Ellavan.Spa.Common.CsvHelper.JoinArray(target.ListItemIds, (itemId) => itemId.ToString());

            return Ellavan.Spa.Common.CsvHelper.Join(args);
        }

        public static ObjectsSubtreeInfo ConvertFromCsv(string csv)
        {
            string[] data = Ellavan.Spa.Common.CsvHelper.Split(csv, 4);

            int rootId = int.Parse(data[0]);
            // Reverses JoinArray for each array field and parses every element with int.Parse,
            // which throws on non-numeric text.
            int[] fileIds = Ellavan.Spa.Common.CsvHelper.SplitArray(data[1], (arrayElementItem) => int.Parse(arrayElementItem));
            int[] folderIds = Ellavan.Spa.Common.CsvHelper.SplitArray(data[2], (it) => int.Parse(it));
            int[] listItemIds = Ellavan.Spa.Common.CsvHelper.SplitArray(data[3], (it) => int.Parse(it));

            return new ObjectsSubtreeInfo(rootId, fileIds, folderIds, listItemIds);
        }

        public static string Header => csvHeader;

        public override bool Equals(object obj)
        {
            // The as cast yields null both for null and for any other type, so either case returns
            // false instead of throwing.
            ObjectsSubtreeInfo other = obj as ObjectsSubtreeInfo;
            if (other == null)
            {
                return false;
            }

            // EqualityComparer<int[]>.Default compares arrays by reference, so arrays that hold
            // the same ids but were created separately count as different.
            return RootId == other.RootId
                && EqualityComparer<int[]>.Default.Equals(FilesIds, other.FilesIds)
                && EqualityComparer<int[]>.Default.Equals(FoldersIds, other.FoldersIds)
                && EqualityComparer<int[]>.Default.Equals(ListItemIds, other.ListItemIds);
        }

        public override int GetHashCode()
        {
            // Mixes RootId and the three array hashes in a fixed sequence, using the same
            // reference-based comparer as Equals, so equal instances get equal codes. For example,
            // RootId 5 first gives 1978767506 + 5 = 1978767511.
            var hashCode = 1978767506;
            hashCode = hashCode + RootId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<int[]>.Default.GetHashCode(FilesIds);
            hashCode = hashCode * -1521134295 + EqualityComparer<int[]>.Default.GetHashCode(FoldersIds);
            hashCode = hashCode * -1521134295 + EqualityComparer<int[]>.Default.GetHashCode(ListItemIds);
            return hashCode;
        }
    }
}
