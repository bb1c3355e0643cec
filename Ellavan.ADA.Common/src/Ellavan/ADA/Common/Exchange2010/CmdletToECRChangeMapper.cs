/*
 * Loads five lookup tables for one domain from text files and answers questions about cmdlets from
 * them. The tables hold property values, hidden cmdlets, property names, change types and added
 * details. Each table is loaded in its own try block, so a missing or unreadable file only logs a
 * warning and leaves a default-constructed container in its place while the other tables still
 * load. A cmdlet counts as hidden when the hidden-cmdlet table lists it or it is one of two fixed
 * names. Property prefixes come straight from the property-values table, and every property counts
 * as single-valued.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.Exchange2010
{
    public class CmdletToECRChangeMapper : BaseCmdletMapper
    {
        /// <summary>
        /// The domain name goes to the base constructor unchanged; this class keeps no copy of its
        /// own.
        /// </summary>
        public CmdletToECRChangeMapper(string domainName)
            : base(domainName)
        {
        }

        /// <summary>
        /// Each file path is resolved for the given domain through GetFilePathByExecModule, so
        /// mappers built for different domains read different files.
        /// </summary>
        protected override void InitializeContainers(string domainName)
        {
            try
            {
                var pvFile = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(Consts.Files.ActionPropValProps, domainName);
                // Only this parser is tagged with the domain name; none of the other containers
                // receive it.
                propvalsContainer = new PropValueParser(new TxtFileReader(pvFile), false) {DomainName = domainName};
            }
            catch (Exception e)
            {
                Trace.TraceWarning(Consts.MsgTemplates.cmdletMapInitFailed + e);
                // The default-constructed parser keeps propvalsContainer non-null, so later calls
                // such as GetPropertyPrefixes still have an object to call.
                propvalsContainer = new PropValueParser();
            }

            try
            {
                var omitFile = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(Consts.Files.InvisibleCmdlets, domainName);
                omitContainer = new OmitContainer(new TxtFileReader(omitFile), false);
            }
            catch (Exception e)
            {
                Trace.TraceWarning(Consts.MsgTemplates.invisibleCmdletsLoadFailed + e);
                omitContainer = new OmitContainer();
            }

            try
            {
                var file = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(Consts.Files.ActionPropNamesProps, domainName);
                propnamesContainer = new PropContainer(new TxtFileReader(file), false);
            }
            catch (Exception e)
            {
                Trace.TraceWarning(Consts.MsgTemplates.cmdletPropMapInitFailed + e);
                propnamesContainer = new PropContainer();
            }

            try
            {
                var file = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(Consts.Files.ActionHistory, domainName);
                chtypeContainer = new PropContainer(new TxtFileReader(file), false);
            }
            catch (Exception e)
            {
                Trace.TraceWarning(Consts.MsgTemplates.chactionInitFailed + e);
                chtypeContainer = new PropContainer();
            }

            try
            {
                var file = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(Consts.Files.AdvancedProperties, domainName);
                // The added-details list reuses OmitContainer purely as a list of names.
                addedDetailsContainer = new OmitContainer(new TxtFileReader(file), false);
            }
            catch (Exception e)
            {
                Trace.TraceWarning(Consts.MsgTemplates.addedDetailsInitFailed + e);
                addedDetailsContainer = new OmitContainer();
            }
        }

        /// <summary>
        /// Either match is enough: a name listed in the hidden-cmdlet file, or one of the fixed
        /// names in IsSecure.
        /// </summary>
        public override bool IsOmitCmdlet(string str)
        {
            return omitContainer.IsOmit(str) || IsSecure(str);
        }

        protected bool IsSecure(string str)
        {
            // The list is rebuilt on every call and searched with List.Contains, so the match is
            // exact and case-sensitive; "grant-mailboxaccess" would not match.
            var secureCmdlets = new List<string> {"Grant-MailboxAccess"};
            secureCmdlets.Add("Grant-MailboxAccessToUserAccount");
            return secureCmdlets.Contains(str);
        }

        public override List<EllaVanPrefixes> GetPropertyPrefixes(string cmdletName, string propName)
        {
            return propvalsContainer.GetPropertyPrefixes(cmdletName, propName);
        }

        /// <summary>
        /// Ignores the property name and reports every property as single-valued.
        /// </summary>
        public override bool IsSingleValued(string propertyName)
        {
            return true;
        }
    }
}
