using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
	/// <summary>
	/// The common writer cache.
	/// </summary>
	/// <seealso cref="Ellavan.Spa.Sit.Snapshot.Writer.ICommonWriter"/>
	internal class CommonWriterCache : ICommonWriter
	{
		#region Fields

		/// <summary>
		/// Each consumer type has its own provider, so creating one consumer never creates another.
		/// The inner writer is not kept as a field; it is reachable only through these provider
		/// delegates.
		/// </summary>
		private readonly IProvider<IDisposableConsumer<Farm>> farmConsumerProvider;
		private readonly IProvider<IDisposableConsumer<Level>> levelConsumerProvider;
		private readonly IProvider<IDisposableConsumer<PermissionPolicy>> policyConsumerProvider;
		private readonly IProvider<IDisposableConsumer<Principal>> principalConsumerProvider;
		private readonly IProvider<IDisposableConsumer<PrincipalMembership>> principalMembershipConsumerProvider;
		private readonly IProvider<IDisposableConsumer<AlternateUrl>> alternateUrlConsumerProvider;
		private readonly IProvider<IDisposableConsumer<CommonMetrics>> commonMetricsConsumerProvider;
		private readonly IProvider<IDisposableConsumer<Anonymous>> anonymousPolicyConsumerProvider;
		private readonly IProvider<IDisposableConsumer<PrincipalPolicy>> principalPolicyConsumerProvider;
		private readonly IProvider<IDisposableConsumer<TransitPrincipal>> transitPrincipalConsumerProvider;
		private readonly IProvider<IDisposableConsumer<SiteCollection>> siteCollectionConsumerProvider;
		private readonly IProvider<IDisposableConsumer<WebApplication>> webApplicationConsumerProvider;
		private readonly IProvider<IDisposableConsumer<WebApplicationZone>> webApplicationZoneConsumerProvider;
		private readonly IProvider<IDisposableConsumer<PrincipalPolicyPermission>> principalPolicyPermissionConsumerProvider;

		#endregion

		#region Constructors

		/// <summary>
		///  Initializes a new instance of the <see cref="CommonWriterCache"/> class.
		/// </summary>
		/// <param name="writer">
		/// The writer.
		/// </param>
		public CommonWriterCache(ICommonWriter writer)
		{
			// Only method group delegates are stored here, so the inner writer creates no consumer
			// until the matching Get method is first called. The writer is not null-checked here;
			// a null writer fails at once when the first delegate is bound, with a
			// NullReferenceException rather than a descriptive message.
			farmConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<Farm>>(writer.GetFarmConsumer);
			// The order of these assignments does not matter, because nothing is created until
			// first use; consumers are created in the order their Get methods are first called.
			levelConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<Level>>(writer.GetLevelConsumer);
			policyConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<PermissionPolicy>>(writer.GetPolicyConsumer);
			principalConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<Principal>>(writer.GetPrincipalConsumer);
			principalMembershipConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<PrincipalMembership>>(writer.GetPrincipalMembershipConsumer);
			alternateUrlConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<AlternateUrl>>(writer.GetAlternateUrlConsumer);
			commonMetricsConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<CommonMetrics>>(writer.GetCommonMetricsConsumer);
			anonymousPolicyConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<Anonymous>>(writer.GetAnonymousPolicyConsumer);
			principalPolicyConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<PrincipalPolicy>>(writer.GetPrincipalPolicyConsumer);
			transitPrincipalConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<TransitPrincipal>>(writer.GetTransitPrincipalConsumer);
			siteCollectionConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<SiteCollection>>(writer.GetSiteCollectionConsumer);
			webApplicationConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<WebApplication>>(writer.GetWebApplicationConsumer);
			webApplicationZoneConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<WebApplicationZone>>(writer.GetWebApplicationZoneConsumer);
			principalPolicyPermissionConsumerProvider = new LazyInitializationProvider<IDisposableConsumer<PrincipalPolicyPermission>>(writer.GetPrincipalPolicyPermissionConsumer);
		}

		#endregion

		#region  Implementation of ICommonWriter

		/// <summary>
		/// The get farm consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<Farm> GetFarmConsumer()
		{
			// Every call after the first returns the same cached consumer instance. A caller that
			// disposes it therefore disposes it for every other caller of this cache.
			return farmConsumerProvider.Get();
		}

		/// <summary>
		/// The get level consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<Level> GetLevelConsumer()
		{
			// Like the farm consumer, this returns one shared instance created once on first use.
			return levelConsumerProvider.Get();
		}

		/// <summary>
		/// The get policy consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<PermissionPolicy> GetPolicyConsumer()
		{
			return policyConsumerProvider.Get();
		}

		/// <summary>
		/// The get principal consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<Principal> GetPrincipalConsumer()
		{
			return principalConsumerProvider.Get();
		}

		/// <summary>
		/// The get principal membership consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer()
		{
			return principalMembershipConsumerProvider.Get();
		}

		/// <summary>
		/// The get alternate url consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<AlternateUrl> GetAlternateUrlConsumer()
		{
			return alternateUrlConsumerProvider.Get();
		}

		/// <summary>
		/// The get common metrics consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<CommonMetrics> GetCommonMetricsConsumer()
		{
			// The metrics consumer is cached in the same way, so every caller writes into one
			// shared instance.
			return commonMetricsConsumerProvider.Get();
		}

		/// <summary>
		/// The get anonymous policy consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<Anonymous> GetAnonymousPolicyConsumer()
		{
			return anonymousPolicyConsumerProvider.Get();
		}

		/// <summary>
		/// The get principal policy consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<PrincipalPolicy> GetPrincipalPolicyConsumer()
		{
			return principalPolicyConsumerProvider.Get();
		}

		/// <summary>
		/// The get transit principal consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer()
		{
			return transitPrincipalConsumerProvider.Get();
		}

		/// <summary>
		/// The get site collection consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<SiteCollection> GetSiteCollectionConsumer()
		{
			return siteCollectionConsumerProvider.Get();
		}

		/// <summary>
		/// The get web application consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<WebApplication> GetWebApplicationConsumer()
		{
			return webApplicationConsumerProvider.Get();
		}

		/// <summary>
		/// The get web application zone consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<WebApplicationZone> GetWebApplicationZoneConsumer()
		{
			return webApplicationZoneConsumerProvider.Get();
		}

		/// <summary>
		/// The get principal policy permission consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<PrincipalPolicyPermission> GetPrincipalPolicyPermissionConsumer()
		{
			// If the inner writer throws while creating a consumer, what a later call returns
			// depends on how the lazy provider handles failed initialization.
			return principalPolicyPermissionConsumerProvider.Get();
		}

		#endregion
	}
}
