/*
 * Cmdlet mapper driven by per-domain text mapping files. InitializeContainers loads the property
 * map and the change-type, ignored-object-type and cmdlet-settings containers. Each falls back to
 * an empty container with a traced warning when loading fails. The constructor separately loads
 * the multi-valued property list. Omission checks invert membership in the property map, and
 * MapPropName and MapObjectType add a default fallback and lowercasing to lookups.
 */
using System;
using System.Diagnostics;

using Ellavan.ADA.Common.Mapping;
using Ellavan.ADA.Common.EllavanLists;


namespace Ellavan.ADA.Common.Exchange2010
{
    public class CmdletToADChangeMapper : BaseCmdletMapper
    {
        /// <summary>
        /// Source of the IsOmitCmdlet, MapPropName and IsOmitProperty answers.
        /// </summary>
        protected AALToADPropContainer propertiesMapContainer;
        /// <summary>
        /// Keys of the form "&lt;cmdlet&gt;-&lt;property&gt;" listed here are treated as
        /// multi-valued by IsSingleValued.
        /// </summary>
        IOmitContainer multiValuesContainer;

        public CmdletToADChangeMapper(string domainName)
            : base(domainName)
        {
            multiValuesContainer = new ListContainersLoader(domainName, null).AALMultiValuesContainer();
        }

        /* Инициализация контейнеров */
        protected override void InitializeContainers(string domainName)
        {
            // The base containers are set up first. The assignments below then set
            // chtypeContainer, omitContainer and propnamesContainer from this domain's files.
            base.InitializeContainers(domainName);

            try
            {
                string szFullFileName = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(
                    //настройки для Рестора, Компаре, итд
                    EllaVanObjectMappingFile.ADChangeMapping,
                    domainName);

                this.propertiesMapContainer = new AALToADPropContainer(new TxtFileReader(szFullFileName), false);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("CmdletProcessorInitHook"
                    + ".InitializeContainers - Не смогли загрузить данные из контейнера для проперти "
                    + e.ToString());
                // A failed load leaves an empty container rather than null, so later lookups
                // always have an object to call.
                this.propertiesMapContainer = new AALToADPropContainer();
            }

            try
            {
                string szFullFileName = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(
                    //настройки для Рестора, Компаре, итд
                    EllaVanObjectMappingFile.ChangeType,
                    domainName);

                this.chtypeContainer = new PropContainer(new TxtFileReader(szFullFileName), false);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("CmdletProcessorInitHook"
                    + ".InitializeContainers - Не смогли загрузить данные из контейнера"
                    + " для типа изменения " + e.ToString());
                this.chtypeContainer = new PropContainer();
            }
            try
            {
                string szFullFileName = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(
                    //настройки для Рестора, Компаре, итд
                    EllaVanObjectMappingFile.IgnoredObjectTypes,
                    domainName);

                this.omitContainer = new OmitContainer(new TxtFileReader(szFullFileName), false);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("CmdletProcessorInitHook"
                    + ".InitializeContainers - Не смогли загрузить данные из контейнера "
                    + "для пропуска объектов " + e.ToString());
                this.omitContainer = new OmitContainer();
            }
            try
            {
                string szFullFileName = Ellavan.ADA.Common.PropertyNamesProcessor.GetFilePathByExecModule(
                    //настройки для Рестора, Компаре, итд
                    EllaVanObjectMappingFile.Cmdletsettings,
                    domainName);

                this.propnamesContainer = new PropContainer(new TxtFileReader(szFullFileName), false);
            }
            catch (Exception e)
            {
                Trace.TraceWarning("CmdletProcessorInitHook"
                    + ".InitializeContainers - Не смогли загрузить данные из контейнера для проперти "
                    + e.ToString());
                this.propnamesContainer = new PropContainer();
            }
        }

        public override bool IsOmitCmdlet(string str)
        {
            // A cmdlet is kept if the map contains its name or a "<cmdlet>-grouptype" entry,
            // looked up with the second argument true. Otherwise it is omitted.
            return !(propertiesMapContainer.ContainPropName(str, false)
                    || propertiesMapContainer.ContainPropName(str + "-grouptype", true));
        }

        public override string MapPropName(string searchString, string defaultString)
        {
            string strPropResolvedName = propertiesMapContainer.MapPropName(searchString);
            // An unchanged result is treated as having no mapping and is replaced by the caller's
            // default. Example: an unmapped "Set-Mailbox-Alias" returns defaultString.
            if (strPropResolvedName == searchString)
            {
                strPropResolvedName = defaultString;
            }

            return strPropResolvedName;
        }

        public override string MapObjectType(string search_string, string default_string)
        {
            // Whatever the base lookup returns is lowercased.
            return base.MapObjectType(search_string, default_string).ToLower();
        }

        public override bool IsOmitProperty(string str)
        {
            // Omission is the inverse of membership, so any "<cmdlet>-<property>" key missing from
            // the map is omitted.
            return !propertiesMapContainer.ContainPropName(str);
        }

        /// <summary>
        /// Check if property is single-valued
        /// </summary>
        public override bool IsSingleValued(string propertyName)
        {
            // Values are single-valued by default. Only listed keys count as multi-valued, which
            // sets bMulti on property details in BaseCmdletProcessor.
            return !multiValuesContainer.Contains(propertyName);
        }

    }
}
