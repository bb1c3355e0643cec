using System.Collections.Generic;
using System.Xml.Serialization;

namespace NOMBA.Powershell.Settings
{
    /// <summary>
    /// Settings with mailbox settings for NOMBA.
    /// </summary>
    public class NombaSettingsXml
    {
        /// <summary>
        /// Null unless set, either by the factory or when loaded from file.
        /// </summary>
        List<string> _supportedTypes;

        /// <summary>
        /// Supported mailbox types
        /// </summary>
        public List<string> SupportedMailboxTypes
        {
            get { return _supportedTypes; }
            set { _supportedTypes = value; }
        }
    }
}
