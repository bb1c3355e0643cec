/*
 * Turns data records into SharePoint classification objects and normalises paths before the base
 * converter uses them. For SiteCollection and Site types, the path is first rewritten by a
 * converter picked from a static table; other types go straight to the base. Record conversion
 * builds the object in the base class, then copies an optional object id column onto it, then
 * applies ClassificationKeys, in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ellavan.CommonAPI.Extensions;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDataRecordConvertor : DataRecordConvertor<SharePointDataClassificationObject>
    {
        private static readonly string TOP_NODE_SUFFIX = "/allitems.aspx";
        private static readonly string[] SKIP_CONTENT_WORDS;
        private static readonly Dictionary<DataObjectType, Func<string, string>> PATH_CONVERTORS;
        private static readonly string FOLDER_SEPARATOR;
        private static readonly string PATH_SEPARATOR;

        public SharePointDataRecordConvertor(IDataDiscoveryTableNamesAccessor tableNameAccessor, IDcObjectTypesQueryBuilder queryBuilder)
            : base(tableNameAccessor, queryBuilder)
        {
        }

        /// <summary>
        /// Site paths are cut at whichever of these words is found latest. Matching ignores case,
        /// so the two casings of forms find the same position.
        /// </summary>
        static SharePointDataRecordConvertor()
        {
            SharePointDataRecordConvertor.SKIP_CONTENT_WORDS = new string[]
                { "forms", "Forms", "Lists", "Shared Documents", "Documents" };
            {
                var converters = new Dictionary<DataObjectType, Func<string, string>>();
                converters.Add(DataObjectType.SiteCollection,
                    SharePointDataRecordConvertor.convert_SiteCollection);
                converters.Add(DataObjectType.Site, SharePointDataRecordConvertor.convert_Site);
                SharePointDataRecordConvertor.PATH_CONVERTORS = converters;
                SharePointDataRecordConvertor.FOLDER_SEPARATOR = "/";
                SharePointDataRecordConvertor.PATH_SEPARATOR = @"\";
            }
        }

        /// <summary>
        /// Only types with an entry in PATH_CONVERTORS are rewritten. Both branches end in the base
        /// conversion, using the possibly changed path.
        /// </summary>
        protected override string ConvertTo(DataDiscoveryConfiguration configuration,
            string objectPath, int rawType)
        {
            var objectType = SharePointDcObjectTypesQueryBuilder.ConvertTo(rawType);
            if (!SharePointDataRecordConvertor.PATH_CONVERTORS.ContainsKey(objectType))
            {
                return base.ConvertTo(configuration, objectPath, rawType);
            }

            objectPath = SharePointDataRecordConvertor.PATH_CONVERTORS[objectType](objectPath);
            return base.ConvertTo(configuration, objectPath, rawType);
        }

        /// <summary>
        /// Drops a trailing /allitems.aspx in any casing, so sites/a/AllItems.aspx becomes sites/a.
        /// Other paths are returned unchanged.
        /// </summary>
        private static string convert_SiteCollection(string objectPath)
        {
            return objectPath.EndsWith(SharePointDataRecordConvertor.TOP_NODE_SUFFIX,
                StringComparison.OrdinalIgnoreCase)
                ? objectPath.Remove(objectPath.Length -
                                    SharePointDataRecordConvertor.TOP_NODE_SUFFIX.Length)
                : objectPath;
        }

        /// <summary>
        /// First cuts at the last backslash when the path contains a slash. Then it finds each skip
        /// word's last position, sorts by that position in descending order and cuts before the
        /// latest one. For example, sites/a/Lists/Tasks has Lists at index 8 and becomes sites/a/.
        /// Matching is by plain substring, not bounded by separators, and a path with no skip word
        /// comes back after the first cut only.
        /// </summary>
        private static string convert_Site(string objectPath)
        {
            objectPath = SharePointDataRecordConvertor.trimAtPathSeparator(objectPath);
            List<string> skipContentWordsToUse = SharePointDataRecordConvertor.SKIP_CONTENT_WORDS
                .Where(skipContentWord =>
                    SharePointDataRecordConvertor
                        .findLastIndexOfSeparatedObject(objectPath, skipContentWord) !=
                    -1).OrderByDescending(skipContentWord =>
                    SharePointDataRecordConvertor.findLastIndexOfSeparatedObject(objectPath,
                        skipContentWord)).ToList();
            return skipContentWordsToUse.Any()
                ? SharePointDataRecordConvertor.convert_Site(objectPath,
                    skipContentWordsToUse.First())
                : objectPath;
        }

        /// <summary>
        /// A backslash is searched for only when the path also has a forward slash. For example,
        /// sites/a\x becomes sites/a, while a\x, which has no forward slash, stays unchanged.
        /// </summary>
        private static string trimAtPathSeparator(string objectPath)
        {
            return SharePointDataRecordConvertor.findLastIndexOfSeparatedObject(objectPath,
                SharePointDataRecordConvertor.FOLDER_SEPARATOR) != -1
                ? SharePointDataRecordConvertor.convert_Site(objectPath,
                    SharePointDataRecordConvertor.PATH_SEPARATOR)
                : objectPath;
        }

        private static int findLastIndexOfSeparatedObject(string objectPath, string objectToFind)
        {
            return objectPath.LastIndexOf(objectToFind, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Removes everything from the last occurrence of the given text onward, the text included.
        /// If the text does not occur, the path is unchanged.
        /// </summary>
        private static string convert_Site(string objectPath, string objectToRemoveAfterIndex)
        {
            int index = SharePointDataRecordConvertor.findLastIndexOfSeparatedObject(objectPath,
                objectToRemoveAfterIndex);
            return index != -1 ? objectPath.Remove(index) : objectPath;
        }

        public override DataClassificationObject ConvertTo(DataDiscoveryConfiguration configuration,
            IDataRecord reader, int index)
        {
            var dco = base.InternalConvertTo(configuration, reader, index);
            this.fillObjectId(dco, reader);
            ClassificationKeys.Apply(dco);
            return dco;
        }

        /// <summary>
        /// Scans every field name with case ignored, so the cost grows with the column count and is
        /// paid on each record converted.
        /// </summary>
        private static bool hasColumn(IDataRecord reader, string columnName)
        {
            return Enumerable.Range(0, reader.FieldCount)
                .Any(i => reader.GetName(i).Equals(columnName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The id is left untouched when the column is absent, when the value is null, empty or not
        /// a string, or when the text does not parse as a Guid.
        /// </summary>
        private void fillObjectId(SharePointDataClassificationObject dco, IDataRecord reader)
        {
            if (!SharePointDataRecordConvertor.hasColumn(reader,
                    OrphanedDcObjectsQueryBuilder.OBJECT_ID))
            {
                return;
            }

            var objectIdValue = reader[OrphanedDcObjectsQueryBuilder.OBJECT_ID] as string;
            if (string.IsNullOrEmpty(objectIdValue))
            {
                return;
            }

            Guid objectId;
            if (Guid.TryParse(objectIdValue, out objectId))
            {
                dco.ObjectId = objectId;
            }
        }
    }
}
