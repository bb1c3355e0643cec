/*
 * Adapts an older common snapshot reader to the current ICommonReader interface by passing each
 * query to the wrapped reader and mapping the entities it returns through an EntityConverter.
 * Collections are converted lazily with LINQ Select, so conversion runs only as callers enumerate,
 * and each new enumeration queries the wrapped reader again. Id lists, domain lists and the
 * version pass through unchanged. Metrics and snapshot info come from fixed constants instead of
 * the older reader.
 */
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;

namespace Ellavan.O365.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version2_Altais
{
    ///<summary>Обертка снапшот-ридера 2рой версии Alitas со снапшот-ридер 3ьей версии Bariloche.
    ///Конвертирует объекты из 2рой версии в 3ью версию.
    ///</summary>
    internal class CommonSnapshotReaderConvertingAdapter : ICommonReader
    {
        private readonly Obsolete.Version2_Altais.Reader.ICommonReader m_SnapshotReader;
        private readonly EntityConverter m_Converter;

        /// <summary>
        /// Both arguments are required. A null for either throws through Throw.IfNull before any
        /// field is set, so the other methods never need to check them.
        /// </summary>
        public CommonSnapshotReaderConvertingAdapter(Obsolete.Version2_Altais.Reader.ICommonReader snapshotReader, EntityConverter converter)
        {
            Throw.IfNull(snapshotReader, nameof(snapshotReader));
            Throw.IfNull(converter, nameof(converter));

            m_SnapshotReader = snapshotReader;
            m_Converter = converter;
        }
        public IEnumerable<Level> GetLevels()
        {
            // Select defers the work, so an exception thrown by a conversion appears while the
            // caller enumerates, not when this method returns.
            return m_SnapshotReader.GetLevels().Select(ConvertLevel);
        }
        public IEnumerable<PrincipalMembership> GetPrincipalMemberships()
        {
            return m_SnapshotReader.GetPrincipalMemberships().Select(ConvertPrincipalMembership);

        }
        public IEnumerable<Principal> GetPrincipals()
        {
            return m_SnapshotReader.GetPrincipals().Select(ConvertPrincipal);
        }
        /// <summary>
        /// The older reader is never asked for metrics. Every call returns the same shared
        /// constant.
        /// </summary>
        public CommonMetrics GetCommonMetrics()
        {
            return ObsoleteSnapshotConvertingConstants.Common.CommonMetrics;
        }
        public IEnumerable<int> GetPrincipalsCanShareUsers()
        {
            // Plain integer ids need no conversion, so the older reader's sequence is returned as
            // is.
            return m_SnapshotReader.GetPrincipalsCanShareUsers();
        }
        public IEnumerable<int> GetPrincipalsCanShareUsersAndAnonymous()
        {
            return m_SnapshotReader.GetPrincipalsCanShareUsersAndAnonymous();
        }
        public IEnumerable<PrincipalToSourceRelation> GetPrincipalToSourceRelations()
        {
            // The method group binds to the Convert overload that takes the older
            // PrincipalToSourceRelation type. The same pattern applies to the site collection and
            // source methods below.
            return m_SnapshotReader.GetPrincipalToSourceRelations().Select(m_Converter.Convert);
        }
        public IEnumerable<SiteCollection> GetSiteCollections()
        {
            return m_SnapshotReader.GetSiteCollections().Select(m_Converter.Convert);
        }
        public Tenant GetTenant()
        {
            // The tenant is a single object, so it is converted as soon as this method is called,
            // unlike the lazy collections.
            return m_Converter.Convert(m_SnapshotReader.GetTenant());
        }
        public Version GetVersion()
        {
            // The version comes from the older reader and is not replaced by a constant, unlike
            // metrics and snapshot info.
            return m_SnapshotReader.GetVersion();
        }
        public IEnumerable<WindowsActiveDirectoryPrincipalSource> GetWindowsActiveDirectoryPrincipalSources()
        {
            return m_SnapshotReader.GetWindowsActiveDirectoryPrincipalSources().Select(m_Converter.Convert);
        }
        public IEnumerable<SnapshotProcessorInfo> GetUsedProcessors()
        {
            return m_SnapshotReader.GetUsedProcessors().Select(ConvertProcessor);
        }
        public SnapshotInfo GetSnapshotInfo()
        {
            // Like the metrics, this is a fixed constant and is not read from the wrapped
            // snapshot.
            return ObsoleteSnapshotConvertingConstants.Common.SnapshotInfo;
        }
        public IEnumerable<string> GetSharingDomainAllowList()
        {
            return m_SnapshotReader.GetSharingDomainAllowList();
        }
        public IEnumerable<string> GetSharingDomainBlockList()
        {
            return m_SnapshotReader.GetSharingDomainBlockList();
        }
        public IEnumerable<TransitPrincipal> GetTransitPrincipals()
        {
            return m_SnapshotReader.GetTransitPrincipals().Select(ConvertTransitPrincipal);
        }

        /// <summary>
        /// Each private helper below only forwards to the EntityConverter.Convert overload for its
        /// older entity type.
        /// </summary>
        private Level ConvertLevel(Obsolete.Version2_Altais.Entity.Common.Level obsoleteLevel)
        {
            return m_Converter.Convert(obsoleteLevel);
        }
        private PrincipalMembership ConvertPrincipalMembership(Obsolete.Version2_Altais.Entity.Common.PrincipalMembership obsolete)
        {
            return m_Converter.Convert(obsolete);
        }
        private Principal ConvertPrincipal(Obsolete.Version2_Altais.Entity.Common.Principal obsolete)
        {
            return m_Converter.Convert(obsolete);
        }
        private SnapshotProcessorInfo ConvertProcessor(Obsolete.Version2_Altais.Entity.Common.SnapshotProcessorInfo obsolete)
        {
            return m_Converter.Convert(obsolete);
        }
        private TransitPrincipal ConvertTransitPrincipal(Obsolete.Version2_Altais.Entity.Common.TransitPrincipal obsolete)
        {
            return m_Converter.Convert(obsolete);
        }
    }
}
