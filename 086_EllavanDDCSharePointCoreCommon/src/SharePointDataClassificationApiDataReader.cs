using System;
using Ellavan.DDC.API;
using Ellavan.DataClassification.Core;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDataClassificationApiDataReader : DataClassificationApiDataReader<SharePointDataClassificationObject>
    {
        /// <summary>
        /// Fixed type id that the base reader uses for SharePoint objects.
        /// </summary>
        protected override int TypeId
        {
            get
            {
                return 300;
            }
        }

        /// <summary>
        /// Takes the unique id from the service result. The Guid constructor throws if the string
        /// is null or not in a Guid format, so the object is not updated.
        /// </summary>
        protected override void OnUpdate(SharePointDataClassificationObject dcObject, IxdevoSource ixdevoDocument)
        {
            dcObject.ObjectId = new Guid(ixdevoDocument.ObjectId);
            ClassificationKeys.SetLastModified(dcObject);
        }

        /// <summary>
        /// Same update as for sources: the unique id comes from the document, then the
        /// last-modified key is set.
        /// </summary>
        protected override void OnUpdate(SharePointDataClassificationObject dcObject, IxdevoDocument ixdevoDocument)
        {
            dcObject.ObjectId = new Guid(ixdevoDocument.ObjectId);
            ClassificationKeys.SetLastModified(dcObject);
        }
    }
}
