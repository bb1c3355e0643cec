/*
 * Translates SharePoint object types between the shared DataObjectType numbering, their string
 * names and the SharePointApiDbDataObjectType numbering used as database codes. Two static
 * dictionaries drive the conversions: one is keyed by enum value and the other by enum name. Two
 * static sets of database codes are passed to the base class at construction. All state lives in
 * static readonly fields, so every instance shares it.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore.Node;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointApiDcObjectTypesQueryBuilder : DcObjectTypesQueryBuilder
    {
        public SharePointApiDcObjectTypesQueryBuilder()
            : base(ContentType, SiteType)
        {
        }

        /// <summary>
        /// Holds only the Document code and is passed as the base's first set.
        /// </summary>
        private static readonly HashSet<int> ContentType = new HashSet<int>
        {
            ConvertTo(SharePointApiDbDataObjectType.Document)
        };

        /// <summary>
        /// Holds the SiteCollection, Site, List and Folder codes and is passed as the base's second
        /// set.
        /// </summary>
        private static readonly HashSet<int> SiteType = new HashSet<int>
        {
            ConvertTo(SharePointApiDbDataObjectType.SiteCollection),
            ConvertTo(SharePointApiDbDataObjectType.Site),
            ConvertTo(SharePointApiDbDataObjectType.List),
            ConvertTo(SharePointApiDbDataObjectType.Folder),
        };

        /// <summary>
        /// Has no Folder key, unlike DataObjectStringTypes, so Folder converts only through the
        /// string path.
        /// </summary>
        private static readonly Dictionary<DataObjectType, SharePointApiDbDataObjectType> DataObjects =
            new Dictionary<DataObjectType, SharePointApiDbDataObjectType>
            {
                [DataObjectType.SiteCollection] = SharePointApiDbDataObjectType.SiteCollection,
                [DataObjectType.Site] = SharePointApiDbDataObjectType.Site,
                [DataObjectType.List] = SharePointApiDbDataObjectType.List,
                [DataObjectType.Document] = SharePointApiDbDataObjectType.Document,
                [DataObjectType.ListItem] = SharePointApiDbDataObjectType.ListItem,
            };

        private static readonly Dictionary<string, SharePointApiDbDataObjectType> DataObjectStringTypes =
            new Dictionary<string, SharePointApiDbDataObjectType>
            {
                [DataObjectType.SiteCollection.ToString()] = SharePointApiDbDataObjectType.SiteCollection,
                [DataObjectType.Site.ToString()] = SharePointApiDbDataObjectType.Site,
                [DataObjectType.List.ToString()] = SharePointApiDbDataObjectType.List,
                [DataObjectType.Folder.ToString()] = SharePointApiDbDataObjectType.Folder,
                [DataObjectType.Document.ToString()] = SharePointApiDbDataObjectType.Document,
                [DataObjectType.ListItem.ToString()] = SharePointApiDbDataObjectType.ListItem,
            };

        public override int ConvertRawTypeToDbRawType(int rawType)
        {
            // A raw type with no key is returned unchanged instead of failing.
            return DataObjects.ContainsKey((DataObjectType)rawType) ?
                (int)DataObjects[(DataObjectType)rawType] :
                rawType;
        }

        public override int ConvertDbRawTypeToRawType(int dbRawType)
        {
            // Performs a reverse lookup by linear scan. A code that is not among the values,
            // Folder included, makes First throw InvalidOperationException.
            var pair = DataObjects
                .First(d => d.Value.Equals((SharePointApiDbDataObjectType)dbRawType));

            return (int) pair.Key;
        }

        public override int ConvertStringTypeToDbRawType(string rawType)
        {
            // The default string comparer is case-sensitive, so names in another case fall back to
            // 4. A null name makes ContainsKey throw ArgumentNullException.
            return DataObjectStringTypes.ContainsKey(rawType) ?
                (int)DataObjectStringTypes[rawType] :
                4;
        }

        public static int ConvertTo(SharePointApiDbDataObjectType doType)
        {
            return (int)doType;
        }

        /// <summary>
        /// Performs a plain cast with no range check, so any int yields an enum value even if no
        /// member has that number.
        /// </summary>
        public static SharePointApiDbDataObjectType ConvertTo(int doType)
        {
            return (SharePointApiDbDataObjectType)doType;
        }
    }
}
