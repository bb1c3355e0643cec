/*
 * Rewrites dumps of AzureAdChange records from binary form into XML.
 */
using System;
using System.IO;
using Ellavan.Common.Services.IO;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.Repository
{
    public class DiffQueryDumpConverter
    {
        public void ConvertFromBinaryToXml(string directory)
        {
            var reader = DiffQueryDumpsFactory.CreateDumpsReader(directory, DateTime.MinValue, DateTime.MaxValue);
            DiffQueryDumpsFactory.CreateXmlDumpsWriter(directory);
        }

        /// <summary>
        /// Throws FileNotFoundException when the source is absent. It deletes any existing
        /// destination, so the XML file holds only the records read in this call.
        /// </summary>
        public static void ConvertFromBinaryToXml(string sourceFileName, string destinationFileName)
        {
            if (!File.Exists(sourceFileName))
            {
                throw new FileNotFoundException(string.Empty, sourceFileName);
            }

            if (File.Exists(destinationFileName))
            {
                File.Delete(destinationFileName);
            }

            // Every record is read in order and written one by one, and both files are closed when
            // the using block ends, even if a read or write throws.
            using (var reader = new SerializablePositionalCollectionReader<AzureAdChange>(sourceFileName, new BinarySerializer<AzureAdChange>()))
            using (var xmlWriter = new XmlWriter<AzureAdChange>(destinationFileName))
            {
                foreach (var change in reader.ReadToEnd())
                {
                    xmlWriter.Write(change);
                }
            }
        }
    }
}
