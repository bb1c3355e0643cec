/*
 * Converts Exchange admin audit log events into AD change records. ToADChanges passes each event
 * to CmdletToADChangeElem. That method drops omitted cmdlets, asterisk or empty callers and failed
 * events, and builds the element from the cmdlet name via GetChangeElemBasis. It then gathers
 * details, first from modified properties and then from cmdlet parameters, renames and prunes
 * them, and adds group-type data for groups. The injected ICmdletMapper makes every omission,
 * naming, object-type, change-type and multi-valued decision, and the protected virtual steps let
 * subclasses change path, time, initiator and extra-detail handling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations;
using Ellavan.ADA.Common.Utils;
using static Ellavan.ADA.Common.Utils.DateTimeUtils;
using Ellavan.ADA.Record.ADChange.Elements;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Auditing.Workflow.Common;
using Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations.Management;
using Ellavan.ADA.Common.Services.ChangeTypeService;
using Ellavan.ADA.Common.Services.ObjectTypeService;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class BaseCmdletProcessor : ICmdletProcessor
    {
        protected string domainName;
        /// <summary>
        /// Mapper consulted for every omission, naming, object type, change type, value processing
        /// and single-valued decision made below.
        /// </summary>
        protected ICmdletMapper aalMapper;
        /// <summary>
        /// Passed to GetChangeElemBasis, which asks it for the object path of each event.
        /// </summary>
        protected PathProcessor pathProcessor;
		/// <summary>
		/// Built once per processor for the same domain and applied to each element in
		/// ProcessDetailsForAddedObjects.
		/// </summary>
		private readonly OmitFilter omitFilter;
        /// <summary>
        /// Used only in ProcessGroupType to resolve the group-type value of a group from its
        /// original distinguished name.
        /// </summary>
        private CnObjectIdResolver cnObjectIdResolver=new CnObjectIdResolver();

        public BaseCmdletProcessor(ICmdletMapper mapper, PathProcessor pathProcessor, string domainName)
        {
            this.domainName = domainName;
            this.aalMapper = mapper;
            this.pathProcessor=pathProcessor;
	        omitFilter = new OmitFilter(domainName);
        }

        public ADChanges ToADChanges(List<AALResult._Event> lstAalEvents)
        {
            ADChanges adc = new ADChanges();
            foreach (AALResult._Event ev in lstAalEvents)
            {
                // A null element means the event was filtered out. Only non-null elements are
                // collected, so the result can be empty even for a non-empty input list.
                ADChangeElem adChangeElem = CmdletToADChangeElem(ev);
                //-V3020
                if (adChangeElem == null)
                {
                    continue;
                }
                adc.changes.Add(adChangeElem);
            }
            return adc;
        }

        /*=========================================*/
        /*================Commons==================*/
        /*=========================================*/
        public virtual ADChangeElem CmdletToADChangeElem(AALResult._Event ev)
        {

            /***************************************/
            /*****************HACK******************/
            /***************************************/
            if (this.aalMapper.IsOmitCmdlet(ev.Cmdlet))
            {
                // Each early null return in this method drops the event entirely, and ToADChanges
                // skips nulls.
                return null;
            }

            /***************************************/
            /*Omiting Events from MS Exchange Server*/
            /***************************************/
            string strCaller = ev.Caller;
            // All() is also true for an empty string, so an event with an empty caller is dropped
            // as well.
            if (strCaller.All(a => a.Equals('*')))
            {
                return null;
            }


            /***************************************/
            /****************Those Who**************/
            /***************************************/
            string who = GetWho(ev);

            /***************************************/
            /***************That Time***************/
            /***************************************/
            DateTime when = GetWhen(ev);

            /***************************************/
            /****************Where******************/
            /***************************************/
            string where = ev.OriginatingServer;

            /***************************************/
            /*********What has been changed*********/
            /***************************************/
            ADChangeElem adce = GetChangeElemBasis(ev, pathProcessor);
            // GetChangeElemBasis returns null for unsuccessful events, which are dropped here
            // before any detail work.
            if (adce == null)
            {
                return adce;
            }

            //1=Added/Create, 2=Deleted/Delete, 3=Modified/Modify, 4=Moved, 5=Renamed
            adce.WhenChanged = DateTimeUtils.ToActiveDirectoryDateTimeString(when);
            adce.when = when;
            // The initiator and server maps are keyed by the caller, so each element starts with
            // exactly one entry built from this event.
            adce.hWhoChanged[who] = when;
            adce.hWhereChanged[who] = new List<string>(new string[] { where });
            adce.Subjects.Add(new Subject() { Initiator = who, ModificationTime = when, OriginatingServer = where, Source = InformationSource.Exchange });
            /***************************************/
            /********what a was Modified ON???******/
            /***************************************/


            /***************************************/
            /*****First: Collect Modified Props******/
            /***************************************/
            List<string> iDetailsFullNames = new List<string>();
            // PropertiesToADChangeDetails fills this with the names of properties whose old and
            // new values match after trimming. The parameter loop below uses it to keep parameters
            // with those names out.
            List<string> iClearProps = new List<string>();
            List<ADChangeDetails> iDetails = new List<ADChangeDetails>();

            // Created objects take every changed property without omit checks. Other change types
            // let the mapper drop omitted properties.
            if (adce.ctChangeType == ChangeType.Created)
            {
                iDetails = PropertiesToADChangeDetails(ev, who, when, where, iClearProps, false);
            }
            else
            {
                iDetails = PropertiesToADChangeDetails(ev, who, when, where, iClearProps, true);
            }

            // Records the full names of property details already taken, so a parameter of the same
            // name does not add a second detail.
            foreach (ADChangeDetails adcd in iDetails)
            {
                iDetailsFullNames.Add(adcd.strPropName_Full);
            }
            // Property details are appended first, so they come before parameter details in
            // arrDetails.
            adce.arrDetails.AddRange(iDetails);
            /***************************************/
            /****Second: Collect Parameters props***/
            /***************************************/
            if (adce.ctChangeType == ChangeType.Created)
            {
                iDetails = ParametersToADChangeDetails(ev, who, when, where, false);
            }
            else
            {
                iDetails = ParametersToADChangeDetails(ev, who, when, where, true);
            }

            foreach (ADChangeDetails adcd in iDetails)
            {
                // Properties win over parameters. A parameter is added only if no property detail
                // has its full name and the property was not recorded as unchanged.
                if (!iDetailsFullNames.Contains(adcd.strPropName_Full) && !iClearProps.Contains(adcd.strPropName_Full))
                {
                    adce.arrDetails.Add(adcd);
                }
            }

            /***************************************/
            /********For added/removed props********/
            /***************************************/
            ProcessSpecialFileForNonModifiedObjects(ev, adce);
            /***************************************/
            /********Final arrDetails Filtration****/
            /***************************************/
            if (adce.arrDetails.Count > 0)
            {
                // By this point ProcessSpecialFileForNonModifiedObjects has cut Created and
                // Deleted elements down to their listed details. Each remaining detail has its
                // value processed by the mapper before its display name is mapped, while
                // strPropName_Full keeps the raw name for later lookups.
                foreach (ADChangeDetails v in adce.arrDetails)
                {
                    aalMapper.ProcessPropVal(adce, v);
                    MapDetailPropName(ev, v);
                }
                // Iterates backwards so RemoveAt does not shift entries not yet visited. Property
                // details whose values are both empty or equal are dropped. Parameter details are
                // always kept, and their old value is always empty.
                for (int i = adce.arrDetails.Count - 1; i >= 0; i--)
                {
                    ADChangeDetails v = (ADChangeDetails)adce.arrDetails[i];
                    if (!v.bIsExchangeParameterAAL)
                    {
                        if ((v.strOldVal.Length == 0 && v.strNewVal.Length == 0) || v.strOldVal == v.strNewVal)
                        {
                            adce.arrDetails.RemoveAt(i);
                        }
                    }
                }
            }
            else if (adce.ctChangeType == ChangeType.Modified)
            {
                // Only a Modified element with no details reaches here. A name-only detail from
                // ProcessModified keeps it from being dropped as empty below.
                ADChangeDetails adChangeDetailsModified = ProcessModified(ev, where, when, who);
                if (adChangeDetailsModified != null)
                {
                    adce.arrDetails.Add(adChangeDetailsModified);
                }
            }
            /***************************************/
            /******Spec Details for Created objs****/
            /***************************************/
            ProcessDetailsForAddedObjects(adce);

            /***************************************/
            /************Additional Accessories*****/
            /***************************************/
            adce.arrDetails.AddRange(CreateAdditionalDetails(ev, adce.strObjectType, who, where, when));

            /***************************************/
            /************Omit empty ADCE hack*******/
            /***************************************/
            if (adce.ctChangeType == ChangeType.Modified &&
                adce.arrDetails.Count == 0)
            {
                // A Modified element is dropped only if nothing is left after omit filtering and
                // after CreateAdditionalDetails has appended its results. Created and Deleted
                // elements are returned even with no details.
                return null;
            }


            // ProcessGroupType must run first, because TryDetectGroupTypeChanges reads the
            // GroupType property it stores.
            if (adce.strObjectType.EqualsCaseInsensitive(O_O.Group))
            {
                ProcessGroupType(adce, ev.ObjectModified_orig);
                if (adce.ctChangeType == ChangeType.Modified)
                {
                    TryDetectGroupTypeChanges(adce, ev.ObjectModified_orig);
                }
            }

            return adce;
        }

        /// <summary>
        /// Derives the group category from the stored GroupType value and prefixes it onto the name
        /// of each detail whose mapped name equals AD.GroupType. Any exception is only traced as a
        /// warning, and the detail names stay as they were.
        /// </summary>
        private static void TryDetectGroupTypeChanges(ADChangeElem adce, string originalDistinguishedName)
        {
            try
            {
                string groupCategory = nwGroupType.ProcessGroupType(((ADProp)(adce.htRWObjProps[O_A.GroupType])).m_value);
                for (int i = 0; i <= adce.arrDetails.Count - 1; i++)
                {
                    ADChangeDetails adcd = (adce.arrDetails[i] as ADChangeDetails);
                    // Compares against the name already mapped by MapDetailPropName, not the raw
                    // full name.
                    if (adcd.strPropName.Equals(AD.GroupType))
                    {
                        adcd.strPropName = groupCategory + Nonliterals.GroupType;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("ADChangeCmdletCreator - protectedTryDetectGroupTypeChanges - Go change type of groups is detected with name {0}. Error details: {1}", originalDistinguishedName, ex);
            }
        }

        /// <summary>
        /// Resolves the group type from the original distinguished name and stores it on the
        /// element as a GroupType property. Any failure is traced as a warning, and the element is
        /// left without that property.
        /// </summary>
        private void ProcessGroupType(ADChangeElem adce, string originalDistinguishedName)
        {
            try
            {
                int groupTypeInt = cnObjectIdResolver.ResolveCanonicalId(originalDistinguishedName);

                ADProp gt = new ADProp(O_A.GroupType, groupTypeInt.ToString());

                adce.htRWObjProps.Add(O_A.GroupType, gt);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("ADChangeCmdletCreator - ProcessGroupType - Go change type of groups is detected with name {0}. Error details: {1}", originalDistinguishedName, e);
            }
        }

        /// <summary>
        /// Runs for every change type, not only Created. The omit filter gets the whole element
        /// after detail pruning.
        /// </summary>
        protected virtual void ProcessDetailsForAddedObjects(ADChangeElem adce)
        {
            omitFilter.ApplyOmitFilter(adce);
        }

        /// <summary>
        /// For Created and Deleted elements, keeps only details whose "&lt;cmdlet&gt;-&lt;full
        /// property name&gt;" key the mapper lists as an added-or-removed detail; Modified and
        /// other types pass through untouched. Example: under New-Mailbox, a detail Alias survives
        /// only if New-Mailbox-Alias is listed.
        /// </summary>
        protected virtual void ProcessSpecialFileForNonModifiedObjects(AALResult._Event ev, ADChangeElem adce)
        {
            if (adce.ctChangeType == ChangeType.Created || adce.ctChangeType == ChangeType.Deleted)
            {
                for (int i = adce.arrDetails.Count - 1; i >= 0; i--)
                {
                    ADChangeDetails v = (ADChangeDetails)adce.arrDetails[i];
                    if (!aalMapper.IsAddedOrRemovedDetail(ev.Cmdlet + "-" + v.strPropName_Full))
                    {
                        adce.arrDetails.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Supplies a single name-only detail for a Modified event that produced none. A mapped
        /// "&lt;cmdlet&gt;-empty_flag" entry names the detail. Failing that, Add, Remove and Set
        /// cmdlets get a name derived from the cmdlet via CapsWordsParse, and anything else returns
        /// null so the element is later dropped.
        /// </summary>
        protected virtual ADChangeDetails ProcessModified(AALResult._Event ev, string where, DateTime when, string who)
        {
            string itemType = aalMapper.MapPropName(ev.Cmdlet + "-empty_flag", string.Empty);
            // An empty result means no mapping exists, since the default passed in is empty.
            if (itemType.Length > 0)
            {
                return AdcdCommon(who, when, where, itemType, string.Empty, string.Empty, true);
            }
            else if (ev.Cmdlet.StartsWith(AALCmdletsPrefixes.Add)
                || ev.Cmdlet.StartsWith(ObjectModifiedService_51.kCmdPrefixRemove)
                || ev.Cmdlet.StartsWith(ObjectModifiedService_51.kCmdPrefixSet))
            {
                return AdcdCommon(who, when, where, StringFunctions.CapsWordsParse(ev.Cmdlet.Replace(AALCmdletsPrefixes.Get, string.Empty), false), string.Empty, string.Empty, true);
            }
            else
            {
                return null;
            }
        }

        protected virtual void MapDetailPropName(AALResult._Event ev, ADChangeDetails adcd)
        {
            // Looks up "<cmdlet>-<full name>" in the mapper and falls back to the full name run
            // through CapsWordsParse. Only strPropName changes.
            adcd.strPropName = aalMapper.MapPropName(ev.Cmdlet + "-" + adcd.strPropName_Full, StringFunctions.CapsWordsParse(adcd.strPropName_Full, false));
        }

        /*=========================================*/
        /*================Exchange=================*/
        /*=========================================*/
        protected virtual List<ADChangeDetails> ParametersToADChangeDetails(AALResult._Event ev, string who, DateTime when, string where, bool checkOmiting)
        {
            // Turns each cmdlet parameter into a detail with an empty old value, marked as a
            // parameter so the final cleanup keeps it. Without checkOmiting every parameter is
            // taken. With it, a parameter is skipped if the mapper omits either "<cmdlet>-<name>"
            // or "empty_double_<cmdlet>-<name>".
            List<ADChangeDetails> arrParameters = new List<ADChangeDetails>();
            foreach (AALResult._Event._CmdletParameters._Parameter p in ev.CmdletParameters.Parameters)
            {
                if (checkOmiting && aalMapper.IsOmitProperty(ev.Cmdlet + "-" + p.Name))
                {
                    continue;
                }
                // With CmdletToADChangeMapper, where omitted means unmapped, a parameter passes
                // the checks only if both keys are mapped.
                if (!checkOmiting || !aalMapper.IsOmitProperty("empty_double_" + ev.Cmdlet + "-" + p.Name))
                {
                    ADChangeDetails adcd = AdcdCommon(who, when, where, p.Name, p.Value, string.Empty, false);
                    adcd.bIsExchangeParameterAAL = true;
                    arrParameters.Add(adcd);
                }
            }
            return arrParameters;
        }

        protected virtual List<ADChangeDetails> PropertiesToADChangeDetails(AALResult._Event ev, string who, DateTime when, string where, List<string> notModifiedPropnames, bool checkOmiting)
        {
            // Properties with both values empty are ignored. Those whose values match after
            // trimming go into notModifiedPropnames even if the mapper would omit them. The rest
            // become details unless omitted. A null list is replaced only locally, so the caller
            // then sees none of the recorded names.
            List<ADChangeDetails> arrProperties = new List<ADChangeDetails>();
            if (notModifiedPropnames == null)
            {
                notModifiedPropnames = new List<string>();
            }
            foreach (AALResult._Event._ModifiedProperties._Property p in ev.ModifiedProperties.Properties)
            {
                if (p.NewValue.Length > 0 || p.OldValue.Length > 0)
                {
                    if (p.NewValue.Trim() == p.OldValue.Trim())
                    {
                        notModifiedPropnames.Add(p.Name);
                    }
                    else
                    {
                        if (checkOmiting && aalMapper.IsOmitProperty(ev.Cmdlet + "-" + p.Name))
                        {
                            continue;
                        }
                        // bMulti is true when "<cmdlet>-<name>" appears in the mapper's
                        // multi-valued list.
                        ADChangeDetails adcd = AdcdCommon(who, when, where, p.Name, p.NewValue, p.OldValue, false, !aalMapper.IsSingleValued(string.Format("{0}-{1}", ev.Cmdlet, p.Name))); // it's hack for has_managed_by_group|has_managed_by_object|has_member_of_dl, might be removed in the future
                        adcd.bIsExchangeParameterAAL = false;
                        arrProperties.Add(adcd);
                    }
                }
            }
            return arrProperties;
        }

        /// <summary>
        /// Builds one detail for detailName from the event, with no omit or success checks. Changed
        /// properties are matched case-sensitively and the last match wins. Only when none matches
        /// are cmdlet parameters searched, case-insensitively, again with the last match winning.
        /// Returns null when neither has the name.
        /// </summary>
        public virtual ADChangeDetails CmdletToADChangeDetails(AALResult._Event ev, string detailName)
        {
            ADChangeDetails adcd = null;
            /***************************************/
            /****************Those Who**************/
            /***************************************/
            string who = GetWho(ev);

            /***************************************/
            /***************That Time***************/
            /***************************************/
            DateTime when = GetWhen(ev);

            /***************************************/
            /****************Where******************/
            /***************************************/
            string where = ev.OriginatingServer;

            /***************************************/
            /*****************WHAT******WHAT*******/
            /***************************************/
            foreach (AALResult._Event._ModifiedProperties._Property p in ev.ModifiedProperties.Properties)
            {
                if (p.NewValue.Length > 0 || p.OldValue.Length > 0)
                {
                    if (p.NewValue.Trim() != p.OldValue.Trim())
                    {
                        if (p.Name == detailName)
                        {
                            adcd = AdcdCommon(who, when, where, detailName, p.NewValue, p.OldValue, false);
                            adcd.bIsExchangeParameterAAL = false;
                        }
                    }
                }
            }
            if (adcd == null)
            {
                foreach (AALResult._Event._CmdletParameters._Parameter p in ev.CmdletParameters.Parameters)
                {
                    if (String.Compare(p.Name, detailName, true) == 0)
                    {
                        adcd = AdcdCommon(who, when, where, detailName, p.Value, string.Empty, false);
                        adcd.bIsExchangeParameterAAL = true;
                    }
                }
            }
            return adcd;
        }

        /// <summary>
        /// Returns null for unsuccessful events. Otherwise it creates an element with a new random
        /// GUID, uses the path from pathProcessor as both the old and new path, and takes the
        /// object type from the cmdlet text after the first dash, as mapped by the mapper.
        /// </summary>
        protected virtual ADChangeElem GetChangeElemBasis(AALResult._Event ev, PathProcessor pathProcessor)
        {
            if (!Convert.ToBoolean(ev.Succeeded))
            {
                return null;
            }
            string strObjectPath = ev.ObjectModified;
            strObjectPath = pathProcessor.ResolvePath(ev);
            ADChangeElem adChangeElem = new ADChangeElem
                                            {
                                                strObjectGuid = Guid.NewGuid().ToString(),
                                                bIsExchangeAAL = true,
                                                strObjectPath = strObjectPath,
                                                strObjectPath_New = strObjectPath
                                            };
			
            string strObjectType = ev.Cmdlet;
            // Example: Set-Mailbox gives index 3 and the noun Mailbox. With no dash, or a dash as
            // the last character, the whole cmdlet name is used.
            int index = ev.Cmdlet.IndexOf('-');
            if (index > -1)
            {
                if ((index + 1) < ev.Cmdlet.Length)
                {
                    strObjectType = ev.Cmdlet.Substring(index + 1);
                }
            }
            strObjectType = StringFunctions.CapsWordsParse(strObjectType, false);
            adChangeElem.strObjectType = aalMapper.MapObjectType(ev.Cmdlet, strObjectType);
            adChangeElem.strObjectTypeInSchema = ev.Cmdlet;
            // The change type comes only from the mapper's cmdlet table, and every later branch in
            // CmdletToADChangeElem depends on it.
            adChangeElem.ctChangeType = aalMapper.GetCmdletChangeType(ev.Cmdlet);
            adChangeElem.DuplicateId = IdentifierCreator.CreateGuid();
            return adChangeElem;
        }

        /// <summary>
        /// Extension point that adds nothing here. Its results are appended after omit filtering
        /// and count toward keeping a Modified element.
        /// </summary>
        protected virtual List<ADChangeDetails> CreateAdditionalDetails(AALResult._Event ev, string objectType, string who, string where, DateTime when)
        {
            return new List<ADChangeDetails>();
        }

        protected virtual DateTime GetWhen(AALResult._Event ev)
        {
            // ToUniversalTime leaves a UTC-kind value unchanged and treats Local or Unspecified
            // values as local time.
            return Convert.ToDateTime(ev.RunDateUTC).ToUniversalTime();
        }

        protected virtual string GetWho(AALResult._Event ev)
        {
            return ev.Caller;
        }

        /// <summary>
        /// Seven-argument form that always marks the detail as single-valued.
        /// </summary>
        protected virtual ADChangeDetails AdcdCommon(string who, DateTime when, string where, string prop_name, string newVal, string oldVal, bool bShowOnlyPropName)
        {
            return this.AdcdCommon(who, when, where, prop_name, newVal, oldVal, bShowOnlyPropName, false);
        }

        /// <summary>
        /// Fills a detail with prop_name as both its display and full name, copies oldVal into the
        /// old, origin and full old fields, and copies newVal into the new and origin new fields.
        /// oldVal must be non-null because its length sets bOldEmpty. Initiator and server data
        /// mirror those on the element.
        /// </summary>
        protected virtual ADChangeDetails AdcdCommon(string who, DateTime when, string where, string prop_name, string newVal, string oldVal, bool bShowOnlyPropName, bool multi)
        {
            ADChangeDetails adcd = new ADChangeDetails();
            adcd.bShowOnlyPropName = bShowOnlyPropName;
            adcd.bMulti = multi;
            adcd.strPropName_Full = prop_name;
            adcd.strPropName = prop_name;
            adcd.bOldEmpty = (oldVal.Length == 0);
            adcd.strOldVal = oldVal;
            adcd.strOldValOrigin = oldVal;
            adcd.strOldVal_Full = oldVal;
            adcd.strNewVal = newVal;
            adcd.strNewValOrigin = newVal;
            adcd.bIsExchangeAAL = true;
            adcd.hWhoChanged[who] = when;
            adcd.hWhereChanged[who] = new List<string>(new string[] { where });
            adcd.Subjects.Add(new Subject() { Initiator = who, ModificationTime = when, OriginatingServer = where, Source = InformationSource.Exchange });
            return adcd;
        }


    }
}
