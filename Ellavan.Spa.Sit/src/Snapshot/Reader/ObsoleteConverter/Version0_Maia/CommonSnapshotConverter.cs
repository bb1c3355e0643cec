/*
 * Maps snapshot records from the OC common entity types to the NC ones, one record at a time.
 * Every getter returns a new ConverterFunction wrapping a lambda that copies the source fields
 * into the matching NC constructor. Enum and mask fields go through EnumConverter.Convert. The
 * class holds no state, so the getters can be called in any order and any number of times.
 */
using System;

using Ellavan.Spa.Common.Converter;

using EO = Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity;
using OC = Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Common;
using NC = Ellavan.Spa.Sit.Snapshot.Entity.Common;
using NCE = Ellavan.Spa.Sit.Snapshot.Entity.Enums;

namespace Ellavan.Spa.Sit.Snapshot.Reader.ObsoleteConverter.Version0_Maia
{
	internal class CommonSnapshotConverter: ICommonSnapshotConverter
	{
		public IConverter<OC.Farm, NC.Farm> GetFarmConverter()
		{
			// Arguments are passed by position, so if the NC.Farm constructor changes order, two
			// same-typed flags such as the guest-sharing pair could be silently swapped.
			return new ConverterFunction<OC.Farm, NC.Farm>(a => new NC.Farm(
				a.SharePointId, 
				a.FarmAdminAccountId, 
				a.GuestSharingEnabled, 
				a.GuestSharingUIEnabled));
		}

		public IConverter<OC.Level, NC.Level> GetLevelConverter()
		{
			// The Convert overload is chosen by the static type of GrantMask, so this translation
			// depends on a matching overload existing in EnumConverter.
			return new ConverterFunction<OC.Level, NC.Level>(a => new NC.Level(a.Id, a.Name, EnumConverter.Convert(a.GrantMask)));
		}

		public IConverter<OC.PermissionPolicy, NC.PermissionPolicy> GetPolicyConverter()
		{
			// DenyMask and GrantMask are converted separately and passed in that order. Swapping
			// them would invert what the policy denies and grants without any compile error.
			return new ConverterFunction<OC.PermissionPolicy, NC.PermissionPolicy>(a => new NC.PermissionPolicy(a.Id, a.Name, EnumConverter.Convert(a.DenyMask), EnumConverter.Convert(a.GrantMask), a.WebAppId, a.IsSCAdmin, a.IsSCAuditor));
		}
		
		public IConverter<OC.Principal, NC.Principal> GetPrincipalConverter()
		{
			return new ConverterFunction<OC.Principal, NC.Principal>(a => new NC.Principal(a.Id, a.Name, a.Sid, EnumConverter.Convert(a.Type)));
		}

		public IConverter<OC.AlternateUrl, NC.AlternateUrl> GetAlternateUrlConverter()
		{
			// Zone and Type are both enums but resolve to different Convert overloads, each chosen
			// by its own source type.
			return new ConverterFunction<OC.AlternateUrl, NC.AlternateUrl>(a => new NC.AlternateUrl(a.Id, a.Url, EnumConverter.Convert(a.Zone), a.WebAppId, EnumConverter.Convert(a.Type) ));
		}
		public IConverter<OC.WebApplication, NC.WebApplication> GetWebApplicationConverter()
		{
			return new ConverterFunction<OC.WebApplication, NC.WebApplication>(a => new NC.WebApplication(a.Id, a.Name, a.Url, a.IsCentralAdmin, EnumConverter.Convert(a.UserPermissions), a.ManagedPrincipalId));
		}

		public IConverter<OC.SiteCollection, NC.SiteCollection> GetSiteCollectionConverter()
		{
			// The last argument does not come from the input. Every converted site collection gets
			// the same constant ShareByLinkEnabled value.
			return new ConverterFunction<OC.SiteCollection, NC.SiteCollection>(a => new NC.SiteCollection(a.Id, a.Name, a.Url, a.SharePointId, a.RootId, a.WebAppId, a.PrimaryAdminId, a.SecondaryAdminId, EnumConverter.Convert(a.LockStatus), a.RestrictLimitedAccess, ObsoleteSnapshotConvertingConstants.Common.SiteCollection.ShareByLinkEnabled));
		}
		
		public IConverter<OC.Anonymous, NC.Anonymous> GetAnonymousPolicyConverter()
		{
			// AnonymousAllowedState is likewise a fixed constant, so all converted anonymous
			// records share it whatever the source holds.
			return new ConverterFunction<OC.Anonymous, NC.Anonymous>(a => new NC.Anonymous(EnumConverter.Convert(a.Policy), EnumConverter.Convert(a.Zone), ObsoleteSnapshotConvertingConstants.Common.Anonymous.AnonymousAllowedState, a.WebAppId));
		}

		public IConverter<OC.PrincipalPolicy, NC.PrincipalPolicy> GetPrincipalPolicyConverter()
		{
			return new ConverterFunction<OC.PrincipalPolicy, NC.PrincipalPolicy>(a => new NC.PrincipalPolicy(a.Id, a.PrincipalId, a.WebAppId, a.OperateAsSystem, EnumConverter.Convert(a.Zone), a.Name));
		}
		
		public IConverter<OC.TransitPrincipal, NC.TransitPrincipal> GetTransitPrincipalConverter()
		{
			return new ConverterFunction<OC.TransitPrincipal, NC.TransitPrincipal>(a => new NC.TransitPrincipal(a.TransitId, a.PrincipalId));
		}

		public IConverter<OC.WebApplicationZone, NC.WebApplicationZone> GetWebApplicationZoneConverter()
		{
			return new ConverterFunction<OC.WebApplicationZone, NC.WebApplicationZone>(a => new NC.WebApplicationZone(a.WebAppId, EnumConverter.Convert(a.Zone)));
		}
		
		public IConverter<OC.PrincipalMembership, NC.PrincipalMembership> GetPrincipalMembershipConverter()
		{
			// Ids are copied unchanged, with no check here that the child or parent principal
			// exists.
			return new ConverterFunction<OC.PrincipalMembership, NC.PrincipalMembership>(a => new NC.PrincipalMembership(a.ChildId, a.ParentId));
		}

		public IConverter<OC.PrincipalPolicyPermission, NC.PrincipalPolicyPermission> GetPrincipalPolicyPermissionConverter()
		{
			return new ConverterFunction<OC.PrincipalPolicyPermission, NC.PrincipalPolicyPermission>(a => new NC.PrincipalPolicyPermission(a.UserPolicy, a.PermissionPolicy));
		}
	}
}
