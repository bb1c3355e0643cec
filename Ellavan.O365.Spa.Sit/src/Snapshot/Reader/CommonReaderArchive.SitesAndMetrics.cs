/*
 * Reads the snapshot's tenant-wide data, meaning the SharePoint site rows and the single metrics
 * record, from CSV entries in the snapshot archive. Both methods take their entry path from the
 * shared CommonPath. They wrap the shared stream-reader policy so the header line is dropped
 * before rows reach the entity's CSV converter.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Snapshot.Reader;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader
{
    internal class CommonReaderArchive : ICommonReader
    {
        private readonly PathResolver.CommonPath commonPath;
        private readonly IContextCreationPolicy<StreamReader, string> policyStreamReader;

        public CommonReaderArchive(PathResolver.CommonPath commonPath, IContextCreationPolicy<StreamReader, string> policyStreamReader) {

            this.commonPath = Throw.IfNullElseReturn(commonPath, nameof(commonPath));
            this.policyStreamReader = Throw.IfNullElseReturn(policyStreamReader, nameof(policyStreamReader));
        }

        public IEnumerable<Entity.Common.SharepointSite> GetSharepointSiteData()
            => Helper.GetZipArchiveEnumerable(commonPath.SharepointSite, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.Common.SharepointSite.ConvertFromCsv);

        /// <summary>
        /// Only the first converted record is kept. First throws InvalidOperationException when the
        /// entry yields no records, whereas the site-collection reader's FirstOrDefault returns
        /// null.
        /// </summary>
        public Entity.Common.CommonMetrics GetMetrics()
            => Helper.GetZipArchiveEnumerable(commonPath.Metrics, policyStreamReader.DecorateStreamCreationPolicyWithHeaderDiscarding(), Entity.Common.CommonMetrics.ConvertFromCsv).First();
    }
}
