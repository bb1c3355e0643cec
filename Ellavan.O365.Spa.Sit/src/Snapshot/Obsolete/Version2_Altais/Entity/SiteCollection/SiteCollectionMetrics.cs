/*
 * Holds immutable file, folder and list item counts for a site collection, plus a flag about
 * broken inheritance, and round-trips them through one CSV line laid out as in Header. Equals and
 * GetHashCode both use all four values, so two instances read from identical lines are equal and
 * hash alike.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Entity.SiteCollection
{
    class SiteCollectionMetrics
    {
        private readonly int filesCount;
        private readonly int foldersCount;
        private readonly int listItemsCount;

        public SiteCollectionMetrics(int filesCount, int foldersCount, int listItemsCount, bool hasBreakInheritance)
        {
            this.filesCount = filesCount;
            this.foldersCount = foldersCount;
            this.listItemsCount = listItemsCount;
            this.HasBreakInheritance = hasBreakInheritance;
        }

        static readonly string header = Ellavan.Spa.Common.CsvHelper.Join("FilesCount", "FoldersCount", "ListItemsCount", "HasBreakInheritance");

        public int FilesCount => filesCount;

        public int FoldersCount => foldersCount;

        public int ListItemsCount => listItemsCount;

        public bool HasBreakInheritance { get; }

        /// <summary>
        /// The flag is written with bool.ToString as True or False, which bool.Parse in
        /// ConvertFromCsv accepts back.
        /// </summary>
        public static string ConvertToCsv(SiteCollectionMetrics target)
        {
            return Ellavan.Spa.Common.CsvHelper.Join(
                target.FilesCount.ToString(),
                target.FoldersCount.ToString(),
                target.ListItemsCount.ToString(),
                target.HasBreakInheritance.ToString());
        }
        public static SiteCollectionMetrics ConvertFromCsv(string csv)
        {
            // Four fields are requested; int.Parse or bool.Parse throws FormatException if a
            // column holds unparsable text, such as an empty value.
            var items = Ellavan.Spa.Common.CsvHelper.Split(csv, 4);
            return new SiteCollectionMetrics(
                int.Parse(items[0]),
                int.Parse(items[1]),
                int.Parse(items[2]),
                bool.Parse(items[3]));
        }

        public static string Header => header;

        /// <summary>
        /// Returns false for null or for any object that is not a SiteCollectionMetrics, because
        /// the as cast then yields null.
        /// </summary>
        public override bool Equals(object obj)
        {
            SiteCollectionMetrics model = obj as SiteCollectionMetrics;
            if (model != null)
            {
                if (this.FilesCount == model.FilesCount
                    && this.FoldersCount == model.FoldersCount
                    && this.ListItemsCount == model.ListItemsCount)
                {
                    return this.HasBreakInheritance == model.HasBreakInheritance;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Folds each count into the starting value by adding and then multiplying, and
            // overflow wraps silently in the default unchecked context; the flag is added last
            // without a multiply.
            int hashCode = 1058146888;
            hashCode = (hashCode + this.FilesCount.GetHashCode()) * -1521134295;
            hashCode = (hashCode + this.FoldersCount.GetHashCode()) * -1521134295;
            hashCode = (hashCode + this.ListItemsCount.GetHashCode()) * -1521134295;
            hashCode = hashCode + this.HasBreakInheritance.GetHashCode();
            return hashCode;
        }
    }

}
