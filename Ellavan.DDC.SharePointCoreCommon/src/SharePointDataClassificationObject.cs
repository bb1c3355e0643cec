/*
 * SharePoint classification object with nullable Guids for the object and its parent.
 */
using System;
using Ellavan.DataClassification;

namespace Ellavan.DDC.SharePointCoreCommon
{
    public class SharePointDataClassificationObject : DataClassificationObject
    {

        public Guid? ObjectId { get; set; }

        public Guid? ParentGuid { get; set; }
    }
}
