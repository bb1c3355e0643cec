/*
 * Picks the group policy convertor for a changed Active Directory property, and decides whether a
 * group policy report container or detail falls under the report's General section. Property names
 * are matched ordinally and case-insensitively against the convertor table's keys. The container
 * checks compare paths with localized header strings taken from the report generator's
 * ResourceManager. Convertor and IsConvertible share that table, and Convertor expects
 * IsConvertible to have passed first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using GPReportingLib;
using Ellavan.ADA.ActiveDirectory.Services;
using Ellavan.ADA.Common;
using Ellavan.Common.Services;

namespace Ellavan.ADA.GroupPolicy.ChangeProviderEngine
{
	internal class AdChangeDetailMapper
	{
		#region Declarations
		private static readonly IGroupPolicyReportGenerator groupPolicyReport = new GroupPolicyReportGenerator(GroupPolicyReportGenerator.GuidReportFactory);
		protected static readonly ResourceManager GpReportResourceManager = groupPolicyReport.ResourceManager;
		private static readonly IWmiFilterNameResolver wmiFilterNameResolver = new WmiFilterNameResolver();

		/// <summary>
		/// Lookups scan these keys with a case-insensitive comparison rather than using the
		/// dictionary's own key lookup.
		/// </summary>
		private static readonly Dictionary<string, IGroupPolicyChangeConvertor> convertors = new Dictionary<string, IGroupPolicyChangeConvertor>
		{
			{ GpProcessedProperties.PropertyNames[GpProcessedProperties.PropertyNameType.DisplayName], new DisplayNameChangeConvertor(groupPolicyReport) },
			{ GpProcessedProperties.PropertyNames[GpProcessedProperties.PropertyNameType.StatusFlags], new GpoStatusChangeConvertor(groupPolicyReport) },
			{ GpProcessedProperties.PropertyNames[GpProcessedProperties.PropertyNameType.GroupPolicyLink], new GpoLinkChangeConvertor(groupPolicyReport, new DnToCnNameTranslator()) },
			{ GpProcessedProperties.PropertyNames[GpProcessedProperties.PropertyNameType.SecurityDescriptor], new GpSecurityDescriptorChangeConvertor(groupPolicyReport, new SecurityIdentifierNameResolver(), new GpSecurityDescriptorReader()) },
			{ GpProcessedProperties.PropertyNames[GpProcessedProperties.PropertyNameType.WmiFilter], new WmiFilteringChangeConvertor(groupPolicyReport, wmiFilterNameResolver)}
		};
		#endregion

		public static bool IsConvertible(ADChangeDetails adChangeDetail)
		{
			return convertors.Keys.Any(key => key.EqualsOrdinalIgnoreCase(adChangeDetail.strPropName_Full));
		}

		public static IGroupPolicyChangeConvertor Convertor(ADChangeDetails adChangeDetail)
		{
			// First throws InvalidOperationException when no key matches.
			var key = convertors.Keys.First(name => name.EqualsOrdinalIgnoreCase(adChangeDetail.strPropName_Full));
			return convertors[key];
		}

		public static IGroupPolicyChangeConvertor Convertor(string propertyName)
		{
			var key = convertors.Keys.First(name => name.EqualsOrdinalIgnoreCase(propertyName));
			return convertors[key];
		}

		public static bool IsConvertible(GPChangeContainer gpChangeContainer)
		{
			// The path must begin with the General header followed by a backslash, so a path equal
			// to the header alone does not match. This uses the default StartsWith, which is
			// case-sensitive.
			return gpChangeContainer.Path.StartsWith(GpReportResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralHeaderText) + @"\");
		}

		public static bool IsConvertible(GPChangeContainer gpChangeContainer, GPChangeDetails gpChangeDetail)
		{
			if (!gpChangeContainer.Path.StartsWith(GpReportResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralHeaderText) + @"\")) return false;
			// Any container under General other than the exact General\detail-header path is
			// accepted outright. Only inside that detail container does the detail's name decide.
			if (!gpChangeContainer.Path.EqualsOrdinalIgnoreCase(GpReportResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralHeaderText) + @"\" + GpReportResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GeneralDetailHeaderText))) return true;
			return IsDisplayableGpChangeDetail(gpChangeDetail);
		}

		private static bool IsDisplayableGpChangeDetail(GPChangeDetails gpChangeDetail)
		{
			// Only the "Display Name" detail and the localized GPO status detail are shown from
			// the detail container.
			return new[] { DisplayNameChangeConvertor.DisplayNameAttribute, GpReportResourceManager.GetString(GroupPolicyReportingResourceManagerConst.GpoStatusText) }.Any(x => gpChangeDetail.strName.EqualsOrdinalIgnoreCase(x));
		}
	}
}
