/*
 * Maps SharePoint object types between in-memory raw types, database raw types and type-name
 * strings for the shared query builder. A static constructor fills the lookup tables and two type
 * sets, one holding Document alone and one holding SiteCollection, Site and List, and the instance
 * constructor hands both sets to the base class. Raw types are the DataObjectType enum values
 * themselves, converted by plain casts.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDcObjectTypesQueryBuilder : DcObjectTypesQueryBuilder
    {
        /// <summary>
        /// The static constructor has run before any instance is built, so both sets are already
        /// filled when they are passed to the base.
        /// </summary>
        public SharePointDcObjectTypesQueryBuilder()
            : base(SP_FodersAnnotation, SPFolders)
        {
        }

        private static readonly HashSet<int> SP_FodersAnnotation;
        private static readonly HashSet<int> SPFolders;
        private static readonly Dictionary<DataObjectType, DbDataObjectType> ToDbRawType;
        private static readonly Dictionary<string, DataObjectType> ToPrefix;

        static SharePointDcObjectTypesQueryBuilder()
        {
            {
                var spFoldersAnnotation = new HashSet<int>();
                spFoldersAnnotation.Add(
                    SharePointDcObjectTypesQueryBuilder.ConvertTo(DataObjectType.Document));
                var spFolder = new HashSet<int>();
                spFolder.Add(SharePointDcObjectTypesQueryBuilder.ConvertTo(DataObjectType.SiteCollection));
                spFolder.Add(SharePointDcObjectTypesQueryBuilder.ConvertTo(DataObjectType.Site));
                spFolder.Add(SharePointDcObjectTypesQueryBuilder.ConvertTo(DataObjectType.List));
                {
                    var toDbRawType = new Dictionary<DataObjectType, DbDataObjectType>();
                    toDbRawType[DataObjectType.SiteCollection] = DbDataObjectType.SiteCollection;
                    toDbRawType[DataObjectType.Site] = DbDataObjectType.Site;
                    toDbRawType[DataObjectType.List] = DbDataObjectType.List;
                    toDbRawType[DataObjectType.Document] = DbDataObjectType.Document;
                    toDbRawType[DataObjectType.ListItem] = DbDataObjectType.ListItem;
                    SharePointDcObjectTypesQueryBuilder.SP_FodersAnnotation = spFoldersAnnotation;
                    SharePointDcObjectTypesQueryBuilder.SPFolders = spFolder;
                    SharePointDcObjectTypesQueryBuilder.ToDbRawType = toDbRawType;
                    SharePointDcObjectTypesQueryBuilder.ToPrefix =
                        new Dictionary<string, DataObjectType>()
                        {
                            ["SharePointSite"] = DataObjectType.SiteCollection,
                            ["SharePointWeb"] = DataObjectType.Site,
                            ["SharePointList"] = DataObjectType.List,
                            ["SharePointDocument"] = DataObjectType.Document,
                            ["SharePointItem"] = DataObjectType.ListItem
                        };
                }
            }
        }

        /// <summary>
        /// Indexing throws KeyNotFoundException for any type outside the five mapped ones.
        /// </summary>
        public override int ConvertRawTypeToDbRawType(int rawType)
        {
            return (int)SharePointDcObjectTypesQueryBuilder.ToDbRawType[(DataObjectType)rawType];
        }

        /// <summary>
        /// Reverse lookup by linear search. First throws InvalidOperationException when no mapped
        /// type has that database value.
        /// </summary>
        public override int ConvertDbRawTypeToRawType(int dbRawType)
        {
            return (int)SharePointDcObjectTypesQueryBuilder.ToDbRawType.First(pair =>
                pair.Value.Equals((DbDataObjectType)dbRawType)).Key;
        }

        /// <summary>
        /// Looks up the name case-sensitively and yields the DataObjectType value. Any other name,
        /// including a differently cased one, yields 301, and a null name throws
        /// ArgumentNullException.
        /// </summary>
        public override int ConvertStringTypeToDbRawType(string rawType)
        {
            return SharePointDcObjectTypesQueryBuilder.ToPrefix.ContainsKey(rawType)
                ? (int)SharePointDcObjectTypesQueryBuilder.ToPrefix[rawType]
                : 301;
        }

        /// <summary>
        /// Returns a single status, SiteCollectionUnavailable, as its int value -404.
        /// </summary>
        public override int[] ExcludingFolderStatuses()
        {
            return new int[]
                { System.Convert.ToInt32(FolderStatus.SiteCollectionUnavailable) };
        }

        /// <summary>
        /// Plain casts with no range check, so any int converts to a DataObjectType, whether or not
        /// the enum names it.
        /// </summary>
        public static int ConvertTo(DataObjectType doType)
        {
            return (int)doType;
        }

        public static DataObjectType ConvertTo(int doType)
        {
            return (DataObjectType)doType;
        }

        internal enum FolderStatus
        {
            SiteCollectionUnavailable = -404,
        }
    }
}
