/*
 * Creates readers and writers for dumps of ADChangeElem items in a native changes directory
 * through the default dumps storage factory.
 */
using System;

using Ellavan.Auditing.Services;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.Common.IO.Serialization;


namespace Ellavan.ADA.Common.Repository
{
    public class NativeDumpsReaderWriterFactory
    {
        public static DumpsReader<ADChangeElem> CreateDumpsReader(string nativeChangesDirectory, DateTime from)
        {
            // Passing DateTime.MaxValue as the upper bound leaves the range open-ended after from.
            return CreateDumpsReader(nativeChangesDirectory, from, DateTime.MaxValue);
        }

        public static DumpsReader<ADChangeElem> CreateDumpsReader(string nativeChangesDirectory, DateTime from, DateTime to)
        {
            // Reading uses LegacyDumpBinarySerializer while the writer below uses
            // BinarySerializer, so the two sides are built with different serializer types.
            ISerializer<ADChangeElem> changesReader = new LegacyDumpBinarySerializer<ADChangeElem>();
            return DefaultDumpsStorageFactory<ADChangeElem>.CreateDumpsReader(nativeChangesDirectory, changesReader, from, to);
        }
        
        public static DumpsWriter<ADChangeElem> CreateDumpsWriter(string nativeChangesDirectory)
        {
            var serializer = new BinarySerializer<ADChangeElem>();
            return DefaultDumpsStorageFactory<ADChangeElem>.CreateDumpsWriter(nativeChangesDirectory, serializer);
        }
    }
}
