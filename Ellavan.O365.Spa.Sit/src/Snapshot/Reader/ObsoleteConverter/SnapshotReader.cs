/*
 * Lets callers read snapshots stored through the Obsolete reader interfaces as if they were
 * current ones. For Version0_PolluxBeta, SnapshotReaderConvertingAdapter wraps a reader and a
 * SnapshotConverter. Each Get...Reader call wraps the matching inner reader with the matching
 * converter that SnapshotConverter exposes. For Version1_Meissa,
 * CommonSnapshotReaderConvertingAdapter maps entity sequences through EntityConverter.Convert,
 * while metrics, snapshot info and several lists come from ObsoleteSnapshotConvertingConstants or
 * empty sequences. The snapshot adapter refuses use after Dispose, which also disposes the wrapped
 * reader.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.SiteCollection;
using Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_PolluxBeta;
using Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Meissa;
using Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Meissa.Entity;
using Ellavan.Spa.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter
{
    namespace Version0_PolluxBeta
    {
        internal partial class SnapshotReaderConvertingAdapter : ISnapshotReader, IDisposable
        {
            private readonly ISnapshotConverter _snapshotConverter;
            private readonly Obsolete.Version0_PolluxBeta.Reader.ISnapshotReader _snapshotReader;
            /// <summary>
            /// Set only by Dispose; both Get...Reader methods check it first and throw once it is
            /// true.
            /// </summary>
            private bool _disposed;

            public SnapshotReaderConvertingAdapter(Obsolete.Version0_PolluxBeta.Reader.ISnapshotReader snapshotReader, ISnapshotConverter snapshotConverter)
            {
                _snapshotReader = Throw.IfNullElseReturn(snapshotReader, nameof(snapshotReader));
                _snapshotConverter = Throw.IfNullElseReturn(snapshotConverter, nameof(snapshotConverter));
            }

            public ICommonReader GetCommonSnapshotReader()
            {
                ThrowIfDisposed();
                // A new adapter is built on every call around a fresh inner common reader, so
                // nothing is cached between calls.
                return new CommonReaderConvertingAdapter(_snapshotReader.GetCommonSnapshotReader(),
                                                         _snapshotConverter.CommonSnapshotConverter);
            }

            public ISiteCollectionReader GetSiteCollectionSnapshotReader(int siteCollectionId)
            {
                ThrowIfDisposed();
                // siteCollectionId goes to the wrapped reader unchanged, and a new adapter pairs
                // that site collection's reader with the site collection converter.
                return new SiteCollectionReaderConvertingAdapter(
                    _snapshotReader.GetSiteCollectionSnapshotReader(siteCollectionId),
                    _snapshotConverter.SiteCollectionSnapshotConverter
                );
            }

            /// <summary>
            /// The adapter owns the wrapped reader, so disposing the adapter disposes it too.
            /// </summary>
            private void DisposeUnmanaged() { _snapshotReader?.Dispose(); }

            /// <summary>
            /// Releases the wrapped reader once and marks the adapter disposed. (Lost from the file;
            /// written from DisposeUnmanaged and the disposed check.)
            /// </summary>
            public void Dispose()
            {
                // A repeated Dispose returns here, so the wrapped reader is disposed at most once.
                if (_disposed)
                    return;
                DisposeUnmanaged();
                // The flag is set after the inner dispose, so if that dispose throws, the flag
                // stays false and a later Dispose tries again.
                _disposed = true;
            }

            private void ThrowIfDisposed()
            {
                if (_disposed)
                {
                    throw new ObjectDisposedException(null);
                }
            }
        }

        /// <summary>
        /// Holds the two Version0_PolluxBeta converters that SnapshotReaderConvertingAdapter hands
        /// to its common and site collection adapters and does no conversion itself.
        /// </summary>
        internal class SnapshotConverter : ISnapshotConverter
        {
            private readonly ICommonConverter _commonSnapshotConverter;
            private readonly ISiteCollectionConverter _siteCollectionConverter;

            public SnapshotConverter(ICommonConverter commonSnapshotConverter, ISiteCollectionConverter siteCollectionConverter)
            {
                _commonSnapshotConverter      = Throw.IfNullElseReturn(commonSnapshotConverter     , nameof(commonSnapshotConverter));
                _siteCollectionConverter = Throw.IfNullElseReturn(siteCollectionConverter, nameof(siteCollectionConverter));
            }

            public ICommonConverter CommonSnapshotConverter           => _commonSnapshotConverter;
            public ISiteCollectionConverter SiteCollectionSnapshotConverter => _siteCollectionConverter;
        }
    }

    namespace Version1_Meissa
    {
        /// <summary>
        /// Entity sequences go item by item through EntityConverter.Convert, id lists and the
        /// version come back as the wrapped reader gives them, and the remaining members return
        /// fixed values.
        /// </summary>
        internal class CommonSnapshotReaderConvertingAdapter : ICommonReader
        {
            private readonly Obsolete.Version1_Meissa.Reader.ICommonReader _readerOriginal;
            private readonly EntityConverter _converter;

            public CommonSnapshotReaderConvertingAdapter(
                Obsolete.Version1_Meissa.Reader.ICommonReader readerOriginal,
                EntityConverter converter)
            {
                Throw.IfNull(readerOriginal, nameof(readerOriginal));
                Throw.IfNull(converter, nameof(converter));
                _readerOriginal = readerOriginal;
                _converter = converter;
            }

            public IEnumerable<Level> GetLevels()
            {
                // Select is deferred, so items are converted only as the caller enumerates, and
                // each new enumeration converts the source items again.
                return _readerOriginal.GetLevels().Select(_converter.Convert);
            }

            public IEnumerable<PrincipalMembership> GetPrincipalMemberships()
            {
                return _readerOriginal.GetPrincipalMemberships().Select(_converter.Convert);
            }

            public IEnumerable<Principal> GetPrincipals()
            {
                return _readerOriginal.GetPrincipals().Select(_converter.Convert);
            }

            public CommonMetrics GetCommonMetrics()
            {
                // Comes from ObsoleteSnapshotConvertingConstants, not from the wrapped reader.
                return ObsoleteSnapshotConvertingConstants.Common.CommonMetrics;
            }

            public IEnumerable<int> GetPrincipalsCanShareUsers()
            {
                return _readerOriginal.GetPrincipalsCanShareUsers();
            }

            public IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous()
            {
                return _readerOriginal.GetPrincipalsCanShareUsers();
            }

            public IEnumerable<PrincipalToSourceRelation> GetPrincipalToSourceRelations()
            {
                return _readerOriginal.GetPrincipalToSourceRelations().Select(_converter.Convert);
            }

            public IEnumerable<SiteCollection> GetSiteCollections()
            {
                return _readerOriginal.GetSiteCollections().Select(_converter.Convert);
            }

            public Tenant GetTenant()
            {
                // Unlike the sequence methods, the tenant is read and converted right away on each
                // call.
                return _converter.Convert(_readerOriginal.GetTenant());
            }

            public Version GetVersion()
            {
                return _readerOriginal.GetVersion();
            }

            public IEnumerable<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSources()
            {
                return _readerOriginal.GetWindowsActiveDirectoryPrincipalSources().Select(_converter.Convert);
            }

            public IEnumerable<SnapshotProcessorInfo> GetUsedProcessors()
            {
                // Returns an empty sequence and never calls the wrapped reader; the sharing domain
                // and transit principal methods below do the same.
                return Enumerable.Empty<SnapshotProcessorInfo>();
            }

            public SnapshotInfo GetSnapshotInfo()
            {
                // Also a constant, not read from the wrapped reader.
                return ObsoleteSnapshotConvertingConstants.Common.SnapshotInfo;
            }

            public IEnumerable<string> GetSharingDomainAllowList()
            {
                return Enumerable.Empty<string>();
            }

            public IEnumerable<string> GetSharingDomainBlockList()
            {
                return Enumerable.Empty<string>();
            }

            public IEnumerable<TransitPrincipal> GetTransitPrincipals()
            {
                return Enumerable.Empty<TransitPrincipal>();
            }
        }
    }
}
