/*
 * Builds file-backed pocket writers and readers for AzureAdChange records in one directory. Each
 * writer targets a newly generated file name from PocketRepositoryManager, while the reader opens
 * one existing file.
 */
using System.IO;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.O365.AzureAd.Workflow;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureActivityDataProvider
{
    internal static class PocketFactory
    {
        public static IPocketWriter<AzureAdChange> CreateFileWriter(string pocketsDirectory)
        {
            return new FilePocketWriter<AzureAdChange>(Path.Combine(pocketsDirectory, PocketRepositoryManager.CreateFileName()));
        }

        public static IPocketReader<AzureAdChange> CreateFileReader(string pocketsDirectory)
        {
            var manager = new PocketRepositoryManager(pocketsDirectory);
            string file = manager.GetFiles().FirstOrDefault();
            // Null tells the caller that no pocket file is waiting in the directory.
            if (file == null)
            {
                return null;
            }

            return new FilePocketReader<AzureAdChange>(file);
        }
    }
}
