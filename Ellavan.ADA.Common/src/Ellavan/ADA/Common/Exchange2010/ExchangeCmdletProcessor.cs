/*
 * Turns Exchange cmdlet audit events into AD change detail records by overriding three hooks of
 * the base processor. Each cmdlet parameter becomes one detail record unless the mapper omits it.
 * The mapper's add or remove prefixes decide which value argument the parameter value fills. One
 * extra unified messaging detail is made only for User objects whose cmdlet name ends with a fixed
 * suffix and whose UMEnabled value, or failing that EumEnabled value, changed. Added objects get
 * no extra detail processing here.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.ADA.Reporting.Common.Configurations;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>
    /// The class used for processing Exchange Cmdlet events.
    /// </summary>
    public class ExchangeCmdletProcessor : BaseCmdletProcessor
    {
        public ExchangeCmdletProcessor(ICmdletMapper mapper, PathProcessor pathProcessor, string domainName)
            : base(mapper, pathProcessor, domainName)
        {
        }

        /// <summary>
        /// Scans the event's modified properties in order and compares names case-insensitively via
        /// ToLower; the first match supplies both values and ends the loop. Both outputs are reset
        /// to empty first, so a miss leaves them empty and returns false.
        /// </summary>
        private bool GetPropertyModifiedValue(AALResult._Event ev, string propertyName, ref string oldValue, ref string newvalue)
        {
            bool bPropertyFounded = false;
            oldValue = string.Empty;
            newvalue = string.Empty;
            foreach (var prop in ev.ModifiedProperties.Properties)
            {
                if (prop.Name.ToLower() == propertyName.ToLower())
                {
                    oldValue = prop.OldValue;
                    newvalue = prop.NewValue; ;
                    bPropertyFounded = true;
                    break;
                }
            }
            return bPropertyFounded;
        }

        protected override List<ADChangeDetails> CreateAdditionalDetails(AALResult._Event ev, string objectType, string who, string where, DateTime when)
        {
            List<ADChangeDetails> listAdditionalDetails = new List<ADChangeDetails>();

            string oldValueUmEum = string.Empty;
            string newvalueUmEum = string.Empty;
            // UMEnabled is tried first and EumEnabled only when UMEnabled is absent, so when both
            // are present the UMEnabled values win.
            if (!GetPropertyModifiedValue(ev, "UMEnabled", ref oldValueUmEum, ref newvalueUmEum))
            {
                newvalueUmEum = string.Empty;
                oldValueUmEum = string.Empty;
                GetPropertyModifiedValue(ev, "EumEnabled", ref oldValueUmEum, ref newvalueUmEum);
            }
            //no changes
            if ((string.Compare(oldValueUmEum,newvalueUmEum, true) == 0) || (string.Compare(objectType, "User", true) != 0) || !ev.Cmdlet.ToLower().EndsWith("disable-eumandumneworkconfiguration"))
                return listAdditionalDetails;

            // Reached only for a User object with the matching cmdlet suffix whose old and new
            // values differ ignoring case. Empty to non-empty, such as "" to "True", gives the
            // not-initialized-then-changed wording; non-empty to empty gives the reverse wording.
            // Two differing non-empty values, such as "False" to "True", match neither branch, so
            // the list stays empty.
            if (oldValueUmEum.Length == 0 && newvalueUmEum.Length > 0)
            {
                var adcd = this.AdcdCommon(who, when, where, string.Empty, string.Empty, string.Empty, true);
                adcd.strPropName_Full = StringResourceKeys.Format(StringResourceKeys.ObjectPropertyValuesModifed_ANotInitialized_BChanged_CBecauseParticularCmdletInvoked, StringResourceKeys.Exchange_UMEnabled);
                adcd.strPropName = StringResourceKeys.Format(StringResourceKeys.ObjectPropertyValuesModifed_ANotInitialized_BChanged, StringResourceKeys.Exchange_UMEnabled);
                adcd.bShowOnlyPropName = true;
                // Only this branch sets bFromEvent; the reverse branch below keeps whatever
                // AdcdCommon gave it.
                adcd.bFromEvent = true;
                adcd.strOmitDetail = ev.Cmdlet;
                listAdditionalDetails.Add(adcd);
            }
            if (oldValueUmEum.Length > 0 && newvalueUmEum.Length == 0)
            {
                var adcd = this.AdcdCommon(who, when, where, string.Empty, string.Empty, string.Empty, true);
                adcd.strPropName_Full = StringResourceKeys.Format(StringResourceKeys.ObjectPropertyValueModifed_AInitialized_BNotChanged_CBecauseParticularCmdletInvoked, StringResourceKeys.Exchange_UMEnabled);
                adcd.strPropName = StringResourceKeys.Format(StringResourceKeys.ObjectPropertyValueModifed_AInitialized_BNotChanged, StringResourceKeys.Exchange_UMEnabled);
                adcd.bShowOnlyPropName = true;
                adcd.strOmitDetail = ev.Cmdlet;
                listAdditionalDetails.Add(adcd);
            }
            return listAdditionalDetails;
        }

        protected override List<ADChangeDetails> ParametersToADChangeDetails(AALResult._Event ev, string who, DateTime when, string where, bool checkOmiting)
        {
            List<ADChangeDetails> listAdcd = new List<ADChangeDetails>();
            foreach (AALResult._Event._CmdletParameters._Parameter p in ev.CmdletParameters.Parameters)
            {
                // A parameter is skipped when the mapper omits either of two keys. For cmdlet
                // Set-Mailbox and parameter Alias these are "Set-Mailbox|Alias" and
                // "CmdletParameters|Set-Mailbox|Alias".
                if (this.aalMapper.IsOmitProperty(ev.Cmdlet + "|" + p.Name) || this.aalMapper.IsOmitProperty("CmdletParameters|" + ev.Cmdlet + "|" + p.Name))
                    continue;

                ADChangeDetails adcd = null;
                // MULTI_ADD puts the value in the first value argument and MULTI_REMOVE in the
                // second, both with the extra true flag. MULTI_ADD is checked first, so a
                // parameter carrying both prefixes counts as an addition.
                if (aalMapper.GetPropertyPrefixes(ev.Cmdlet, p.Name).Contains(EllaVanPrefixes.MULTI_ADD))
                {
                    adcd = this.AdcdCommon(who, when, where, p.Name, p.Value, string.Empty, false, true);
                }
                else if (aalMapper.GetPropertyPrefixes(ev.Cmdlet, p.Name).Contains(EllaVanPrefixes.MULTI_REMOVE))
                {
                    adcd = this.AdcdCommon(who, when, where, p.Name, string.Empty, p.Value, false, true);
                }
                else
                {
                    adcd = this.AdcdCommon(who, when, where, p.Name, p.Value, string.Empty, false);
                }

                // Every record built here is flagged as an Exchange cmdlet parameter, whichever
                // branch made it.
                adcd.bIsExchangeParameterAAL = true;
                listAdcd.Add(adcd);
            }

            return listAdcd;
        }
        /// <summary>
        /// Left empty, so added objects get no further detail processing from this processor.
        /// </summary>
        protected override void ProcessDetailsForAddedObjects(ADChangeElem adce)
        {
            return;
        }

    }
}
