/*
 * Classifies changes as on-premises or cloud originated and builds the matching origination detail
 * or property. Process sets Origination from which property names appear among a change's details,
 * not from their values. The Create methods map an Origination to an internal property name, to a
 * display name looked up in a lazily loaded shared name list, and to a fixed display value.
 */
namespace Ellavan.O365.AzureAd.DiffQuery
{
    using System;
    using System.Linq;
    using Ellavan.Auditing.Services.Lists;
    using Ellavan.O365.AzureAdAuditDataModel;
    /// <summary>
    /// Defines an Origination for changes that occurred onPrem or in Azure
    /// </summary>
    public class OriginationProcessor
    {

        /// <summary>
        /// Loaded on first use and shared by all callers, since it is static.
        /// </summary>
        private static INameContainer _propNamesContainer;
        public static readonly string AzureOriginationInternalName = "Origination";
        public static readonly string OnPremOriginationInternalName = "GroupType";

        /// <summary>
        /// Defines an Origination for change that occurred onPrem or in Azure
        /// </summary>
        public static void Process(AzureAdChange change)
        {
            ProcessInternal(change);
        }
        /// <summary>
        /// Defines an Origination for change that occurred onPrem or in Azure
        /// </summary>
        private static void ProcessInternal(AzureAdChange change)
        {
            // Changes with any other action return without their Origination being touched.
            if(change.Action != ActionType.Add 
                && change.Action != ActionType.Modify
                && change.Action != ActionType.Delete)
                return;

            var result = false;

            // A delete counts as on-premises when an on-premises flag or sync-enabled detail is
            // present; names are compared ordinally, ignoring case.
            if (change.Action == ActionType.Delete)
            {
                result = change.ChangeDetails.Any(p =>
                String.Compare(p.PropertyNameInternal,
                    AzureAdObjectProperties.IsOnPremise, StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(p.PropertyNameInternal,
                    AzureAdObjectProperties.OnPremisesSyncEnabled, StringComparison.OrdinalIgnoreCase) == 0);
            }
            else
            {
                // Adds and modifies count as on-premises when any of the sync timestamp properties
                // appears among the details.
                result = change.ChangeDetails.Any(p =>
                String.Compare(p.PropertyNameInternal,
                    AzureAdObjectProperties.ADOnPremLastSyncDate, StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(p.PropertyNameInternal,
                    AzureAdObjectProperties.LastDirSyncTime, StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(p.PropertyNameInternal,
                    AzureAdObjectProperties.OnPremisesLastSyncDateTime, StringComparison.OrdinalIgnoreCase) == 0);
            }

            change.Origination = result
                ? Origination.LocalActiveDirectory
                : Origination.AzureActiveDirectory;

        }

        public static AzureAdChangeDetail CreateOriginationDetail(Origination origination)
	    {
            // For example, LocalActiveDirectory gives the internal name "GroupType" and the value
            // "On-premises AD", while AzureActiveDirectory gives "Origination" and "Azure AD".
            string propName = PropertyOfOrigination(origination);

		    // The detail holds a single current value, and no previous values are set here.
		    var originationDetail = new AzureAdChangeDetail
		    {
                PropertyNameInternal = propName,
			    PropertyType = DetailValueType.Value,
                PropertyName = LocPropName(propName),
			    CurrentValues =
			    {
				    new AzureAdValue
				    {
                        Value = OriginationValue(origination)
				    }
			    }
		    };
		    return originationDetail;
	    }

        public static ChangeObjectProperty CreateOriginationProperty(Origination origination)
        {
            // Unlike the detail, the property carries only the localized name, not the internal
            // one.
            string propName = LocPropName(PropertyOfOrigination(origination));
            string value = OriginationValue(origination);

            var changeProperty = new ChangeObjectProperty(propName);
            changeProperty.Values.Add(value);
            return changeProperty;
        }

        private static string PropertyOfOrigination(Origination origination)
        {
            return origination == Origination.LocalActiveDirectory ? OnPremOriginationInternalName : AzureOriginationInternalName;
        }

        private static string LocPropName(string propName)
        {
            if (_propNamesContainer == null)
                _propNamesContainer =
                    PropNamesContainersLoader.LoadCompositeContainer(ListsUtils.GetFilePathByExecModule(ListsConst
                        .PropertyNameContainer));

            // The lookup key is the PortalNameComplex prefix plus the internal name; when the list
            // has no entry, the internal name itself is returned.
            return _propNamesContainer.ItemName(ListsConst.PortalNameComplex + propName) ?? propName;
        }

        private static string OriginationValue(Origination origination)
        {
            return origination == Origination.LocalActiveDirectory ? "On-premises AD" : "Azure AD";
        }
    }
}
