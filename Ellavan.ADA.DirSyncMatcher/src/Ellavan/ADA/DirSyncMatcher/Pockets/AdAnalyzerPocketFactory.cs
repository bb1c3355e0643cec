/*
 * Creates the reader and writer for the forward-match pocket file; both use the same path built
 * from the repository's real-time directory, ForwardPocketFileName and the changes file extension,
 * so a writer's output is what a later reader loads.
 */
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.Auditing.Services;
using Ellavan.Common.ActiveDirectory;


namespace Ellavan.ADA.DirSyncMatcher.Pockets
{
    public class AdAnalyzerPocketFactory : IPocketFactory
    {
        private readonly Repository _repository;

        public AdAnalyzerPocketFactory(Repository repository)
        {
            this._repository = repository;
        }

        public static readonly string ForwardPocketFileName = "WhoChanged-ForwardMatch";

        public IPocketReader<ADChangeElem> CreatePocketReader()
        {
            return new ChangeLogFileReader(FilePocketPath);
        }

        public IPocketWriter<ADChangeElem> CreatePocketWriter()
        {
            return new FilePocketWriter<ADChangeElem>(FilePocketPath);
        }

        /// <summary>
        /// Built again on each access, so it follows the repository's current RealTimeDirectory.
        /// </summary>
        private string FilePocketPath
        {
            get
            {
                string forwardCollectionPath =
                    Path.Combine(_repository.RealTimeDirectory, ForwardPocketFileName) +
                    UntranslatableRes.CHANGES_EXTENSION;

                return forwardCollectionPath;
            }
        }
    }
}
