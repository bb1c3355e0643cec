using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.Exchange2010
{
    /// <summary>
    /// Written from its subclasses (CmdletToADChangeMapper, CmdletToECRChangeMapper) and the callers
    /// of ICmdletMapper (BaseCmdletProcessor, ExchangeCmdletProcessor): maps admin-audit-log cmdlets
    /// and their parameters to change records through rule lists. The lists start empty; a subclass
    /// loads its own files in InitializeContainers, which runs once, from the constructor.
    /// </summary>
    public abstract class BaseCmdletMapper : ICmdletMapper
    {
        protected PropValueParser propvalsContainer;
        protected OmitContainer omitContainer;
        protected PropContainer propnamesContainer;
        protected PropContainer chtypeContainer;
        protected OmitContainer addedDetailsContainer;

        protected BaseCmdletMapper(string domainName)
        {
            InitializeContainers(domainName);
        }

        protected virtual void InitializeContainers(string domainName)
        {
            propvalsContainer = new PropValueParser();
            omitContainer = new OmitContainer();
            propnamesContainer = new PropContainer();
            chtypeContainer = new PropContainer();
            addedDetailsContainer = new OmitContainer();
        }

        /// <summary>A cmdlet listed in the omit list is not reported.</summary>
        public virtual bool IsOmitCmdlet(string str)
        {
            return omitContainer.IsOmit(str);
        }

        public virtual bool IsOmitProperty(string str)
        {
            return false;
        }

        /// <summary>
        /// Maps the detail's values through the value rules; where no rule said whether the property
        /// holds several values, IsSingleValued decides.
        /// </summary>
        public virtual void ProcessPropVal(ADChangeElem adce, ADChangeDetails adcd)
        {
            bool multiOrNomultiIsSet = false;
            propvalsContainer.ParseDetail(adce, adcd, ref multiOrNomultiIsSet);
            if (!multiOrNomultiIsSet)
                adcd.bMulti = !IsSingleValued(adcd.strPropName_Full);
        }

        /// <summary>The name the property list gives the parameter, or the default when it lists none.</summary>
        public virtual string MapPropName(string searchString, string defaultString)
        {
            string mapped = propnamesContainer.MapPropName(searchString);
            return mapped == searchString ? defaultString : mapped;
        }

        public virtual string MapObjectType(string searchString, string defaultString)
        {
            return defaultString;
        }

        /// <summary>
        /// The change type the change-type list gives the cmdlet (by name or number); a cmdlet it does
        /// not list is a modification.
        /// </summary>
        public virtual ChangeType GetCmdletChangeType(string cmdlet)
        {
            ChangeType changeType;
            string value = chtypeContainer.GetPropValue(cmdlet);
            if (value != null && Enum.TryParse(value.Trim(), true, out changeType))
                return changeType;
            return ChangeType.ctModify;
        }

        /// <summary>"cmdlet-parameter" pairs whose values are reported as added and removed.</summary>
        public virtual bool IsAddedOrRemovedDetail(string str)
        {
            return addedDetailsContainer.IsOmit(str);
        }

        public virtual bool IsSingleValued(string propertyName)
        {
            return true;
        }

        public virtual List<EllaVanPrefixes> GetPropertyPrefixes(string cmdletName, string propName)
        {
            return propvalsContainer.GetPropertyPrefixes(cmdletName, propName);
        }
    }
}
