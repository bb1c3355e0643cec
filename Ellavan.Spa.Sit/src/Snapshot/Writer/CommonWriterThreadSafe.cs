using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Sit.Snapshot.Entity.Common;

namespace Ellavan.Spa.Sit.Snapshot.Writer
{
	/// <summary>
	/// The common writer thread safe.
	/// </summary>
	/// <seealso cref="Ellavan.Spa.Sit.Snapshot.Writer.ICommonWriter"/>
	internal class CommonWriterThreadSafe : ICommonWriter
	{
		#region Fields

		/// <summary>
		/// This wrapper adds locking only and no caching; every Get call asks this inner writer
		/// again.
		/// </summary>
		private readonly ICommonWriter innerWriter;
		#endregion

		#region Constructors

		/// <summary>
		/// The common writer thread safe.
		/// </summary>
		/// <param name="writer">
		/// The writer.
		/// </param>
		public CommonWriterThreadSafe(ICommonWriter writer)
		{
			// The null check runs here, so a missing writer is reported when the wrapper is built,
			// not on the first Get call.
			innerWriter = Ellavan.Common.Sit.Throw.IfNullElseReturn(writer, "Common Writer must not be null.");
		}

		#endregion

		#region ICommonWriter implementation
		/// <summary>
		/// The get farm consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<Farm> GetFarmConsumer()
		{
			// Each call returns a new decorator, even when the inner writer hands back the same
			// cached consumer. Thread safety therefore depends on that decorator guarding the
			// shared inner consumer, not only its own wrapper instance. Wrapping this class around
			// the cache gives consumers that are created once and then shared safely between
			// threads.
			return new DisposableConsumerThreadSafeDecorator<Farm>(innerWriter.GetFarmConsumer());
		}

		/// <summary>
		/// The get level consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<Level> GetLevelConsumer()
		{
			// The level consumer is wrapped in a new decorator on every call, like the farm
			// consumer.
			return new DisposableConsumerThreadSafeDecorator<Level>(innerWriter.GetLevelConsumer());
		}

		/// <summary>
		/// The get policy consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<PermissionPolicy> GetPolicyConsumer()
		{
			return new DisposableConsumerThreadSafeDecorator<PermissionPolicy>(innerWriter.GetPolicyConsumer());
		}

		/// <summary>
		/// The get principal consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<Principal> GetPrincipalConsumer()
		{
			return new DisposableConsumerThreadSafeDecorator<Principal>(innerWriter.GetPrincipalConsumer());
		}

		/// <summary>
		/// The get principal membership consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<PrincipalMembership> GetPrincipalMembershipConsumer()
		{
			// Disposing a returned decorator is expected to reach the inner consumer, which the
			// cache may share with other callers.
			return new DisposableConsumerThreadSafeDecorator<PrincipalMembership>(innerWriter.GetPrincipalMembershipConsumer());
		}

		/// <summary>
		/// The get alternate url consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<AlternateUrl> GetAlternateUrlConsumer()
		{
			return new DisposableConsumerThreadSafeDecorator<AlternateUrl>(innerWriter.GetAlternateUrlConsumer());
		}

		/// <summary>
		/// The get common metrics consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<CommonMetrics> GetCommonMetricsConsumer()
		{
			return new DisposableConsumerThreadSafeDecorator<CommonMetrics>(innerWriter.GetCommonMetricsConsumer());
		}

		/// <summary>
		/// The get anonymous policy consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<Anonymous> GetAnonymousPolicyConsumer()
		{
			return new DisposableConsumerThreadSafeDecorator<Anonymous>(innerWriter.GetAnonymousPolicyConsumer());
		}

		/// <summary>
		/// The get principal policy consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<PrincipalPolicy> GetPrincipalPolicyConsumer()
		{
			return new DisposableConsumerThreadSafeDecorator<PrincipalPolicy>(innerWriter.GetPrincipalPolicyConsumer());
		}

		/// <summary>
		/// The get transit principal consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<TransitPrincipal> GetTransitPrincipalConsumer()
		{
			return new DisposableConsumerThreadSafeDecorator<TransitPrincipal>(innerWriter.GetTransitPrincipalConsumer());
		}

		/// <summary>
		/// The get site collection consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<SiteCollection> GetSiteCollectionConsumer()
		{
			return new DisposableConsumerThreadSafeDecorator<SiteCollection>(innerWriter.GetSiteCollectionConsumer());
		}

		/// <summary>
		/// The get web application consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<WebApplication> GetWebApplicationConsumer()
		{
			return new DisposableConsumerThreadSafeDecorator<WebApplication>(innerWriter.GetWebApplicationConsumer());
		}

		/// <summary>
		/// The get web application zone consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<WebApplicationZone> GetWebApplicationZoneConsumer()
		{
			return new DisposableConsumerThreadSafeDecorator<WebApplicationZone>(innerWriter.GetWebApplicationZoneConsumer());
		}

		/// <summary>
		/// The get principal policy permission consumer.
		/// </summary>
		/// <returns>
		/// The <see cref="IDisposableConsumer{T}"/>.
		/// </returns>
		public IDisposableConsumer<PrincipalPolicyPermission> GetPrincipalPolicyPermissionConsumer()
		{
			// When callers expect one shared instance, callers should keep the decorator they get,
			// because a second call gives a different wrapper object.
			return new DisposableConsumerThreadSafeDecorator<PrincipalPolicyPermission>(innerWriter.GetPrincipalPolicyPermissionConsumer());
		}

		#endregion
	}
}
