/*
 * Holds a group's id, title and IsFakeGroup flag. It gives a labelled ToString and a three-column
 * CSV round trip ordered as in Header.
 */
using System.Text;

using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection
{
    class SpoGroup
    {
        readonly int _id; // {$}
        readonly string _title; // {Title}
        readonly bool _isFakeGroup; // {IsFakeGroup}

        static readonly string _header =
            CsvHelper.Join(new[] { @"{$}", @"{Title}", @"{IsFakeGroup}" });

        public int Id
        {
            get
            {
                return _id;
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
        }

        public bool IsFakeGroup
        {
            get
            {
                return _isFakeGroup;
            }
        }

        /// <summary>
        /// Stores the title as given, including null or empty.
        /// </summary>
        public SpoGroup(int id, string title, bool isFakeGroup)
        {
            _id = id;
            _title = title;
            _isFakeGroup = isFakeGroup;            
        }

        /// <summary>
        /// A null title appends nothing, for example {$}{4};{Title}{};{IsFakeGroup}{False};. The
        /// bool is written as True or False.
        /// </summary>
        public override string ToString()
        {
            return
                new StringBuilder(@"{$}").Append('{').Append(Id).Append(@"};")
                    .Append(@"{Title}").Append('{').Append(Title).Append(@"};")
                    .Append(@"{IsFakeGroup}").Append('{').Append(IsFakeGroup).Append(@"};")
                    .ToString();
        }

        public static string ConvertToCsv(SpoGroup target)
        {
            int itemInt;
            bool itemBool;
            string[] csvFields = new string[3];
            csvFields[0] = (itemInt = target.Id).ToString();
            // Nothing here escapes the title, so how a title containing the separator survives
            // depends on CsvHelper.Join and Split.
            csvFields[1] = target.Title;
            csvFields[2] = (itemBool = target.IsFakeGroup).ToString();

            return CsvHelper.Join(csvFields);
        }

        public static SpoGroup ConvertFromCsv(string csv)
        {
            var csvFields = CsvHelper.Split(csv, 3);
            int id = int.Parse(csvFields[0]);
            // The title is taken as the split text, with no mapping from empty to null, unlike
            // SharingLink's expiration fields.
            string title = csvFields[1];
            bool isFakeGroup = bool.Parse(csvFields[2]);

            return new SpoGroup(id, title, isFakeGroup);
        }

        public static string Header
        {
            get { return _header; }
        }
    }
}
