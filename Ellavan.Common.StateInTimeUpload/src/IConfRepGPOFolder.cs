using System.Collections.Generic;

namespace Ellavan.Common.StateInTimeUpload
{
    public interface IConfRepGPOFolder
    {
        /// <summary>
        /// Settings rows for this folder. Their Value0 to Value9 columns line up with Header0 to
        /// Header9.
        /// </summary>
        List<IConfRepGPOProperties> GPOProperties { get; set; }

        /// <summary>
        /// Name of Gpo folder e.g. Managed Templates, Extra Registry Settings, Administrative Templates
        /// </summary>
        string FolderName { get; set; }

        /// <summary>
        /// Internal name of a Gpo folder
        /// </summary>
        string FolderInternalName { get; set; }

        /// <summary>
        /// Value is a strngified collection of column header names
        /// </summary>
        string Header0 { get; set; }
        /// <summary>
        /// Header0 through Header9 give ten column slots. HeaderN describes the same column as
        /// ValueN in each IConfRepGPOProperties of GPOProperties.
        /// </summary>
        string Header1 { get; set; }
        string Header2 { get; set; }
        string Header3 { get; set; }
        string Header4 { get; set; }
        string Header5 { get; set; }
        string Header6 { get; set; }
        string Header7 { get; set; }
        string Header8 { get; set; }
        string Header9 { get; set; }
    }
}
