/*
 * Finds the AAL event file with the latest TimeWritten in a domain's repository, reading it under
 * the domain's shared AAL read lock.
 */
namespace Ellavan.ADA.Common.AAL
{
    using Ellavan.ADA.Common.EventFileEngine;
    using System;
    using System.Diagnostics;

    public class AalDumpsManager : AALRepositoryManager
    {
        public AalDumpsManager(string repositoryBaseDirectory, string domainName)
            : base(domainName, repositoryBaseDirectory)
        {
        }

        /// <summary>
        /// Returns last AAL event file.
        /// </summary>
        public EllaVanEventFile GetLastAalFileByTimeWritten()
        {
            // The lock object comes from a per-domain provider and is disposed after use. Other
            // code using the same domain lock can therefore block, or be blocked by, this read.
            using( var rwl = DomainLockProvider.GetAalLockByDomain( DomainName ) )
            {
		        Trace.TraceInformation("AalDumpsManager.GetLastAalFileByTimeWritten EnterReadLock");
                rwl.EnterReadLock();
                try
                {
                    return this.GetLastAalFileByTimeWrittenIntarnal();
                }
                finally
                {
                    rwl.ExitReadLock();
                }
            }
        }
        /// <summary>
        /// Takes no lock itself. It converts every file, skips those the converter returns as null,
        /// and keeps the one with the greatest TimeWritten. If none converts, it returns a new
        /// empty EllaVanEventFile.
        /// </summary>
        public EllaVanEventFile GetLastAalFileByTimeWrittenIntarnal()
        {
            var lastFile = new EllaVanEventFile();
            var converter = new AALFileConverter();
            var aalFiles = GetFilesByTimeWritten(DateTime.MinValue, DateTime.MaxValue, true);
            foreach( string aalFileName in aalFiles )
            {
                var file = converter.ConvertToEllaVanFile( aalFileName );
                if( (file != null) && (lastFile.TimeWritten < file.TimeWritten) )
                {
                    lastFile = file;
                }
            }
            return lastFile;
        }
    }
}
