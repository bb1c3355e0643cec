/*
 * Chooses a snapshot reader from the version recorded for the snapshot. The current version gets
 * SnapshotReaderArchive directly. Each older version gets its legacy archive reader wrapped in a
 * converting adapter, so callers always receive an ISnapshotReader. Any version missing from the
 * table raises VersionMismatchException.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version0_PolluxBeta.Reader;
using Ellavan.O365.Spa.Sit.Snapshot.Obsolete.Version2_Altais.Reader;
using Ellavan.O365.Spa.Sit.Snapshot.PathResolver;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader
{
    internal class SnapshotReaderFactory : IContextCreationPolicy<ISnapshotReader, Version, string, IPathResolver,
        ILockPolicy>
    {
        /// <summary>
        /// The field names do not match their values: this key is version 1.0.0.0.
        /// </summary>
        private static readonly Version version0_0_0_0 = new Version(1, 0, 0, 0);
        private static readonly Version version2_0_0_0 = new Version(2, 0, 0, 0);
        private static readonly Version version3_0_0_0 = new Version(3, 0, 0, 0);

        /// <summary>
        /// Keys are compared with Version equality. If SnapshotConstants.Version equaled one of the
        /// three listed versions, the Add inside the initializer would throw while the type is
        /// being initialized.
        /// </summary>
        private static IDictionary<Version, Func<string, IPathResolver, ILockPolicy, ISnapshotReader>> dictionary =
            new Dictionary<Version, Func<string, IPathResolver, ILockPolicy, ISnapshotReader>>
            {
                {version0_0_0_0, Create0_0_0_0},
                {version2_0_0_0, Create2_0_0_0},
                {version3_0_0_0, Create3_0_0_0},
                {SnapshotConstants.Version, CreateCurrent}
            };

        public ISnapshotReader Create(Version version, string snapshotLocation, IPathResolver pathResolver,
            ILockPolicy lockPolicy)
        {
            if (dictionary.TryGetValue(version, out var func))
            {
                return func(snapshotLocation, pathResolver, lockPolicy);
            }

            throw new VersionMismatchException(SnapshotConstants.Version, version, $"Snapshot pathResolvier's version doesn't match Reader's version: [this = {SnapshotConstants.Version}, snapshot = {version}]");
        }

        private static ISnapshotReader CreateCurrent(string snapshotLocation,
            IPathResolver pathResolver, ILockPolicy lockPolicy)
        {
            return new SnapshotReaderArchive(snapshotLocation, pathResolver, lockPolicy);
        }

        private static ISnapshotReader Create0_0_0_0(string snapshotLocation, IPathResolver pathResolver,
            ILockPolicy lockPolicy)
        {
            return new ObsoleteConverter.Version0_PolluxBeta.SnapshotReaderConvertingAdapter(
                new Snapshot.Obsolete.Version0_PolluxBeta.Reader.SnapshotReaderArchive(snapshotLocation, pathResolver, lockPolicy),

                                                new ObsoleteConverter.Version0_PolluxBeta.SnapshotConverter(
                                                            new ObsoleteConverter.Version0_PolluxBeta.CommonConverter(),
                                                            new ObsoleteConverter.Version0_PolluxBeta.SiteCollectionConverter()
                                                        )
            );
        }

        private static ISnapshotReader Create2_0_0_0(string snapshotLocation, IPathResolver pathResolver,
            ILockPolicy lockPolicy)
        {
            return new ObsoleteConverter.Version1_Meissa.SnapshotReaderConvertingAdapter(
                new Snapshot.Obsolete.Version1_Meissa.Reader.SnapshotReaderArchive(snapshotLocation, pathResolver, lockPolicy)
            );
        }

        private static ISnapshotReader Create3_0_0_0(string snapshotLocation, IPathResolver pathResolver,
            ILockPolicy lockPolicy)
        {
            return new ObsoleteConverter.Version2_Altais.SnapshotReaderConvertingAdapter(
                new Snapshot.Obsolete.Version2_Altais.Reader.SnapshotReaderArchive(snapshotLocation, pathResolver, lockPolicy)
            );
        }
    }
}
