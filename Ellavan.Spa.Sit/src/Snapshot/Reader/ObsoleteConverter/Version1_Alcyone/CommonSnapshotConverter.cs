/*
 * Maps each common entity of the Version1_Alcyone snapshot format onto the matching current
 * Entity.Common type. Each getter returns a new ConverterFunction wrapping a lambda that calls the
 * target's constructor with the source's fields. Enum-typed fields go through
 * EnumConverter.Convert; all other fields are copied directly. The getters share no state and need
 * no call order. Unqualified names such as Farm resolve to the obsolete types through the using
 * directive, so each target type is written fully qualified.
 */
using Ellavan.Spa.Sit.Snapshot.Entity.Enums;
using Ellavan.Spa.Sit.Snapshot.Obsolete.Version1_Alcyone.Entity.Common;
using Ellavan.Spa.Common.Converter;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version1_Alcyone
{
	/// <summary>
	/// Every getter builds a fresh converter per call, so callers may cache or discard them freely.
	/// </summary>
	internal class CommonSnapshotConverter : ICommonSnapshotConverter
	{
		public IConverter<Farm, Ellavan.Spa.Sit.Snapshot.Entity.Common.Farm> GetFarmConverter()
		{
			// Farm has no enum fields, so all four values pass straight through in constructor
			// order.
			return new ConverterFunction<Farm, Ellavan.Spa.Sit.Snapshot.Entity.Common.Farm>(source => new Ellavan.Spa.Sit.Snapshot.Entity.Common.Farm(source.SharePointId, source.FarmAdminAccountId, source.GuestSharingEnabled, source.GuestSharingUIEnabled));
		}

		public IConverter<Level, Ellavan.Spa.Sit.Snapshot.Entity.Common.Level> GetLevelConverter()
		{
			// Only GrantMask crosses enum types; Id and Name are copied unchanged.
			return new ConverterFunction<Level, Ellavan.Spa.Sit.Snapshot.Entity.Common.Level>(source => new Ellavan.Spa.Sit.Snapshot.Entity.Common.Level(source.Id, source.Name, EnumConverter.Convert(source.GrantMask)));
		}

		public IConverter<PermissionPolicy, Ellavan.Spa.Sit.Snapshot.Entity.Common.PermissionPolicy> GetPolicyConverter()
		{
			// DenyMask is passed before GrantMask, matching the constructor's positional order;
			// swapping them while editing would silently invert the policy. The flags IsSCAdmin
			// and IsSCAuditor are copied unchanged.
			return new ConverterFunction<PermissionPolicy, Ellavan.Spa.Sit.Snapshot.Entity.Common.PermissionPolicy>(source => new Ellavan.Spa.Sit.Snapshot.Entity.Common.PermissionPolicy(source.Id, source.Name, EnumConverter.Convert(source.DenyMask), EnumConverter.Convert(source.GrantMask), source.WebAppId, source.IsSCAdmin, source.IsSCAuditor));
		}

		public IConverter<Principal, Ellavan.Spa.Sit.Snapshot.Entity.Common.Principal> GetPrincipalConverter()
		{
			return new ConverterFunction<Principal, Ellavan.Spa.Sit.Snapshot.Entity.Common.Principal>(source => new Ellavan.Spa.Sit.Snapshot.Entity.Common.Principal(source.Id, source.Name, source.Sid, EnumConverter.Convert(source.Type)));
		}

		public IConverter<AlternateUrl, Ellavan.Spa.Sit.Snapshot.Entity.Common.AlternateUrl> GetAlternateUrlConverter()
		{
			// Zone and Type are converted separately, each through the overload chosen by its own
			// static type.
			return new ConverterFunction<AlternateUrl, Ellavan.Spa.Sit.Snapshot.Entity.Common.AlternateUrl>(source => new Ellavan.Spa.Sit.Snapshot.Entity.Common.AlternateUrl(source.Id, source.Url, EnumConverter.Convert(source.Zone), source.WebAppId, EnumConverter.Convert(source.Type)));
		}

		public IConverter<WebApplication, Ellavan.Spa.Sit.Snapshot.Entity.Common.WebApplication> GetWebApplicationConverter()
		{
			return new ConverterFunction<WebApplication, Ellavan.Spa.Sit.Snapshot.Entity.Common.WebApplication>(source => new Ellavan.Spa.Sit.Snapshot.Entity.Common.WebApplication(source.Id, source.Name, source.Url, source.IsCentralAdmin, EnumConverter.Convert(source.UserPermissions), source.ManagedPrincipalId));
		}

		public IConverter<SiteCollection, Ellavan.Spa.Sit.Snapshot.Entity.Common.SiteCollection> GetSiteCollectionConverter()
		{
			// The eleven arguments are purely positional, so adding or reordering a constructor
			// parameter here shifts every later value. Only LockStatus needs enum conversion.
			return new ConverterFunction<SiteCollection, Ellavan.Spa.Sit.Snapshot.Entity.Common.SiteCollection>(source => new Entity.Common.SiteCollection(source.Id, source.Name, source.Url, source.SharePointId, source.RootId, source.WebAppId, source.PrimaryAdminId, source.SecondaryAdminId, EnumConverter.Convert(source.LockStatus), source.RestrictLimitedAccess, source.ShareByLinkEnabled));
		}

		public IConverter<Anonymous, Ellavan.Spa.Sit.Snapshot.Entity.Common.Anonymous> GetAnonymousPolicyConverter()
		{
			// IsAnonymousAllowed is converted through EnumConverter rather than copied, so its
			// source type is an enum, not a bool.
			return new ConverterFunction<Anonymous, Ellavan.Spa.Sit.Snapshot.Entity.Common.Anonymous>(source => new Ellavan.Spa.Sit.Snapshot.Entity.Common.Anonymous(EnumConverter.Convert(source.Policy), EnumConverter.Convert(source.Zone), EnumConverter.Convert(source.IsAnonymousAllowed), source.WebAppId));
		}

		public IConverter<PrincipalPolicy, Ellavan.Spa.Sit.Snapshot.Entity.Common.PrincipalPolicy> GetPrincipalPolicyConverter()
		{
			return new ConverterFunction<PrincipalPolicy, Ellavan.Spa.Sit.Snapshot.Entity.Common.PrincipalPolicy>(source => new Entity.Common.PrincipalPolicy(source.Id, source.PrincipalId, source.WebAppId, source.OperateAsSystem, EnumConverter.Convert(source.Zone), source.Name));
		}

		public IConverter<TransitPrincipal, Ellavan.Spa.Sit.Snapshot.Entity.Common.TransitPrincipal> GetTransitPrincipalConverter()
		{
			// The pairing keeps TransitId first and PrincipalId second, as the constructor
			// expects.
			return new ConverterFunction<TransitPrincipal, Ellavan.Spa.Sit.Snapshot.Entity.Common.TransitPrincipal>(source => new Entity.Common.TransitPrincipal(source.TransitId, source.PrincipalId));
		}

		public IConverter<WebApplicationZone, Ellavan.Spa.Sit.Snapshot.Entity.Common.WebApplicationZone> GetWebApplicationZoneConverter()
		{
			return new ConverterFunction<WebApplicationZone, Ellavan.Spa.Sit.Snapshot.Entity.Common.WebApplicationZone>(source => new Entity.Common.WebApplicationZone(source.WebAppId, EnumConverter.Convert(source.Zone)));
		}

		public IConverter<PrincipalMembership, Ellavan.Spa.Sit.Snapshot.Entity.Common.PrincipalMembership> GetPrincipalMembershipConverter()
		{
			// ChildId comes before ParentId; reversing them would invert the membership direction.
			return new ConverterFunction<PrincipalMembership, Ellavan.Spa.Sit.Snapshot.Entity.Common.PrincipalMembership>(source => new Entity.Common.PrincipalMembership(source.ChildId, source.ParentId));
		}

		public IConverter<PrincipalPolicyPermission, Ellavan.Spa.Sit.Snapshot.Entity.Common.PrincipalPolicyPermission> GetPrincipalPolicyPermissionConverter()
		{
			// Links a user policy to a permission policy by copying both values as they are.
			return new ConverterFunction<PrincipalPolicyPermission, Ellavan.Spa.Sit.Snapshot.Entity.Common.PrincipalPolicyPermission>(source => new Entity.Common.PrincipalPolicyPermission(source.UserPolicy, source.PermissionPolicy));
		}

		public IConverter<CommonMetrics, Ellavan.Spa.Sit.Snapshot.Entity.Common.CommonMetrics> GetCommonMetricsConverter()
		{
			// SiteCollectionsCount is the only metric carried across to the current type.
			return new ConverterFunction<CommonMetrics, Ellavan.Spa.Sit.Snapshot.Entity.Common.CommonMetrics>(source =>new Ellavan.Spa.Sit.Snapshot.Entity.Common.CommonMetrics(source.SiteCollectionsCount));
		}
	}
}
