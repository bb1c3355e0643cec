/*
 * Data-contract models for the Graph organization resource and its verified domains, with each
 * property mapped to the JSON name given in its DataMember attribute. The organization type
 * reports its relative path as "/organization" and picks one domain name out of the deserialized
 * VerifiedDomains list.
 */
namespace Ellavan.Common.AzureApi.GraphApi.Models.MsGraphDataModel
{
	using Ellavan.Common.AzureApi.Common;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;

	[DataContract]
	public sealed class MsGraphOrganization : MsGraphObject, IOrganization
	{
		public override string RelativePath => "/organization";

		/// <summary>
		/// Returns the Name of the one verified domain whose IsInitial is true, and a null
		/// IsInitial counts as false. It returns null when VerifiedDomains is null or no domain
		/// matches, and SingleOrDefault throws InvalidOperationException if two or more domains are
		/// marked initial.
		/// </summary>
		public string GetOrganizationDetails() =>
		VerifiedDomains?.SingleOrDefault(p => p.IsInitial ?? false)?.Name;

		#region Public properties

		[DataMember(Name = "businessPhones")]
		public List<string> BusinessPhones { get; set; }

		[DataMember(Name = "city")]
		public string City { get; set; }

		[DataMember(Name = "country")]
		public string Country { get; set; }

		[DataMember(Name = "countryLetterCode")]
		public string CountryLetterCode { get; set; }

		[DataMember(Name = "displayName")]
		public string DisplayName { get; set; }

		[DataMember(Name = "marketingNotificationEmails")]
		public List<string> MarketingNotificationEmails { get; set; }

		[DataMember(Name = "onPremisesLastSyncDateTime")]
		public string OnPremisesLastSyncDateTime { get; set; }

		[DataMember(Name = "onPremisesSyncEnabled")]
		public bool? OnPremisesSyncEnabled { get; set; }

		[DataMember(Name = "postalCode")]
		public string PostalCode { get; set; }

		[DataMember(Name = "preferredLanguage")]
		public string PreferredLanguage { get; set; }

		[DataMember(Name = "securityComplianceNotificationMails")]
		public List<string> SecurityComplianceNotificationMails { get; set; }

		[DataMember(Name = "securityComplianceNotificationPhones")]
		public List<string> SecurityComplianceNotificationPhones { get; set; }

		[DataMember(Name = "state")]
		public string State { get; set; }

		[DataMember(Name = "street")]
		public string Street { get; set; }

		[DataMember(Name = "verifiedDomains")]
		public List<MsGraphVerifiedDomain> VerifiedDomains { get; set; }

		#endregion
	}

	/// <summary>
	/// Holds one entry of the organization's verifiedDomains array. IsDefault and IsInitial are
	/// nullable, so a value missing from the JSON stays distinct from false.
	/// </summary>
	[DataContract]
	public sealed class MsGraphVerifiedDomain
	{
		#region Public properties

		[DataMember(Name = "capabilities")]
		public string Capabilities { get; set; }
		[DataMember(Name = "isDefault")]
		public bool? IsDefault { get; set; }
		[DataMember(Name = "isInitial")]
		public bool? IsInitial { get; set; }
		[DataMember(Name = "name")]
		public string Name { get; set; }
		[DataMember(Name = "type")]
		public string Type { get; set; }
		[DataMember(Name = "@odata.type")]
		public string ODataType { get; set; }

		#endregion
	}
}
