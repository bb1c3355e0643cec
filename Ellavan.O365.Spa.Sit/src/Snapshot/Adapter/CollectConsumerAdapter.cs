/*
 * Turns collected tenant, principal, membership and site collection data into entries on the
 * snapshot writer's consumers. The constructors build one PrincipalIdGenerator and a map of
 * permission level ids, and every returned consumer shares them. GetPrincipalConsumer and
 * GetMembershipConsumer drop elements with negative ids before conversion.
 * GetSiteCollectionConsumer(tenant) writes the tenant and its domain lists at once, but keeps the
 * two sharing-group lists until Dispose. Dispose then turns those lists into principal ids before
 * it disposes the id generator and the writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.Spa.Sit.Collect.Consumer;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.Entity;
using Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Common;
using Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.O365.Spa.Sit.Snapshot.Writer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Consumer;
using Ellavan.Spa.Common.Converter;
using Ellavan.Spa.Common.IdGenerator;
using Ellavan.Spa.Common.Provider;
using MPrincipal = Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor.MPrincipal;
using MRelation = Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor.MRelation;
using Principal = Ellavan.O365.Spa.Sit.Snapshot.Entity.Common.Principal;
using Tenant = Ellavan.O365.Spa.Sit.Collect.ObjectModel.Tenant;
using PrincipalType = Ellavan.O365.Spa.Sit.Snapshot.Entity.Enums.PrincipalType;
using Level = Ellavan.O365.Spa.Sit.Snapshot.Entity.Common.Level;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter
{
	internal class CollectConsumerAdapter : ICollectConsumer
	{
		/// <summary>
		/// The public constructor chains to the private one first, so the permission level maps
		/// exist before the principal id machinery is built.
		/// </summary>
		public CollectConsumerAdapter(ISnapshotWriter snapshotWriter)
			: this()
		{
			this.snapshotWriter = Throw.IfNullElseReturn(snapshotWriter);

			// This counter is built with 1, while the placeholder principal from
			// FakeAnonymousPrincipalNotification is written with id 0.
			var interlockedIdGenerator = new IdGeneratorInterlocked(1);
			this.siteCollectionPrincipalsConsumer = new SiteCollectionPrincipalsConsumer(new MonitorResourceLock());
			// The lazy providers fetch the principal and transit principal consumers only when the
			// generator first asks for them. siteCollectionPrincipalsConsumer is also handed to
			// SiteCollectionConsumerAdapter, so both share it.
			this.idGenerator = new PrincipalIdGenerator(
				interlockedIdGenerator,
				new LazyInitializationProvider<IConsumer<Principal>>(() => snapshotWriter.GetCommonSnapshotWriter().GetPrincipalConsumer()),
				new LazyInitializationProvider<IConsumer<TransitPrincipal>>(() => snapshotWriter.GetCommonSnapshotWriter().GetTransitPrincipalConsumer()),
				this.siteCollectionPrincipalsConsumer,
				new MonitorResourceLock()
			);
		}

		CollectConsumerAdapter()
		{
			this.webPermissionLevelIdMap = new Dictionary<SpoWebIdPermissionLevelId, int>(SpoWebIdPermissionLevelIdComparer.GetInstance());

			// Keys are compared by mask and name only, not by web, so an identical level on
			// several webs gets one id.
			var idGenerator = new MapContextIdGenerator<SpoWebPermissionLevel>(new Dictionary<SpoWebPermissionLevel, int>(SpoWebPermissionLevelComparer.GetInstance()));
			this.webPermissionLevelContextIdGenerator = new ContextIdGeneratorDecorator<SpoWebPermissionLevel>(idGenerator)
			{
				AfterGenerateId = (permissionLevel, id) =>
				{
					// The id is also stored under the pair (web id, level id), in the dictionary
					// that GetSiteCollectionConsumer wraps for lookups. For example, if webs A and
					// B both have a level named Read with the same mask and given id 7, both (A,
					// levelId) and (B, levelId) map to 7.
					var webIdLevelId = new SpoWebIdPermissionLevelId(permissionLevel.Web.Id, permissionLevel.PermissionLevel.Id);
					this.webPermissionLevelIdMap[webIdLevelId] = id;

					return id;
				}
			};
		}

		public IMembershipConsumer GetMembershipConsumer()
		{
			var consumer = this.snapshotWriter.GetCommonSnapshotWriter().GetPrincipalMembershipConsumer();

			// MembershipConsumer drops relations with a negative child or parent before they reach
			// the converter.
			return new MembershipConsumer(
				new DisposableConsumerAdapter<MRelation, PrincipalMembership>(
					consumer,
					new MembershipConverter(this.idGenerator)
				)
			);
		}

		public IPrincipalConsumer GetPrincipalConsumer()
		{
			var principalConsumer = this.snapshotWriter.GetCommonSnapshotWriter().GetPrincipalConsumer();
			// The placeholder goes straight to the writer's principal consumer, ahead of any
			// collected principal.
			FakeAnonymousPrincipalNotification(principalConsumer);

			var consumer = new ConsumerAdapter<MPrincipal, Principal>(
				principalConsumer,
				new PrincipalConverter(this.idGenerator));

			var winSourceConsumer = new DisposableConsumerAdapter<MPrincipal, WindowsActiveDirectoryPrincipalSource>(
				this.snapshotWriter.GetCommonSnapshotWriter().GetWindowsActiveDirectoryPrincipalSourceConsumer(),
				new WindowsActiveDirectoryPrincipalSourceConverter(this.idGenerator));

			var relationSourceConsumer = new DisposableConsumerAdapter<MPrincipal, PrincipalToSourceRelation>(
				this.snapshotWriter.GetCommonSnapshotWriter().GetPrincipalToSourceRelationConsumer(),
				new PrinicipalToSourceRelationConverter(
					this.idGenerator,
					PrincipalSourceType.WindowsActiveDirectory));

			// Each on-premise principal is fanned out to both the Active Directory source consumer
			// and the principal-to-source relation consumer.
			var consumers = new DisposableConsumerCompositor<MPrincipal>(new IDisposableConsumer<MPrincipal>[] { winSourceConsumer, relationSourceConsumer });

			// PrincipalConsumer filters out negative ids, and PrincipalProcessConsumer then splits
			// each principal between the main and source consumers.
			return new PrincipalConsumer(new PrincipalProcessConsumer(consumer, consumers));
		}

		public ISiteCollectionConsumer GetSiteCollectionConsumer(Tenant tenant)
		{
			// The tenant must be written before site collections, and this call also stores the
			// sharing lists that Dispose needs.
			PutTenant(tenant);

			return GetSiteCollectionConsumer();
		}

		public void Dispose()
		{
			// The two sharing-group puts come before idGenerator is disposed, because both call
			// GenerateId on it.
			Execute.AllThrowingAggregatedException(
				PutGuestSharingGroup,
				PutWhoCanShareGroup,
				() => this.idGenerator.Dispose(),
				() => this.snapshotWriter.Dispose()
			);
		}

		void FakeAnonymousPrincipalNotification(IConsumer<Principal> principalConsumer)
		{
			principalConsumer.Put(new Principal(0, "", "", string.Empty, string.Empty, string.Empty, false, false, PrincipalType.FakeAnonymousPrincipal, WellKnownType.None));
		}

		void PutTenant(Tenant tenant)
		{
			var converter = new TenantConverter();

			this.snapshotWriter.GetCommonSnapshotWriter().SetTenant(converter.Convert(tenant));

			// Each domain-list consumer is disposed right after its single Put.
			using (var consumer = this.snapshotWriter.GetCommonSnapshotWriter().GetSharingDomainAllowListConsumer())
			{
				consumer.Put(tenant.SharingAllowedDomainList);
			}

			using (var consumer = this.snapshotWriter.GetCommonSnapshotWriter().GetSharingDomainBlockListConsumer())
			{
				consumer.Put(tenant.SharingBlockedDomainList);
			}

			// These lists stay as references until Dispose, when they are turned into principal
			// ids.
			this.guestSharingGroupList = tenant.GuestSharingGroupList;
			this.whoCanShareList = tenant.WhoCanShareList;
		}

		void PutGuestSharingGroup()
		{
			// The list is null when no tenant was ever passed to GetSiteCollectionConsumer, and
			// then nothing is written.
			if (this.guestSharingGroupList == null) return;

			using (var consumer = this.snapshotWriter.GetCommonSnapshotWriter().GetPrincipalsCanShareUsersAndAnonymousConsumer())
			{
				// Select runs lazily, so ids are generated while the consumer enumerates inside
				// the using block.
				consumer.Put(this.guestSharingGroupList.Select(acl => this.idGenerator.GenerateId(acl.Id)));
			}
		}

		void PutWhoCanShareGroup()
		{
			if (this.whoCanShareList == null) return;

			using (var consumer = this.snapshotWriter.GetCommonSnapshotWriter().GetPrincipalsCanShareUsersConsumer())
			{
				consumer.Put(this.whoCanShareList.Select(acl => this.idGenerator.GenerateId(acl.Id)));
			}
		}

		ISiteCollectionConsumer GetSiteCollectionConsumer()
		{
			// The converter uses the decorated generator, so every level written here also fills
			// webPermissionLevelIdMap.
			var levelConsumer = new DisposableConsumerAdapter<SpoWebPermissionLevel, Level>(
				this.snapshotWriter.GetCommonSnapshotWriter().GetLevelsConsumer(),
				new LevelConverter(this.webPermissionLevelContextIdGenerator)
			);

			return new SiteCollectionConsumerAdapter(
				0,
				this.idGenerator,
				this.idGenerator,
				this.siteCollectionPrincipalsConsumer,
				this.snapshotWriter.GetCommonSnapshotWriter().GetSiteCollecionConsumer(),
				ContextCreationPolicyFactory.Create<ISiteCollectionWriter, int>(id => this.snapshotWriter.GetSiteCollectionSnapshotWriter(id)),
				levelConsumer,
				new MapContextIdGenerator<SpoWebIdPermissionLevelId>(this.webPermissionLevelIdMap),
				this.snapshotWriter
			);
		}

		readonly ISnapshotWriter snapshotWriter;
		readonly PrincipalIdGenerator idGenerator;
		readonly SiteCollectionPrincipalsConsumer siteCollectionPrincipalsConsumer;

		readonly IContextIdGenerator<SpoWebPermissionLevel> webPermissionLevelContextIdGenerator;
		readonly IDictionary<SpoWebIdPermissionLevelId, int> webPermissionLevelIdMap;

		/// <summary>
		/// These are set by PutTenant and read only in Dispose.
		/// </summary>
		ICollection<SharingAce> guestSharingGroupList;
		ICollection<SharingAce> whoCanShareList;

		/// <summary>
		/// Sends each principal to the main consumer and only on-premise ones (non-null
		/// OnPremiseInfo) to the source consumers.
		/// </summary>
		class PrincipalProcessConsumer : IPrincipalConsumer
		{
			readonly IConsumer<MPrincipal> consumer;
			readonly IDisposableConsumer<MPrincipal> consumers;

			public PrincipalProcessConsumer(IConsumer<MPrincipal> consumer, IDisposableConsumer<MPrincipal> consumers)
			{
				this.consumer = consumer;
				this.consumers = consumers;
			}

			public void Put(MPrincipal element)
			{
				this.consumer.Put(element);
				if (element.OnPremiseInfo != null) this.consumers.Put(element);
			}

			public void Put(IEnumerable<MPrincipal> elements)
			{
				foreach (MPrincipal element in elements) Put(element);
			}

			public void Dispose()
			{
				// Only the source compositor is disposed here. The main consumer passed in is not
				// disposed by this class.
				this.consumers.Dispose();
			}
		}

		class PrincipalConsumer : IPrincipalConsumer
		{
			readonly IDisposableConsumer<MPrincipal> consumer;

			public PrincipalConsumer(IDisposableConsumer<MPrincipal> consumer)
			{
				this.consumer = Throw.IfNullElseReturn(consumer);
			}

			public void Put(MPrincipal element)
			{
				// Principals with a negative id are skipped, so they get no principal row or
				// source rows.
				if (element.Id < 0) return;

				this.consumer.Put(element);
			}

			public void Put(IEnumerable<MPrincipal> elements)
			{
				foreach (MPrincipal element in elements) Put(element);
			}

			public void Dispose()
			{
				this.consumer.Dispose();
			}
		}

		class MembershipConsumer : IMembershipConsumer
		{
			readonly IDisposableConsumer<MRelation> consumer;

			public MembershipConsumer(IDisposableConsumer<MRelation> consumer)
			{
				this.consumer = Throw.IfNullElseReturn(consumer);
			}

			public void Put(MRelation element)
			{
				// A relation is dropped if either end has a negative id, which matches the
				// principals PrincipalConsumer skips.
				if (element.Child < 0 || element.Parent < 0) return;

				this.consumer.Put(element);
			}

			public void Put(IEnumerable<MRelation> elements)
			{
				foreach (MRelation element in elements) Put(element);
			}

			public void Dispose()
			{
				this.consumer.Dispose();
			}
		}

		/// <summary>
		/// Two permission levels count as equal when their mask and name match, whatever web they
		/// belong to.
		/// </summary>
		class SpoWebPermissionLevelComparer : IEqualityComparer<SpoWebPermissionLevel>
		{
			static readonly SpoWebPermissionLevelComparer instance = new SpoWebPermissionLevelComparer();

			public static SpoWebPermissionLevelComparer GetInstance()
			{
				return instance;
			}

			public bool Equals(SpoWebPermissionLevel x, SpoWebPermissionLevel y)
			{
				if (ReferenceEquals(x, y)) return true;
				if (x is null || y is null) return false;

				return x.PermissionLevel.Mask.Equals(y.PermissionLevel.Mask) && x.PermissionLevel.Name.Equals(y.PermissionLevel.Name);
			}

			public int GetHashCode(SpoWebPermissionLevel spoWebPermissionLevel)
			{
				// Combines the hashes of mask and name with the factor 397. A null level or a null
				// name adds 0.
				return ((spoWebPermissionLevel?.PermissionLevel.Mask.GetHashCode() ?? 0) * 397) ^ (spoWebPermissionLevel?.PermissionLevel.Name?.GetHashCode() ?? 0);
			}
		}

		class SpoWebIdPermissionLevelIdComparer : IEqualityComparer<SpoWebIdPermissionLevelId>
		{
			static readonly SpoWebIdPermissionLevelIdComparer instance = new SpoWebIdPermissionLevelIdComparer();

			public static SpoWebIdPermissionLevelIdComparer GetInstance()
			{
				return instance;
			}

			public bool Equals(SpoWebIdPermissionLevelId x, SpoWebIdPermissionLevelId y)
			{
				if (ReferenceEquals(x, y)) return true;
				if (x is null || y is null) return false;

				// WebId is compared with ordinal, case-sensitive string equality, and the level
				// ids with Equals.
				return string.Equals(x.WebId, y.WebId) && x.PermissionLevelId.Equals(y.PermissionLevelId);
			}

			public int GetHashCode(SpoWebIdPermissionLevelId spoWebIdPermissionLevel)
			{
				return ((spoWebIdPermissionLevel?.WebId?.GetHashCode() ?? 0) * 397) ^ (spoWebIdPermissionLevel?.PermissionLevelId.GetHashCode() ?? 0);
			}
		}
	}
}
