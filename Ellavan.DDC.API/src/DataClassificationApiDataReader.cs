/*
 * Reads sources, taxonomies and sensitive documents from a remote API and turns them into data
 * classification objects and classes of the concrete subtype. One ApiAccessor is built from the
 * connection settings on first use, and every later remote call goes through it. Sources and
 * documents share one factory that sets index, page, raw type and upload status. After the factory
 * runs, the virtual OnUpdate hook lets a subclass add fields. ReadDocuments pages through one
 * source, starting from the paging reference and index-rebuild marker in the saved status.
 * HasNewClassifiedDataObjects reuses those same markers to check for new documents.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Ellavan.CommonAPI.Common;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Core.Categories;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DDC.API
{
    public abstract class DataClassificationApiDataReader<DataClassificationObjectType> :
        IDataClassificationApiDataReader
        where DataClassificationObjectType : DataClassificationObject, new()
    {
        [SuppressMessage("ReSharper", "StaticMemberInGenericType")]
        private readonly ICancellationSource _cancellation = new CancellationSource();

        /// <summary>
        /// Null until the first GetApiDataReader call, then reused for the life of this reader.
        /// </summary>
        private IIxdevoApiDataReader _dataProvider;
        private DataDiscoveryConfiguration _scanConfiguration;
        private IDataDiscoveryTableNamesAccessor _tableNamesAccessor;
        private readonly IDcObjectTypesQueryBuilder _dcObjectTypesQueryBuilder;
        private readonly ILogWriter _logWriter;
        private IDataClassificationApiStatusReader _apiStatusReader;
        private DataClassificationApiSettings _apiSettingsConfiguration;

        /// <summary>
        /// The parameters are nullable, but each is stored with the null-forgiving operator and no
        /// check. A null only shows up later, as a NullReferenceException when that member is first
        /// used.
        /// </summary>
        protected DataClassificationApiDataReader(
            DataDiscoveryConfiguration? configuration,
            IDataDiscoveryTableNamesAccessor? tableNamesAccessor,
            IDcObjectTypesQueryBuilder? dcObjectTypesQueryBuilder,
            ILogWriter? logWriter,
            DataClassificationApiSettings? apiSettingsConfiguration,
            IDataClassificationApiStatusReader? apiStatusReader
        )
        {
            Configuration = configuration!;
            TableNamesAccessor = tableNamesAccessor!;
            _dcObjectTypesQueryBuilder = dcObjectTypesQueryBuilder!;
            _logWriter = logWriter!;
            ApiSettingsConfiguration = apiSettingsConfiguration!;
            ApiStatusReader = apiStatusReader!;
        } // DataClassificationApiDataReader

        /// <summary>
        /// Source type id passed to the API by ReadSources, so each subclass decides which kind of
        /// source it lists.
        /// </summary>
        protected abstract int TypeId { get; }

        /// <summary>
        /// Host, user name and password are read only on the first call. Assigning
        /// ApiSettingsConfiguration after that does not change the accessor already created.
        /// </summary>
        private IIxdevoApiDataReader GetApiDataReader()
        {
            if (_dataProvider == null)
            {
                _dataProvider = new ApiAccessor(
                    ApiSettingsConfiguration.ApiConnection.Host,
                    ApiSettingsConfiguration.ApiConnection.UserName,
                    ApiSettingsConfiguration.ApiConnection.Password,
                    LogWriter
                );
            }

            return _dataProvider;
        } // GetApiDataReader

        protected DataDiscoveryConfiguration Configuration
        {
            get => _scanConfiguration;
            set => _scanConfiguration = value;
        }

        protected IDataDiscoveryTableNamesAccessor TableNamesAccessor
        {
            get => _tableNamesAccessor;
            set => _tableNamesAccessor = value;
        }

        protected IDcObjectTypesQueryBuilder DcObjectTypesQueryBuilder
        {
            get => _dcObjectTypesQueryBuilder;
        }

        protected ILogWriter LogWriter
        {
            get => _logWriter;
        }

        protected IDataClassificationApiStatusReader ApiStatusReader
        {
            get => _apiStatusReader;
            set => _apiStatusReader = value;
        }

        protected DataClassificationApiSettings ApiSettingsConfiguration
        {
            get => _apiSettingsConfiguration;
            set => _apiSettingsConfiguration = value;
        }

        /// <summary>
        /// Called after the factory has set the base fields of a source object; the default adds
        /// nothing.
        /// </summary>
        protected virtual void OnUpdate(DataClassificationObjectType dcObject, IxdevoSource ixdevoDocument)
        {
        } // OnUpdate

        /// <summary>
        /// Called after a document object's base fields, source id, classification date and
        /// filtered classifications are set; the default adds nothing.
        /// </summary>
        protected virtual void OnUpdate(DataClassificationObjectType dcObject, IxdevoDocument ixdevoDocument)
        {
        } // OnUpdate

        /// <summary>
        /// Each source becomes a Folder object. Index 0 is passed for every source, so each one
        /// ends up with Index 1.
        /// </summary>
        public HashSet<DataClassificationObject> ReadSources()
        {
            _logWriter.TraceInformation($"{nameof(DataClassificationApiDataReader<DataClassificationObjectType>)}.{nameof(ReadSources)}");
            var dataObjects = new HashSet<DataClassificationObject>();
            foreach (IxdevoSource source in GetApiDataReader().ReadSources(TypeId).Sources)
            {
                DataClassificationObject dcObject = CreateDataClassificationObject(source, 0);
                dataObjects.Add(dcObject);
            }
            return dataObjects;
        }

        private DataClassificationObject CreateDataClassificationObject(IxdevoSource api, int index)
        {
            DataClassificationObjectType dcObject = CreateDataClassificationObject(
                index,
                api.Id,
                api.Name,
                api.TypeId,
                DataObjectType.Folder);
            OnUpdate(dcObject, api);
            return dcObject;
        }

        /// <summary>
        /// Index is stored one-based, so a passed index of 2 gives Index 3.
        /// </summary>
        private DataClassificationObjectType CreateDataClassificationObject(
            int index,
            int pageId,
            string pageUrl,
            int typeId,
            DataObjectType dataObjectType
        )
        {
            var dcObject = new DataClassificationObjectType();
            dcObject.Index = index + 1;
            dcObject.PageId = pageId;
            dcObject.PageUrl = pageUrl;
            dcObject.Type = dataObjectType;
            dcObject.RawType = typeId;
            // An incremental upload marks new objects IncrementalUpdate; any other mode marks
            // them New.
            dcObject.UploadStatus =
                TableNamesAccessor.DataDiscoveryUpload == DataDiscoveryUploadMode.IncrementalUpdate
                    ? DataDiscoveryObjectUploadStatus.IncrementalUpdate
                    : DataDiscoveryObjectUploadStatus.New;
            return dcObject;
        } // CreateDataClassificationObject

        /// <summary>
        /// Each taxonomy becomes a class with the same id and name. With the filter on, only
        /// classes whose name appears in the sensitive category list are kept. ToList runs the API
        /// call and the filter once, here, rather than on each enumeration by the caller.
        /// </summary>
        public IEnumerable<DataClassificationClass> ReadClasses()
        {
            IEnumerable<DataClassificationClass> classes =
                GetApiDataReader().ReadTaxonomies().Taxonomies.Select(CreateDataClassificationClass);

            if (Configuration.UserConfiguration.FilterOutNonsensitiveTaxonomies)
            {
                IReadOnlyCollection<string> sensitiveCategories = SensitiveCategories.Read();

                classes = classes.Where(x => sensitiveCategories.Contains(x.Name));
            } // if

            return classes.ToList();
        } // ReadClasses

        private DataClassificationClass CreateDataClassificationClass(IxdevoTaxonomy api)
        {
            return new DataClassificationClass
            {
                ClassId = api.Id,
                Name = api.Name
            };
        } // CreateDataClassificationClass

        /// <summary>
        /// By default an object is its own only parent; subclasses may override this to return real
        /// parents.
        /// </summary>
        public virtual IEnumerable<DataClassificationObject> ReadParentsForDocuments(DataClassificationObject dcObject)
        {
            return new[] { dcObject };
        }

        /// <summary>
        /// This is an iterator, so no request is sent until the caller starts enumerating. Each
        /// loop fetches one page from the current markers and yields one response. Enumeration ends
        /// when a page comes back empty, or after yielding a page whose paging reference is zero or
        /// less. For example, with 100 rows per page and a returned reference of 250, the next
        /// request starts from 250. A returned reference of 0 delivers that page and then stops.
        /// </summary>
        public IEnumerable<DataObjectsResponse> ReadDocuments(
            int sourceIdentificator,
            DataClassificationApiSourceStatus apiStatus,
            int rowCountPerPage,
            IEnumerable<DataClassificationObject> supportedSources,
            IReadOnlyCollection<int> supportedClasses
        )
        {
            long lastPagingReference = apiStatus.ApiLastQueryParameters.PagingReference;
            string lastDatabaseIndexRebuild = apiStatus.ApiLastQueryParameters.LastDatabaseIndexRebuild;

            while (true)
            {
                IxdevoDocuments documents = GetApiDataReader().ReadSensitiveDocuments(
                    sourceIdentificator,
                    rowCountPerPage,
                    lastPagingReference,
                    lastDatabaseIndexRebuild).Documents;
                // Throws before this page is yielded; pages the caller has already received are
                // not affected.
                if (documents.DatabaseRebuiltSinceLastRequest)
                {
                    throw new IxdevoDatabaseRebuiltSinceLastRequestException();
                }

                if (!documents.Documents.Any())
                {
                    yield break;
                }

                // The index passed is the number of objects kept so far in this page. Indexes
                // therefore restart on each page, and dropped documents use none.
                var dataObjects = new HashSet<DataClassificationObject>();
                foreach (IxdevoDocument ixdevoDocument in documents.Documents)
                {
                    DataClassificationObject dcObject =
                        CreateDataClassificationObject(Configuration, ixdevoDocument, dataObjects.Count,
                            supportedClasses);
                    // Documents left with no supported classification after filtering are not
                    // returned.
                    if (dcObject.Classifications.Any())
                    {
                        dataObjects.Add(dcObject);
                    }
                }

                // The markers advance before the yield, so the next request continues after this
                // page.
                lastPagingReference = documents.PagingReference;
                lastDatabaseIndexRebuild = documents.LastDatabaseIndexRebuild;

                var dataObjectsResponse = new DataObjectsResponse
                {
                    DataObjects = dataObjects,
                    LastDatabaseIndexRebuild = documents.LastDatabaseIndexRebuild,
                    DatabaseRebuiltSinceLastRequest = documents.DatabaseRebuiltSinceLastRequest,
                    PagingReference = documents.PagingReference
                };

                yield return dataObjectsResponse;
                // This is checked after the yield so that the last page is still delivered.
                if (lastPagingReference <= 0)
                {
                    yield break;
                }
            }
        }

        private DataClassificationObject CreateDataClassificationObject(
            DataDiscoveryConfiguration configuration,
            IxdevoDocument ixdevoDocument,
            int index,
            IReadOnlyCollection<int> supportedClasses)
        {
            DataClassificationObjectType dcObject = CreateDataClassificationObject(
                index,
                ixdevoDocument.PageId,
                ixdevoDocument.PageUrl,
                ixdevoDocument.Type,
                DataObjectType.File);
            dcObject.SourcePageId = ixdevoDocument.SourceId;
            // DateTime.Parse uses the current culture and throws FormatException when the date
            // text cannot be parsed.
            dcObject.ClassifyDateTime = DateTime.Parse(ixdevoDocument.ClassificationDate);
            // Keeps only supported taxonomy ids, without duplicates. For example, ids [3, 7, 3, 9]
            // with supported {3, 9} give [3, 9].
            dcObject.Classifications =
                ixdevoDocument.Classifications
                    .Select(x => x.TaxonomyId)
                    .Where(x => supportedClasses.Contains(x))
                    .Distinct()
                    .ToList();
            OnUpdate(dcObject, ixdevoDocument);
            return dcObject;
        } // CreateDataClassificationObject


        /// <summary>
        /// Returns true at the first source for which TryRead finds no saved status, or whose saved
        /// markers still return a document. Returns false otherwise, including when there are no
        /// sources.
        /// </summary>
        public bool HasNewClassifiedDataObjects(DataClassificationApiStatus apiStatus, IEnumerable<DataClassificationObject> supportedSources)
        {
            foreach (DataClassificationObject dcObject in supportedSources)
            {
                if (!ApiSourceStatusReader.TryRead(apiStatus, dcObject, out DataClassificationApiSourceStatus sourceStatus))
                {
                    return true;
                }

                if (HasNewClassifiedDataObjects(sourceStatus))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Requests one row from the saved markers. Any document in the response counts as new
        /// data.
        /// </summary>
        private bool HasNewClassifiedDataObjects(DataClassificationApiSourceStatus sourceStatus)
        {
            long lastPagingReference = sourceStatus.ApiLastQueryParameters.PagingReference;
            string lastDatabaseIndexRebuild = sourceStatus.ApiLastQueryParameters.LastDatabaseIndexRebuild;

            return GetApiDataReader().ReadSensitiveDocuments(
                sourceStatus.ApiSourceDescriptor.SourceId,
                1,
                lastPagingReference,
                lastDatabaseIndexRebuild).Documents.Documents.Any();
        }

    } // DataClassificationApiDataReader
} // Ellavan.DDC.API
