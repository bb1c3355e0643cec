/*
 * Turns the "ModifiedProperties" entry of an Azure AD audit event into one enabled/disabled change
 * detail appended to the given change. Both public overloads lead to ProcessModifiedProperty; the
 * event overload just passes the event's Properties list. The method adds nothing when no matching
 * property exists or when its current and previous values match, as judged by HaveSameValues.
 */
namespace Ellavan.O365.AzureAd.ManagementApi
{
	using System.Collections.Generic;
	using System.Linq;

	using Ellavan.Common.Services;
	using Ellavan.O365.AzureAdAuditDataModel;
	internal static class MaapiPropProcessor
	{
		public static void ProcessMaapiAzureEventProperties(MaapiAzureAdEvent maapiEvent, AzureAdChange change)
		{
			ProcessMaapiAzureEventProperties(maapiEvent.Properties, change);
		}
		public static void ProcessMaapiAzureEventProperties(IList<MaapiProperty> properties, AzureAdChange change)
		{
			ProcessModifiedProperty(properties, change);
		}
		private static void ProcessModifiedProperty(IList<MaapiProperty> properties, AzureAdChange change)
		{
			// A property matches only if it is a MaapiAliasProperty and both its alias and its
			// name match, ignoring case; only the first match is used.
			MaapiProperty maapiProperty = properties.FirstOrDefault((MaapiProperty q) =>
				q is MaapiAliasProperty
				&& ((MaapiAliasProperty)q).Alias.EqualsOrdinalIgnoreCase("ModifiedProperty")
				&& q.Name.EqualsOrdinalIgnoreCase("ModifiedProperties"));
			if (maapiProperty == null)
			{
				return;
			}
			// An unchanged property adds no detail at all, so the change's ChangeDetails stays as
			// it was.
			if (HaveSameValues(maapiProperty.CurrentValue, maapiProperty.PreviousValue))
			{
				return;
			}
			AzureAdChangeDetail azureAdChangeDetail = new AzureAdChangeDetail
			{
				PropertyNameInternal = "O365.AzureAdDirectory.ModifiedProperty.general",
				PropertyName = "O365.AzureAdDirectory.ModifiedProperty.general",
				PropertyType = DetailValueType.String
			};
			// Current contains StrongAuthenticationRequirement and, by IsAny, previous holds
			// nothing: recorded as disabled to enabled.
			if (maapiProperty.CurrentValue.Any((string q) => q == "StrongAuthenticationRequirement") && !maapiProperty.PreviousValue.IsAny<string>())
			{
				azureAdChangeDetail.PreviousValues.Add(new AzureAdValue
				{
					Value = "O365.AzureAdDirectory.ModifiedProperty.state.disabled"
				});
				azureAdChangeDetail.CurrentValues.Add(new AzureAdValue
				{
					Value = "O365.AzureAdDirectory.ModifiedProperty.state.enabled"
				});
			}
			else if (!maapiProperty.CurrentValue.IsAny<string>() && maapiProperty.PreviousValue.Any((string q) => q == "foreignGroups"))
			{
				// Previous contains foreignGroups and current holds nothing: recorded as enabled
				// to disabled.
				azureAdChangeDetail.PreviousValues.Add(new AzureAdValue
				{
					Value = "O365.AzureAdDirectory.ModifiedProperty.state.enabled"
				});
				azureAdChangeDetail.CurrentValues.Add(new AzureAdValue
				{
					Value = "O365.AzureAdDirectory.ModifiedProperty.state.disabled"
				});
			}
			else if (!maapiProperty.CurrentValue.IsAny<string>() && maapiProperty.PreviousValue.Any((string q) => q == "StrongAuthenticationRequirement"))
			{
				// StrongAuthenticationRequirement removed with nothing left in current: also
				// enabled to disabled.
				azureAdChangeDetail.PreviousValues.Add(new AzureAdValue
				{
					Value = "O365.AzureAdDirectory.ModifiedProperty.state.enabled"
				});
				azureAdChangeDetail.CurrentValues.Add(new AzureAdValue
				{
					Value = "O365.AzureAdDirectory.ModifiedProperty.state.disabled"
				});
			}
			else
			{
				// Any other difference, for example current ["x"] against previous ["y"], records
				// enabled on both sides.
				azureAdChangeDetail.PreviousValues.Add(new AzureAdValue
				{
					Value = "O365.AzureAdDirectory.ModifiedProperty.state.enabled"
				});
				azureAdChangeDetail.CurrentValues.Add(new AzureAdValue
				{
					Value = "O365.AzureAdDirectory.ModifiedProperty.state.enabled"
				});
			}
			// Each call that gets this far appends exactly one detail.
			change.ChangeDetails.Add(azureAdChangeDetail);
		}
		/// <summary>
		/// Two nulls count as the same and a single null as different, as do lists with different
		/// counts. Otherwise, every current value only has to occur somewhere in previous, so
		/// duplicates are not counted: current ["a","a"] against previous ["a","b"] has equal
		/// counts of 2, and each "a" is found, so the result is true.
		/// </summary>
		private static bool HaveSameValues(List<string> currentValues, List<string> previousValues)
		{
			if (currentValues == null && previousValues == null)
			{
				return true;
			}
			if (currentValues == null || previousValues == null)
			{
				return false;
			}
			if (currentValues.Count != previousValues.Count)
			{
				return false;
			}
			return !currentValues.Any((string value) => previousValues.FirstOrDefault((string other) => other == value) == null);
		}
	}
}
