/*
 * Holds three counts and an inheritance flag, converts them to and from a four-column CSV row, and
 * defines value equality over all four fields. Two instances read from the same row are therefore
 * Equal and have equal hash codes. They can be compared, or used as dictionary keys, after a round
 * trip.
 */
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    class SiteCollectionMetrics
    {
        readonly int _filesCount;
        readonly int _foldersCount;
        readonly int _listItemsCount;
        readonly bool _hasBreakInheritance;

        public SiteCollectionMetrics(
            int filesCount,
            int foldersCount,
            int listItemsCount,
            bool hasBreakInheritance)
        {
            _filesCount = filesCount;
            _foldersCount = foldersCount;
            _listItemsCount = listItemsCount;
            _hasBreakInheritance = hasBreakInheritance;
        }

        /// <summary>
        /// The column order FilesCount, FoldersCount, ListItemsCount, HasBreakInheritance must
        /// match the indices used in both converters.
        /// </summary>
        static readonly string _header =
            CsvHelper.Join(new[] { @"{FilesCount}", @"{FoldersCount}", @"{ListItemsCount}", @"{HasBreakInheritance}" });

        public int FilesCount
        {
            get
            {
                return _filesCount;
            }
        }

        public int FoldersCount
        {
            get
            {
                return _foldersCount;
            }
        }

        public int ListItemsCount
        {
            get
            {
                return _listItemsCount;
            }
        }

        public bool HasBreakInheritance
        {
            get
            {
                return _hasBreakInheritance;
            }
        }

        public static string ConvertToCsv(SiteCollectionMetrics target)
        {
            int value;
            string[] csvFields = new string[4];
            csvFields[0] = (value = target.FilesCount).ToString();
            csvFields[1] = (value = target.FoldersCount).ToString();
            csvFields[2] = (value = target.ListItemsCount).ToString();
            // Written as True or False, which bool.Parse in ConvertFromCsv reads back.
            csvFields[3] = target.HasBreakInheritance.ToString();

            return CsvHelper.Join(csvFields);
        }

        public static SiteCollectionMetrics ConvertFromCsv(string csv)
        {
            var csvFields = CsvHelper.Split(csv, 4);
            int filesCount = int.Parse(csvFields[0]);
            int foldersCount = int.Parse(csvFields[1]);
            int listItemsCount = int.Parse(csvFields[2]);
            bool hasBreakInheritance = bool.Parse(csvFields[3]);

            return new SiteCollectionMetrics(filesCount, foldersCount, listItemsCount, hasBreakInheritance);
        }

        public static string Header
        {
            get { return _header; }
        }

        /// <summary>
        /// Compares every field. The as-cast makes null, or an object of another type, compare
        /// unequal instead of throwing.
        /// </summary>
        public override bool Equals(object obj)
        {
            SiteCollectionMetrics metrics = (obj as SiteCollectionMetrics);

            return (metrics != null) &&
                   (FilesCount == metrics.FilesCount) &&
                   (FoldersCount == metrics.FoldersCount) &&
                   (ListItemsCount == metrics.ListItemsCount) &&
                   (HasBreakInheritance == metrics.HasBreakInheritance);
        }

        /// <summary>
        /// Combines the fields in the same order that Equals compares them, so equal objects always
        /// get equal hashes. Each step adds a field's hash and multiplies by a constant.
        /// int.GetHashCode returns the value itself, and a bool hashes to 1 or 0. The last step
        /// therefore just adds 1 when HasBreakInheritance is true. The products can overflow and
        /// wrap, which is harmless in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1058146888;
            hashCode = (hashCode + FilesCount.GetHashCode()) * -1521134295;
            hashCode = (hashCode + FoldersCount.GetHashCode()) * -1521134295;
            hashCode = (hashCode + ListItemsCount.GetHashCode()) * -1521134295;
            hashCode = hashCode + HasBreakInheritance.GetHashCode();
            return hashCode;
        }
    }
}
