using System.Linq;
using Ellavan.CommonAPI.Diagnostics;
using Ellavan.DataClassification;

namespace Ellavan.DDC.SharePointCoreCommon
{
    /// <summary>
    /// Folder classifications for the SharePoint API source (written from its callers: 084's
    /// DataSourceProvider builds it without a log writer; SharePointApiStateInTimeDataMatcher
    /// hands it every inserted object). Unlike the database reader, whose Update does nothing,
    /// each object is rolled up at once through its cached list, site and site collection.
    /// </summary>
    public class SharePointApiDataFolderClassificationsReader : SharePointDataFolderClassificationsReader
    {
        public SharePointApiDataFolderClassificationsReader()
            : base(new NullLogWriter())
        {
        }

        public override void Update(DataClassificationObject dcObject)
        {
            Read(Enumerable.Empty<DataClassificationObject>(), new[] { dcObject });
        }
    }
}
