/*
 * Turns one stored snapshot line into a User. The line is parsed into a property dictionary, an
 * object id is required, and each property is then read through a single PropertyConverter. Plain
 * values are read directly. JSON-encoded values (manager, password profile, licenses, phones,
 * identities, plans) are deserialized inside SafePropAction callbacks that write into the user
 * being built. Some fields depend on others, so the order of reads matters, as with Mail being
 * read before ShowInAddressList.
 */
namespace Ellavan.O365.AzureAd.Snapshot
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AzureApi.GraphApi.Models.MsGraphDataModel;
    using AzureApi.GraphApi.UserManagement;
    using Common.AzureApi.GraphApi.Models.MsGraphDataModel;
    using Common.AzureAd.GraphApiHelper.Converters;
    using Common.AzureAd.AzureUserlicensesUploading;
    using Common.AzureAd.Graph.Abstractions.UserManagement;
    using Common.AzureApi;
    using Common.AzureApi.GraphApi;
    using Common.MicrosoftGraph;
    using Common.Services.Time;

    public class UserConverter
    {
        /// <summary>
        /// Returns null when no object id can be taken from the line, so callers must check the
        /// result.
        /// </summary>
        public static User Convert(String line)
        {
            var dictionary = Ellavan.AzureAd.Snapshot.StorageStringConvertor.ConvertFromStorageString(line);

            if (!PropertyConverter.TryGetId(dictionary, line, Ellavan.AzureAd.Snapshot.StorageStringConvertor.ObjectIdPropName, out var userId))
            {
                return null;
            }

            var user = new User
            {
                ObjectId = userId
            };
            var convertor = new PropertyConverter(dictionary, userId);
            user.AccountEnabled = convertor.GetBoolValue(MsGraphProperty.AccountEnabled, false, true);
            user.DisplayName = convertor.GetValue(MsGraphProperty.DisplayName);

            user.UserType = convertor.GetValue(MsGraphProperty.UserType);
            user.UserPrincipalName = convertor.GetValue(MsGraphProperty.UserPrincipalName);

            // These date reads pass DateTimeFunctions.MinValueUtc, while the plan dates further
            // down use DateTimeOffset.MinValue.
            user.CreatedDateTime = convertor.GetDateTimeValue(MsGraphProperty.CreatedDateTime, DateTimeFunctions.MinValueUtc, true, true);

            user.OnPremisesSyncEnabled = convertor.GetBoolValue(MsGraphProperty.OnPremisesSyncEnabled, false, false);
            user.Mail = convertor.GetValue(MsGraphProperty.Mail, string.Empty, false);

            user.Department = convertor.GetValue(MsGraphProperty.Department, string.Empty, false);

            // The stored manager value is a JSON list of manager objects.
            convertor.SafePropAction(MsGraphProperty.Manager, (managerValue) =>
            {
                // Only the first manager entry is used; an empty list leaves ManagerId as
                // Guid.Empty.
                var graphManager = PropertyConverter.DeserializeJsonProp<List<MsGraphManager>>(managerValue);
                if (graphManager.Any())
                {
                	user.ManagerId = new Guid(graphManager.First().ObjectId);
                }
            });

            user.JobTitle = convertor.GetValue(MsGraphProperty.JobTitle, string.Empty, false);
          
            user.LastPasswordChangeDateTime = convertor.GetDateTimeValue(MsGraphProperty.LastPasswordChangeDateTime, DateTimeFunctions.MinValueUtc, false, true);

            // These are the defaults when no policies value is stored: the password expires and
            // strong passwords are required.
            user.PasswordNeverExpires = false;
            user.StrongPasswordRequired = true;
            if (convertor.TyrGetValue(MsGraphProperty.PasswordPolicies, out var polcyString, false))
            {
                // The value is a comma-separated list. Each entry is trimmed and compared ignoring
                // case, so spacing and letter case do not matter, and entries matching neither
                // constant are ignored.
                foreach (var policy in polcyString.Split(','))
                {
                    var trimmedPocily = policy.Trim();
                    if (String.Equals(trimmedPocily, MsGraphUser.DisablePasswordExpirationPolicy, StringComparison.OrdinalIgnoreCase))
                    {
                        user.PasswordNeverExpires = true;
                    }
                    else if (String.Equals(trimmedPocily, MsGraphUser.DisableStrongPasswordPolicy, StringComparison.OrdinalIgnoreCase))
                        user.StrongPasswordRequired = false;
                }
            }

            // Both flags stay false unless the stored password profile gives a non-null value for
            // them.
            user.ChangePasswordNextSignIn = false;
            user.ChangePasswordNextSignInWithMfa = false;
            // The password profile is stored as a JSON object whose two force-change flags
            // override the defaults set just above.
            convertor.SafePropAction(MsGraphProperty.PasswordProfile, (passwordProfile) =>
            {
                var passwordProfileValue = PropertyConverter.DeserializeJsonProp<MsGraphPasswordProfile>(passwordProfile);

                // The flags are nullable, and a null flag keeps the false default instead of being
                // cast.
                if (passwordProfileValue.ForceChangePasswordNextSignIn != null)
                {
                    user.ChangePasswordNextSignIn = (bool)passwordProfileValue.ForceChangePasswordNextSignIn;
                }

                if (passwordProfileValue.ForceChangePasswordNextSignInWithMfa != null)
                {
                    user.ChangePasswordNextSignInWithMfa =
                        (bool)passwordProfileValue.ForceChangePasswordNextSignInWithMfa;
                }
            });

            convertor.SafePropAction(MsGraphProperty.AssignedLicenses, (assignedLicensesValue) =>
            {
                PropertyConverter.DeserializeJsonProp<MsGraphPasswordProfile>(assignedLicensesValue);
                var assignedLicenses = PropertyConverter.DeserializeJsonProp<List<MsGraphAssignedLicense>>(assignedLicensesValue);

                // Licenses without a SkuId are left out; the rest keep their disabled plans as
                // stored.
                foreach (var assignedLicense in assignedLicenses)
                {
                    var assignedLicens = assignedLicense.SkuId;
                    if (assignedLicens != null)
                    {
                        Guid skuId = (Guid)assignedLicense.SkuId;
                        var RealModel = new AssignedLicense(skuId, assignedLicense.DisabledPlans);
                        user.AssignedLicenses.Add(RealModel);
                    }
                }
            });

            user.City = convertor.GetValue(MsGraphProperty.City, string.Empty, false);
            user.Country = convertor.GetValue(MsGraphProperty.Country, string.Empty, false);
            user.FirstName = convertor.GetValue(MsGraphProperty.FirstName, string.Empty, false);
            user.LastName = convertor.GetValue(MsGraphProperty.LastName, string.Empty, false);
            user.Office = convertor.GetValue(MsGraphProperty.Office, string.Empty, false);

            convertor.SafePropAction(MsGraphProperty.BusinessPhones, (businessPhonesValue) =>
            {
                // Replaces the initial empty list with the deserialized one.
                user.BusinessPhones =
                    PropertyConverter.DeserializeJsonProp<List<String>>(businessPhonesValue);
            });

            user.MobilePhone = convertor.GetValue(MsGraphProperty.MobilePhone, string.Empty, false);

            var onPremisesLastSyncDateTime = convertor.GetDateTimeValue(MsGraphProperty.OnPremisesLastSyncDateTime, DateTimeFunctions.MinValueUtc, false, true);
            user.OnPremisesLastSyncDateTime = onPremisesLastSyncDateTime;

            // Relies on Mail having been read above: a user with no mail address is not shown in
            // the address list, even when the stored flag is true.
            user.ShowInAddressList = convertor.GetBoolValue(MsGraphProperty.ShowInAddressList, true, false);
            if (user.ShowInAddressList)
            {
                if (string.IsNullOrEmpty( user.Mail))
                    user.ShowInAddressList = false;
            }


            convertor.SafePropAction(MsGraphProperty.Identities, (temp_object) =>
            {
                var identities = PropertyConverter.DeserializeJsonProp<List<MsGraphObjectIdentity>>(temp_object);
                // Copies the issuer, issuer-assigned id and sign-in type of each identity into the
                // snapshot Identity model.
                foreach (var identity in identities)
                {
                    var id = new Identity();
                    id.Issuer = identity.Issuer;
                    id.IssuerAssignedId = identity.IssuerAssignedId;
                    id.SignInType = identity.SignInType;

                    user.Identities.Add(id);
                }
            });

            convertor.SafePropAction(MsGraphProperty.AssignedPlans, (temp_object) =>
            {
                var assignedPlans = PropertyConverter.DeserializeJsonProp<List<MsGraphAssignedPlan>>(temp_object);
                foreach (var assignedPlan in assignedPlans)
                {
                    // Plans with a missing or non-Guid service plan id are traced and left out, so
                    // AssignedPlans can hold fewer entries than the stored list.
                    if (assignedPlan.ServicePlanId == null)
                    {
                        convertor.TraceNoProperty(MsGraphUser.AssignedPlanServicePlanId);
                        continue;
                    }

                    if (!Guid.TryParse(assignedPlan.ServicePlanId, out var servicePlanId))
                    {
                        convertor.TraceWrongValue(MsGraphUser.AssignedPlanServicePlanId, assignedPlan.ServicePlanId);
                        continue;
                    }

                    var plan = new AssignedPlan();
                    plan.ServicePlanId = servicePlanId;
                    plan.CapabilityStatus = assignedPlan.CapabilityStatus;
                    plan.Service = assignedPlan.Service;
                    // A missing or unparseable assigned date becomes DateTimeOffset.MinValue, and
                    // only the unparseable case is traced; either way the plan itself is still
                    // kept.
                    if (assignedPlan.AssignedDateTime != null)
                    {
                        if (!DateTimeFunctions.TryParceIso8601String(assignedPlan.AssignedDateTime, out var assignedPlanAssignedAt))
                        {
                            convertor.TraceWrongValue(MsGraphUser.AssignedPlanAssignedDateTime,
                                assignedPlan.AssignedDateTime);
                            plan.AssignedDateTime = DateTimeOffset.MinValue;
                        }
                        else
                        {
                            plan.AssignedDateTime = assignedPlanAssignedAt;
                        }

                    }
                    else
                    {
                        plan.AssignedDateTime = DateTimeOffset.MinValue;
                    }

                    user.AssignedPlans.Add(plan);
                }
            });

            return user;
        }
    }
}
