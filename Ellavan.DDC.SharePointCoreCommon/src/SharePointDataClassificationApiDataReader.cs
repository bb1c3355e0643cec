/*
 * Reads SharePoint classification objects through the base API reader. When an object is updated
 * from either an IxdevoSource or an IxdevoDocument, its ObjectId is replaced with a Guid built
 * from the source's ObjectId. Then ClassificationKeys.SetLastModified is applied to it.
 */
using System;
using Ellavan.DDC.API;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification;
using Ellavan.DataClassification.Core;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDataClassificationApiDataReader : DataClassificationApiDataReader<SharePointDataClassificationObject>
    {
        public SharePointDataClassificationApiDataReader(
            DataDiscoveryConfiguration configuration,
            IDataDiscoveryTableNamesAccessor tableNamesAccessor,
            IDcObjectTypesQueryBuilder dcObjectTypesQueryBuilder,
            ILogWriter logWriter,
            DataClassificationApiSettings apiSettingsConfiguration,
            IDataClassificationApiStatusReader apiStatusReader)
            : base(configuration, tableNamesAccessor, dcObjectTypesQueryBuilder, logWriter, apiSettingsConfiguration, apiStatusReader)
        {
        }

        /// <summary>
        /// Fixed type id that this reader reports to the base class.
        /// </summary>
        protected override int TypeId
        {
            get
            {
                return 300;
            }
        }

        /// <summary>
        /// Both overloads do the same work. The ObjectId is set first, so the object carries the
        /// new id when SetLastModified runs.
        /// </summary>
        protected override void OnUpdate(SharePointDataClassificationObject dcObject, IxdevoSource ixdevoDocument)
        {
            dcObject.ObjectId = new Guid(ixdevoDocument.ObjectId);
            ClassificationKeys.SetLastModified(dcObject);
        }

        protected override void OnUpdate(SharePointDataClassificationObject dcObject, IxdevoDocument ixdevoDocument)
        {
            dcObject.ObjectId = new Guid(ixdevoDocument.ObjectId);
            ClassificationKeys.SetLastModified(dcObject);
        }
    }
}
