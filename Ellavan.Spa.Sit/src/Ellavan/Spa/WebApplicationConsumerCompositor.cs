/*
 * Turns one STWebApplication snapshot into snapshot-writer records: the web application itself,
 * its internal and public alternate URLs, its active zones, its permission policies, and its
 * per-zone anonymous and user policies. CollectWebApplication converts the web application first
 * so that its Id can be passed into every child converter. Each child kind gets a fresh converter
 * per call, wrapped in a ConsumerAdapter around a shared consumer. Each shared consumer is taken
 * from the common snapshot writer the first time it is needed and cached, and
 * DisposeCommonConsumer later disposes the cached ones.
 */
namespace Ellavan.Spa
.Sit.Snapshot.Adapter
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Ellavan.SharePoint.Audit.Services.Interfaces;
	using Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects;
	using Ellavan.Spa.Common;
	using Ellavan.Spa.Common.Consumer;
	using Ellavan.Spa.Common.Converter;
	using Ellavan.Spa.Common.IdGenerator;
	using Ellavan.Spa.Sit.Snapshot.Adapter.Converter;
	using Ellavan.Spa.Sit.Snapshot.Adapter.Entity;
	using Ellavan.Spa.Sit.Snapshot.Entity.Common;
	using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
	using Ellavan.Spa.Sit.Snapshot.Writer;
	using AlternateUrl = Ellavan.Spa.Sit.Snapshot.Entity.Common.AlternateUrl;

	/// <inheritdoc />
	/// <summary>
	/// Server web application consumer compositor  </summary>
	internal partial class WebApplicationConsumerCompositor : IDisposable
	{
		/// <summary>
		/// Supplies the common snapshot writer that every cached consumer is requested from.
		/// </summary>
		private readonly ISnapshotWriter _snapshotWriter;
		/// <summary>
		/// Handed to AlternateUrlConverter, so the same generator serves every web application this
		/// instance collects. The web application converter gets its own generator in the private
		/// constructor.
		/// </summary>
		private readonly IIdGenerator _webApplicationIdGenerator;
		private readonly IIdGenerator _policyIdGenerator;
		private readonly IIdGenerator _principalPolicyIdGenerator;
		private readonly IConverter<STWebApplication, WebApplication> _webAppConverter;

		/// <summary>
		/// Checked by ThrowIfDisposed at the start of CollectWebApplication.
		/// </summary>
		private bool _isDisposed;
		/// <summary>
		/// These stay null until first requested through their getters, so only the consumers
		/// actually used are created and later disposed.
		/// </summary>
		private IDisposableConsumer<PermissionPolicy> _policyConsumer;
		private IDisposableConsumer<Anonymous> _policyAnonymousConsumer;
		private IDisposableConsumer<AlternateUrl> _alternateUrlConsumer;
		private IDisposableConsumer<WebApplication> _webAppConsumer;
		private IDisposableConsumer<PrincipalPolicy> _principalPolicyConsumer;
		private IDisposableConsumer<WebApplicationZone> _webAppZoneConsumer;
		private IDisposableConsumer<PrincipalPolicyPermission> _principalPolicyPermissionConsumer;

		/// <summary>
		/// Chains to the private constructor first, so the id generators and the web application
		/// converter exist before the writer is checked with Throw.IfNullElseReturn and stored.
		/// </summary>
		public WebApplicationConsumerCompositor(ISnapshotWriter snapshotWriter) : this()
		{
			_snapshotWriter = Throw.IfNullElseReturn(snapshotWriter, nameof(snapshotWriter));
		}

		private WebApplicationConsumerCompositor()
		{
			_webApplicationIdGenerator = new IdGeneratorInterlocked();
			_webAppConverter = new WebApplicationConverter(new IdGeneratorInterlocked());
			_policyIdGenerator = new IdGeneratorInterlocked();
			_principalPolicyIdGenerator = new IdGeneratorInterlocked();
		}

		/// <summary>
		/// The children are saved in a fixed order after the web application is put. policyIdMap is
		/// new for each call, so Guid-to-id entries from one web application never reach another.
		/// The permission policies, whose converter receives the map, are saved before the
		/// principal policies, whose permission converter reads the same map. webAppId is set from
		/// the converted web application before any child is saved.
		/// </summary>
		public void CollectWebApplication(STWebApplication webApp, IDictionary<string, int> userIdMap, IDisposableConsumer<Anonymous> anonymousPolicyConsumer, out int webAppId)
		{
			ThrowIfDisposed();

			WebApplication webApplication = _webAppConverter.Convert(webApp);
			CommonWebApplicationConsumer.Put(webApplication);
			webAppId = webApplication.Id;
			Dictionary<Guid, int> policyIdMap = new Dictionary<Guid, int>();

			// Both URL sets go to the same consumer. The AlternateUrlType recorded with each URL
			// is the only thing that tells internal and public URLs apart.
			SaveAlternateUrls(webApp.AlternateUrls, webAppId, AlternateUrlType.Internal);
			SaveAlternateUrls(webApp.PublicUrls, webAppId, AlternateUrlType.Public);

			SaveWebAppZones(webApp.ActiveZones, webAppId);
			SaveWebAppPermissionPolicies(webApp.PermissionPolicies, webAppId, policyIdMap);

			SaveAnonymousPolicies(webApp.ZonePolicies, webAppId, anonymousPolicyConsumer);
			SaveWebAppPrincipalPolicies(webApp.ZonePolicies, webAppId, policyIdMap, userIdMap);
		}

		private void SaveAlternateUrls(ICollection<Ellavan.SharePoint.Audit.Services.Interfaces.AlternateUrl> urls, int webAppId, AlternateUrlType urlType)
		{
			GetAlternateUrlConsumer(webAppId).Put(urls.Select(url => new AlternateUrlWithType(url, urlType)));
		}

		private void SaveWebAppZones(IEnumerable<UrlZone> zones, int webAppId)
		{
			GetWebAppZoneConsumer(webAppId).Put(zones);
		}

		private void SaveWebAppPermissionPolicies(ICollection<PermissionPolicyData> policies, int webAppId, IDictionary<Guid, int> policyIdMap)
		{
			GetPermissionConsumer(webAppId, policyIdMap).Put(policies);
		}

		private void SaveAnonymousPolicies(IDictionary<UrlZone, ZonePolicy> zonePolicies, int webAppId, IDisposableConsumer<Anonymous> anonymousPolicyConsumer)
		{
			// Select is deferred, so one CollectAnonymousPolicy per zone entry is built only when
			// Put enumerates the sequence. An empty zone dictionary puts nothing.
			IEnumerable<CollectAnonymousPolicy> policies = zonePolicies.Select(zonePolicy => new CollectAnonymousPolicy(zonePolicy.Value.AnonymousPolicy, zonePolicy.Value.IsAnonymousAllowed, zonePolicy.Key));
			GetAnonymousPolicyConsumer(webAppId, anonymousPolicyConsumer).Put(policies);
		}

		private void SaveWebAppPrincipalPolicies(IDictionary<UrlZone, ZonePolicy> zonePolicies, int webAppId, IDictionary<Guid, int> policyIdMap, IDictionary<string, int> userIdMap)
		{
			// Flattens the zones' user policies into one sequence, each entry tagged with its
			// zone. For example, two zones with two user policies each give four entries.
			IEnumerable<UserPolicyWithZone> principalPolicies = zonePolicies.SelectMany(zonePolicy => zonePolicy.Value.UserPolicies.Select(userPolicy => new UserPolicyWithZone(zonePolicy.Key, userPolicy)));

			foreach (UserPolicyWithZone policyWithZone in principalPolicies)
			{
				// A new converter is built for each entry, but all of them share
				// _principalPolicyIdGenerator, so ids keep increasing across zones and web
				// applications.
				PrincipalPolicy policy = GetPrincipalPolicyConverter(webAppId, policyId: _principalPolicyIdGenerator, userIdMap).Convert(policyWithZone);
				GetPrincipalPolicyConsumer().Put(policy);

				// Runs after the principal policy is put, and keys its permissions on the Id the
				// converter just assigned. The permission Guids are resolved through policyIdMap,
				// which is why the permission policies are saved earlier in CollectWebApplication.
				GetPrincipalPolicyPermissionConsumer(policy.Id, policyIdMap).Put(policyWithZone.Policy.PermissionPolicies);
			}
		}

		private IConsumer<AlternateUrlWithType> GetAlternateUrlConsumer(int webAppId)
		{
			IConverter<AlternateUrlWithType, AlternateUrl> converter = GetAlternateUrlConverter(webAppId);
			return new ConsumerAdapter<AlternateUrlWithType, AlternateUrl>(GetAlternateUrlConsumer(), converter);
		}

		private IConsumer<UrlZone> GetWebAppZoneConsumer(int webAppId)
		{
			IConverter<UrlZone, WebApplicationZone> converter = GetWebAppZoneConverter(webAppId);
			return new ConsumerAdapter<UrlZone, WebApplicationZone>(GetWebAppZoneConsumer(), converter);
		}

		private IConsumer<PermissionPolicyData> GetPermissionConsumer(int webAppId, IDictionary<Guid, int> policyIdMap)
		{
			IConverter<PermissionPolicyData, PermissionPolicy> converter = GetPermissionPolicyConverter(webAppId, policyIdMap);
			return new ConsumerAdapter<PermissionPolicyData, PermissionPolicy>(GetPolicyConsumer(), converter);
		}

		private IConsumer<CollectAnonymousPolicy> GetAnonymousPolicyConsumer(int webAppId, IDisposableConsumer<Anonymous> policyConsumer)
		{
			IConverter<CollectAnonymousPolicy, Anonymous> converter = GetAnonymousPolicyConverter(webAppId);
			// The anonymous records go to a DisposableConsumerCompositor that combines this
			// instance's cached anonymous-policy consumer with the consumer supplied by the
			// caller.
			return new ConsumerAdapter<CollectAnonymousPolicy, Anonymous>(
				new DisposableConsumerCompositor<Anonymous>(GetPolicyAnonymousConsumer(), policyConsumer), converter);
		}

		private IConsumer<Guid> GetPrincipalPolicyPermissionConsumer(int principalPolicyId, IDictionary<Guid, int> policyIdMap)
		{
			IConverter<Guid, PrincipalPolicyPermission> converter = GetPrincipalPolicyPermissionConverter(principalPolicyId, policyIdMap);
			return new ConsumerAdapter<Guid, PrincipalPolicyPermission>(GetPrincipalPolicyPermissionConsumer(), converter);
		}

		/// <summary>
		/// The first access asks the common snapshot writer for the consumer and caches it in
		/// _webAppConsumer. Later accesses return the cached instance, and the same pattern is used
		/// by the getters below.
		/// </summary>
		private IDisposableConsumer<WebApplication> CommonWebApplicationConsumer => _webAppConsumer ?? (_webAppConsumer = _snapshotWriter.GetCommonSnapshotWriter().GetWebApplicationConsumer());

		private IDisposableConsumer<AlternateUrl> GetAlternateUrlConsumer()
		{
			return _alternateUrlConsumer ?? (_alternateUrlConsumer = _snapshotWriter.GetCommonSnapshotWriter().GetAlternateUrlConsumer());
		}

		private IDisposableConsumer<PermissionPolicy> GetPolicyConsumer()
		{
			return _policyConsumer ?? (_policyConsumer = _snapshotWriter.GetCommonSnapshotWriter().GetPolicyConsumer());
		}

		private IDisposableConsumer<Anonymous> GetPolicyAnonymousConsumer()
		{
			return _policyAnonymousConsumer ?? (_policyAnonymousConsumer = _snapshotWriter.GetCommonSnapshotWriter().GetAnonymousPolicyConsumer());
		}

		private IDisposableConsumer<PrincipalPolicy> GetPrincipalPolicyConsumer()
		{
			return _principalPolicyConsumer ?? (_principalPolicyConsumer = _snapshotWriter.GetCommonSnapshotWriter().GetPrincipalPolicyConsumer());
		}

		private IDisposableConsumer<WebApplicationZone> GetWebAppZoneConsumer()
		{
			return _webAppZoneConsumer ?? (_webAppZoneConsumer = _snapshotWriter.GetCommonSnapshotWriter().GetWebApplicationZoneConsumer());
		}

		private IDisposableConsumer<PrincipalPolicyPermission> GetPrincipalPolicyPermissionConsumer()
		{
			return _principalPolicyPermissionConsumer ?? (_principalPolicyPermissionConsumer = _snapshotWriter.GetCommonSnapshotWriter().GetPrincipalPolicyPermissionConsumer());
		}

		private IConverter<AlternateUrlWithType, AlternateUrl> GetAlternateUrlConverter(int webAppId)
		{
			// Unlike the other converters, which are given only ids and maps, this one also
			// receives _webApplicationIdGenerator.
			return new AlternateUrlConverter(webAppId, _webApplicationIdGenerator);
		}

		private IConverter<UrlZone, WebApplicationZone> GetWebAppZoneConverter(int webAppId)
		{
			return new WebAppZoneConverter(webAppId);
		}

		private IConverter<PermissionPolicyData, PermissionPolicy> GetPermissionPolicyConverter(int webAppId, IDictionary<Guid, int> policyIdMap)
		{
			// Receives the caller's policyIdMap together with the shared _policyIdGenerator.
			return new PolicyConverter(webAppId, _policyIdGenerator, policyIdMap);
		}

		private IConverter<CollectAnonymousPolicy, Anonymous> GetAnonymousPolicyConverter(int webAppId)
		{
			return new AnonymousConverter(webAppId);
		}

		private IConverter<UserPolicyWithZone, PrincipalPolicy> GetPrincipalPolicyConverter(int webAppId, IIdGenerator policyId, IDictionary<string, int> userIdMap)
		{
			return new UserPolicyConverter(webAppId, policyId, userIdMap);
		}

		private IConverter<Guid, PrincipalPolicyPermission> GetPrincipalPolicyPermissionConverter(int principalPolicyId, IDictionary<Guid, int> policyIdMap)
		{
			return new PrincipalPolicyPermissionConverter(principalPolicyId, policyIdMap);
		}

		/// <summary>
		/// The null-conditional calls skip consumers that were never requested, so an instance that
		/// collected nothing disposes nothing. The caller-supplied anonymous consumer is not
		/// disposed here.
		/// </summary>
		private void DisposeCommonConsumer()
		{
			_policyConsumer?.Dispose();
			_alternateUrlConsumer?.Dispose();
			_webAppConsumer?.Dispose();
			_policyAnonymousConsumer?.Dispose();
			_principalPolicyConsumer?.Dispose();
			_webAppZoneConsumer?.Dispose();
			_principalPolicyPermissionConsumer?.Dispose();
		}

		private void ThrowIfDisposed()
		{
			if (_isDisposed)
			{
				// A null object name is passed, so the exception carries no object name.
				throw new ObjectDisposedException(null);
			}
		}
	}
}
