/*
 * Reports changes to the two force-change flags of a password profile as up to two single-valued
 * details. HandleProperty deserializes the old and new profiles through the base class and returns
 * nothing if either fails. CreateDetails then reads ForceChangePasswordNextSignIn and
 * ForceChangePasswordNextSignInWithMfa from each side and yields a detail only for a flag whose
 * value differs. No other profile fields are compared.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling
{
    internal sealed class PasswordProfileProcessor : ComplexPropertyProcessorBase
    {
        public override string PropertyName => "PasswordProfile";

        public PasswordProfileProcessor(Action<string> errorHandler) : base(errorHandler)
        {
        }

        /// <inheritdoc />
        public override IEnumerable<AzureAdChangeDetail> HandleProperty (AzureAdChangeDetail complexDetail)
        {
            if (!TryDeserializePreviousValue(complexDetail, out MsGraphPasswordProfile profileRaw))
            {
                return new List<AzureAdChangeDetail>();
            }
            if (!TryDeserializeCurrentValue(complexDetail, out MsGraphPasswordProfile currentRaw))
            {
                return new List<AzureAdChangeDetail>();
            }

            // CreateDetails is an iterator, so the comparison runs only when the result is
            // enumerated.
            return CreateDetails(profileRaw, currentRaw);
        }

        /// <summary>
        /// Creates details for nested settings, Password Update and Password MFA.
        /// </summary>
        /// <param name="profileRaw">Old value for password profile.</param>
        /// <param name="currentRaw">New value for password profile.</param>
        /// <returns></returns>
        private IEnumerable<AzureAdChangeDetail> CreateDetails (MsGraphPasswordProfile profileRaw,
            MsGraphPasswordProfile currentRaw)
        {
            // A null profile, or a flag left null inside a profile, counts as false, so going from
            // no profile to a profile with both flags unset produces no detail.
            bool previousNextSignIn = false;
            bool previousNextSignInMfa = false;
            if (profileRaw != null)
            {
                previousNextSignIn = profileRaw.ForceChangePasswordNextSignIn.GetValueOrDefault();
                previousNextSignInMfa = profileRaw.ForceChangePasswordNextSignInWithMfa.GetValueOrDefault();
            }

            bool currentNextSignIn = false;
            bool currentNextSignInMfa = false;
            if (currentRaw != null)
            {
                currentNextSignIn = currentRaw.ForceChangePasswordNextSignIn.GetValueOrDefault();
                currentNextSignInMfa = currentRaw.ForceChangePasswordNextSignInWithMfa.GetValueOrDefault();
            }

            // Example: an old ForceChangePasswordNextSignIn of null and a new value of true give a
            // "Require password update" detail going from "False" to "True", since bool.ToString
            // yields those capitalized words.
            if (!previousNextSignIn.Equals(currentNextSignIn))
            {
                AzureAdChangeDetail nextSignInDetail = new AzureAdChangeDetail
                {
                    PropertyName = "Require password update",
                    PropertyNameInternal = PropertyName,
                    PropertyType = DetailValueType.SingleValue
                };
                nextSignInDetail.PreviousValues.Add(new AzureAdValue {Value =previousNextSignIn.ToString() });
                nextSignInDetail.CurrentValues.Add(new AzureAdValue{Value = currentNextSignIn.ToString()});

                yield return nextSignInDetail;
            }
            // This flag is checked independently of the first, so one profile change can yield
            // zero, one or two details, with the password update detail first.
            if (!previousNextSignInMfa.Equals(currentNextSignInMfa))
            {
                AzureAdChangeDetail nextSignInMfaDetail = new AzureAdChangeDetail
                {
                    PropertyName = "Require MFA for password update",
                    PropertyNameInternal = PropertyName,
                    PropertyType = DetailValueType.SingleValue
                };
                nextSignInMfaDetail.PreviousValues.Add(new AzureAdValue { Value = previousNextSignInMfa.ToString() });
                nextSignInMfaDetail.CurrentValues.Add(new AzureAdValue { Value = currentNextSignInMfa.ToString() });

                yield return nextSignInMfaDetail;
            }
        }
    }
}
