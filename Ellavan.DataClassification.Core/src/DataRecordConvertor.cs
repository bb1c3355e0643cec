using System;
using System.Collections.Generic;
using System.Data;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Turns a row of the classification server's DataObjects (the columns of
    /// DataObjectsColumns) into a data object; the derived class finishes it and may
    /// rewrite the path per raw type.
    /// </summary>
    public abstract class DataRecordConvertor<T> : IDataRecordConvertor where T : DataClassificationObject, new()
    {
        private readonly IDataDiscoveryTableNamesAccessor _tableNamesAccessor;
        private readonly IDcObjectTypesQueryBuilder _typesQueryBuilder;

        protected DataRecordConvertor(IDataDiscoveryTableNamesAccessor tableNamesAccessor, IDcObjectTypesQueryBuilder typesQueryBuilder)
        {
            _tableNamesAccessor = tableNamesAccessor;
            _typesQueryBuilder = typesQueryBuilder;
        }

        public abstract DataClassificationObject ConvertTo(DataDiscoveryConfiguration configuration, IDataRecord reader, int index);

        protected T InternalConvertTo(DataDiscoveryConfiguration configuration, IDataRecord reader, int index)
        {
            var rawType = Convert.ToInt32(reader[DataObjectsColumns.Type]);
            var classifyDateTime = reader[DataObjectsColumns.ClassifyDateTime];
            return new T
            {
                Index = index,
                PageId = Convert.ToInt32(reader[DataObjectsColumns.PageId]),
                ParentPageId = ToInt(reader[DataObjectsColumns.ParentPageId]),
                SourcePageId = ToInt(reader[DataObjectsColumns.SourcePageId]),
                Status = ToInt(reader[DataObjectsColumns.Status]),
                ClassifyDateTime = classifyDateTime == DBNull.Value ? DateTime.MinValue : (DateTime)classifyDateTime,
                RawType = rawType,
                Type = _typesQueryBuilder.HasFolderType(rawType) ? DataObjectType.Folder : DataObjectType.File,
                PageUrl = ConvertTo(configuration, reader[DataObjectsColumns.Url] as string, rawType),
                Classifications = new List<int>(),
                // Rows of an incremental upload stay hidden until the upload is finished.
                UploadStatus = _tableNamesAccessor?.DataDiscoveryUpload == DataDiscoveryUploadMode.IncrementalUpdate
                    ? DataDiscoveryObjectUploadStatus.IncrementalUpdate
                    : DataDiscoveryObjectUploadStatus.New
            };
        }

        /// <summary>
        /// The path as the data object keeps it; unchanged unless a data source rewrites it.
        /// </summary>
        protected virtual string ConvertTo(DataDiscoveryConfiguration configuration, string objectPath, int rawType) => objectPath;

        private static int ToInt(object value) => value == DBNull.Value || value == null ? 0 : Convert.ToInt32(value);
    }

    /// <summary>
    /// The DataObjects columns a data record carries.
    /// </summary>
    public static class DataObjectsColumns
    {
        public const string PageId = "PageId";
        public const string ParentPageId = "ParentPageId";
        public const string SourcePageId = "SourcePageId";
        public const string Url = "Url";
        public const string Status = "DataClassificationStatus";
        public const string ClassifyDateTime = "SensitiveCategoriesLastUpdated";
        public const string Type = "Type";
    }
}
