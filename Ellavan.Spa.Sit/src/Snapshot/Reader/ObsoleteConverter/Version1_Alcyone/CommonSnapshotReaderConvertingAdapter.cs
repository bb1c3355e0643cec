/*
 * Exposes snapshot data stored in the Alcyone (version 1) format through the current
 * ICommonSnapshotReader interface. Each public getter asks the obsolete reader for its source,
 * then routes every entity through the matching converter from ICommonSnapshotConverter. Single
 * values (farm, metrics) are handed to ProviderFunction as method groups, so the getter itself
 * never reads or converts them. Collections are mapped with a lazy LINQ Select, so conversion runs
 * only as the result is enumerated, and again on each enumeration. Version is passed through
 * unchanged because the old and new interfaces share the System.Version type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;
using ObsoleteCommonSnapshotReader = Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Reader.ICommonSnapshotReader;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Alcyone
{
	/// <summary>
	/// Internal adapter, so callers only see it as an ICommonSnapshotReader; it keeps no state
	/// beyond the two dependencies.
	/// </summary>
	internal class CommonSnapshotReaderConvertingAdapter :
		ICommonSnapshotReader
	{
		/// <summary>
		/// Source of all raw data; every getter reads from it and never writes to it.
		/// </summary>
		private readonly ObsoleteCommonSnapshotReader commonSnapshotReader;
		/// <summary>
		/// Supplies one converter per entity type; the private Convert methods ask it for a
		/// converter on every call rather than caching one.
		/// </summary>
		private readonly ICommonSnapshotConverter commonSnapshotConverter;

		public CommonSnapshotReaderConvertingAdapter(
			ObsoleteCommonSnapshotReader commonSnapshotReader,
			ICommonSnapshotConverter commonSnapshotConverter)
		{
			// Both dependencies pass through Throw.IfNullElseReturn before being stored, so the
			// adapter is not built around missing parts.
			this.commonSnapshotReader = Throw.IfNullElseReturn(commonSnapshotReader);
			this.commonSnapshotConverter = Throw.IfNullElseReturn(commonSnapshotConverter);
		}

		/// <summary>
		/// Hands over ConvertFarm unevaluated, so the old farm provider is not touched when this
		/// getter runs.
		/// </summary>
		public IProvider<Farm> GetFarmProvider()
		{
			return new ProviderFunction<Farm>(this.ConvertFarm);
		}

		public IProvider<Version> GetVersionProvider()
		{
			// GetVersionProvider on the old reader runs now to bind its Get method, but Get itself
			// is not invoked here, and no converter is involved.
			return new ProviderFunction<Version>(this.commonSnapshotReader.GetVersionProvider().Get);
		}

		public IProvider<CommonMetrics> GetCommonMetricsProvider()
		{
			// Same deferred pattern as the farm: ConvertCommonMetrics runs only when the returned
			// provider is asked for its value.
			return new ProviderFunction<CommonMetrics>(this.ConvertCommonMetrics);
		}

		public IEnumerable<Level> GetLevelProvider()
		{
			// The old reader's collection is fetched eagerly here; only the per-item conversion
			// below is deferred.
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.Level> levelProvider = this.commonSnapshotReader.GetLevelProvider();
			// Select is lazy: an empty source yields an empty result without ever calling
			// ConvertLevel, and enumerating twice converts every level twice.
			return levelProvider.Select(this.ConvertLevel);
		}

		public IEnumerable<PermissionPolicy> GetPolicyProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.PermissionPolicy> policyProvider = this.commonSnapshotReader.GetPolicyProvider();
			// Maps old permission policies through ConvertPolicy; the new interface names this
			// collection "Policy" while the element type is PermissionPolicy.
			return policyProvider.Select(this.ConvertPolicy);
		}

		public IEnumerable<Principal> GetPrincipalProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.Principal> principalProvider = this.commonSnapshotReader.GetPrincipalProvider();
			return principalProvider.Select(this.ConvertPrincipal);
		}

		public IEnumerable<AlternateUrl> GetAlternateUrlProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.AlternateUrl> alternateUrlProvider = this.commonSnapshotReader.GetAlternateUrlProvider();
			return alternateUrlProvider.Select(this.ConvertAlternateUrl);
		}

		public IEnumerable<WebApplication> GetWebApplicationProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.WebApplication> webApplicationProvider = this.commonSnapshotReader.GetWebApplicationProvider();
			return webApplicationProvider.Select(this.ConvertWebApplication);
		}

		public IEnumerable<SiteCollection> GetSiteCollectionProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.SiteCollection> siteCollectionProvider = this.commonSnapshotReader.GetSiteCollectionProvider();
			return siteCollectionProvider.Select(this.ConvertSiteCollection);
		}

		public IEnumerable<Anonymous> GetAnonymousPolicyProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.Anonymous> anonymousPolicyProvider = this.commonSnapshotReader.GetAnonymousPolicyProvider();
			// The getter is named for anonymous policies, but the elements are of the Anonymous
			// entity type in both models.
			return anonymousPolicyProvider.Select(this.ConvertAnonymousPolicy);
		}

		public IEnumerable<PrincipalPolicy> GetPrincipalPolicyProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.PrincipalPolicy> principalPolicyProvider = this.commonSnapshotReader.GetPrincipalPolicyProvider();
			return principalPolicyProvider.Select(this.ConvertPrincipalPolicy);
		}

		public IEnumerable<TransitPrincipal> GetTransitPrincipalProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.TransitPrincipal> transitPrincipalProvider = this.commonSnapshotReader.GetTransitPrincipalProvider();
			// Transit principals follow the same fetch-then-lazy-map pattern as every other
			// collection getter here.
			return transitPrincipalProvider.Select(this.ConvertTransitPrincipal);
		}

		public IEnumerable<WebApplicationZone> GetWebApplicationZoneProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.WebApplicationZone> webApplicationZoneProvider = this.commonSnapshotReader.GetWebApplicationZoneProvider();
			return webApplicationZoneProvider.Select(this.ConvertWebApplicationZone);
		}

		public IEnumerable<PrincipalMembership> GetPrincipalMembershipProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.PrincipalMembership> principalMembershipProvider = this.commonSnapshotReader.GetPrincipalMembershipProvider();
			return principalMembershipProvider.Select(this.ConvertPrincipalMembership);
		}

		public IEnumerable<PrincipalPolicyPermission> GetPrincipalPolicyPermissionProvider()
		{
			IEnumerable<Obsolete.Version1_Alcyone.Entity.Common.PrincipalPolicyPermission> principalPolicyPermissionProvider = this.commonSnapshotReader.GetPrincipalPolicyPermissionProvider();
			// The last collection getter; all of them share one shape, so adding an entity type
			// means a getter here plus a private Convert method below.
			return principalPolicyPermissionProvider.Select(this.ConvertPrincipalPolicyPermission);
		}

		/// <summary>
		/// Called only through the provider built in GetFarmProvider, at the moment its value is
		/// requested.
		/// </summary>
		private Farm ConvertFarm()
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.Farm, Farm> farmConverter = commonSnapshotConverter.GetFarmConverter();
			// Reads the old farm at call time, so each request converts a fresh value from the
			// obsolete reader rather than reusing an earlier result.
			return farmConverter.Convert(this.commonSnapshotReader.GetFarmProvider().Get());
		}

		/// <summary>
		/// Backs GetCommonMetricsProvider; like ConvertFarm it resolves both the converter and the
		/// old value only when invoked.
		/// </summary>
		private CommonMetrics ConvertCommonMetrics()
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.CommonMetrics, CommonMetrics> commonMetricsConverter = commonSnapshotConverter.GetCommonMetricsConverter();
			// The old metrics provider is obtained and read inside this call, not when the adapter
			// is constructed.
			return commonMetricsConverter.Convert(this.commonSnapshotReader.GetCommonMetricsProvider().Get());
		}

		/// <summary>
		/// Used as the Select projection for levels, so it runs once per element during
		/// enumeration.
		/// </summary>
		private Level ConvertLevel(Obsolete.Version1_Alcyone.Entity.Common.Level level)
		{
			// The converter is resolved per element; with three levels, GetLevelConverter is
			// called three times during one enumeration.
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.Level, Level> levelConverter = commonSnapshotConverter.GetLevelConverter();
			return levelConverter.Convert(level);
		}

		/// <summary>
		/// The old element is passed straight to the converter; this method adds no checks or
		/// defaults of its own.
		/// </summary>
		private PermissionPolicy ConvertPolicy(Obsolete.Version1_Alcyone.Entity.Common.PermissionPolicy permissionPolicy)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.PermissionPolicy, PermissionPolicy> policyConverter = commonSnapshotConverter.GetPolicyConverter();
			return policyConverter.Convert(permissionPolicy);
		}

		private Principal ConvertPrincipal(Obsolete.Version1_Alcyone.Entity.Common.Principal principal)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.Principal, Principal> principalConverter = commonSnapshotConverter.GetPrincipalConverter();
			return principalConverter.Convert(principal);
		}

		private AlternateUrl ConvertAlternateUrl(Obsolete.Version1_Alcyone.Entity.Common.AlternateUrl alternateUrl)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.AlternateUrl, AlternateUrl> alternateUrlConverter = commonSnapshotConverter.GetAlternateUrlConverter();
			return alternateUrlConverter.Convert(alternateUrl);
		}

		private WebApplication ConvertWebApplication(Obsolete.Version1_Alcyone.Entity.Common.WebApplication webApplication)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.WebApplication, WebApplication> webApplicationConverter = commonSnapshotConverter.GetWebApplicationConverter();
			return webApplicationConverter.Convert(webApplication);
		}

		private SiteCollection ConvertSiteCollection(Obsolete.Version1_Alcyone.Entity.Common.SiteCollection siteCollection)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.SiteCollection, SiteCollection> siteCollectionConverter = commonSnapshotConverter.GetSiteCollectionConverter();
			return siteCollectionConverter.Convert(siteCollection);
		}

		private Anonymous ConvertAnonymousPolicy(Obsolete.Version1_Alcyone.Entity.Common.Anonymous anonymous)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.Anonymous, Anonymous> anonymousPolicyConverter = commonSnapshotConverter.GetAnonymousPolicyConverter();
			return anonymousPolicyConverter.Convert(anonymous);
		}

		/// <summary>
		/// Principal policies and their permissions convert separately, each through its own
		/// converter.
		/// </summary>
		private PrincipalPolicy ConvertPrincipalPolicy(Obsolete.Version1_Alcyone.Entity.Common.PrincipalPolicy principalPolicy)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.PrincipalPolicy, PrincipalPolicy> principalPolicyConverter = commonSnapshotConverter.GetPrincipalPolicyConverter();
			return principalPolicyConverter.Convert(principalPolicy);
		}

		private TransitPrincipal ConvertTransitPrincipal(Obsolete.Version1_Alcyone.Entity.Common.TransitPrincipal transitPrincipal)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.TransitPrincipal, TransitPrincipal> transitPrincipalConverter = commonSnapshotConverter.GetTransitPrincipalConverter();
			return transitPrincipalConverter.Convert(transitPrincipal);
		}

		private WebApplicationZone ConvertWebApplicationZone(Obsolete.Version1_Alcyone.Entity.Common.WebApplicationZone webApplicationZone)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.WebApplicationZone, WebApplicationZone> webApplicationZoneConverter = commonSnapshotConverter.GetWebApplicationZoneConverter();
			return webApplicationZoneConverter.Convert(webApplicationZone);
		}

		/// <summary>
		/// Membership entries are converted one by one, like every other collection element in this
		/// adapter.
		/// </summary>
		private PrincipalMembership ConvertPrincipalMembership(Obsolete.Version1_Alcyone.Entity.Common.PrincipalMembership principalMembership)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.PrincipalMembership, PrincipalMembership> principalMembershipConverter = commonSnapshotConverter.GetPrincipalMembershipConverter();
			return principalMembershipConverter.Convert(principalMembership);
		}

		/// <summary>
		/// Final projection method; like the others it only pairs an obsolete entity with its
		/// converter and returns the converted value.
		/// </summary>
		private PrincipalPolicyPermission ConvertPrincipalPolicyPermission(Obsolete.Version1_Alcyone.Entity.Common.PrincipalPolicyPermission principalPolicyPermission)
		{
			IConverter<Obsolete.Version1_Alcyone.Entity.Common.PrincipalPolicyPermission, PrincipalPolicyPermission> principalPolicyPermissionConverter = commonSnapshotConverter.GetPrincipalPolicyPermissionConverter();
			// Whatever the converter returns, including any exception it raises, reaches the
			// caller during enumeration, not when GetPrincipalPolicyPermissionProvider is called.
			return principalPolicyPermissionConverter.Convert(principalPolicyPermission);
		}
	}
}
