using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.Common.Exchange2010
{
    public interface ICmdletMapper
    {
        bool IsOmitCmdlet(string str);
        bool IsOmitProperty(string str);
        void ProcessPropVal(ADChangeElem adce, ADChangeDetails adcd);
        /// <summary>
        /// MapPropName and MapObjectType each take a fallback string alongside the search string.
        /// </summary>
        string MapPropName(string searchString, string defaultString);
        string MapObjectType(string searchString, string defaultString);
        ChangeType GetCmdletChangeType(string cmdlet);
        bool IsAddedOrRemovedDetail(string str);
        bool IsSingleValued(string property);
        /// <summary>
        /// Returns a list because a property can carry several prefixes; EllaVanPrefixes is also a
        /// flags enum.
        /// </summary>
        List<EllaVanPrefixes> GetPropertyPrefixes(string cmdletName, string propName);
    }
}
