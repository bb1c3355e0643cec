using Ellavan.Common.SitLib.Upload.Importer;
using Ellavan.Vma.SitProcessing.Snapshot;
using Ellavan.Vma.SitProcessing.Util;
using System;

namespace Ellavan.Vma.SitProcessing.Database
{
    /// <summary>
    /// Full import specialised for analyzed scopes, with import errors ignored.
    /// </summary>
    public class FullImport : Ellavan.Common.SitLib.Upload.Importer.FullImport<SitObjectsAnalyzer>
    {
        /// <summary>
        /// Raises the <see cref="CommonImport{T}.FarmImportErrors"/> event. 
        /// <para>In case of direct SIT processing no need to save somewhere import errors.</para>
        /// </summary>
        protected override void OnFarmImportErrors(object sender, string mpItemName, SeverityLevel severity, Exception ex)
        {
            // in case of direct SIT processing no need to save somewhere import errors
        }
    }
}
