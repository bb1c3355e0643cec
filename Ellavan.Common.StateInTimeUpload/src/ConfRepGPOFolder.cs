/*
 * Holds a folder's display and internal names, ten header strings and its list of settings. The
 * class has no logic, so each value is whatever the caller assigns.
 */
namespace Ellavan.Common.StateInTimeUpload
{
    using System.Collections.Generic;

    public class ConfRepGPOFolder : IConfRepGPOFolder
    {
        public string FolderName { get; set; }

        public string FolderInternalName { get; set; }

        public string Header0 { get; set; }

        public string Header1 { get; set; }

        public string Header2 { get; set; }

        public string Header3 { get; set; }

        public string Header4 { get; set; }

        public string Header5 { get; set; }

        public string Header6 { get; set; }

        public string Header7 { get; set; }

        public string Header8 { get; set; }

        public string Header9 { get; set; }

        /// <summary>
        /// This list is not created here, so it stays null until a caller assigns one.
        /// </summary>
        public List<IConfRepGPOProperties> GPOProperties { get; set; }
    }
}
