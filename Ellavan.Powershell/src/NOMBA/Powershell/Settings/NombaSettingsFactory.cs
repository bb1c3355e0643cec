using System.Collections.Generic;
using NOMBA.Powershell.Settings;

namespace NOMBA.Powershell.Settings
{
    /// <summary>
    /// Class with static methods for creating unique instances of settings.
    /// </summary>
    public class NombaSettingsFactory
    {
        /// <summary>
        /// Creates default settings.
        /// </summary>
        public static NombaSettingsXml CreateDefaultNombaMailboxSettings()
        {
            // Each call returns a new instance with its own list, so changing one copy does not
            // affect defaults handed out elsewhere.
            return new NombaSettingsXml
            {
                SupportedMailboxTypes = new List<string>
                {
                    StringLookup.Lookup(-2060006829),
                    StringLookup.Lookup(-2060006847),
                    StringLookup.Lookup(-2060006790),
                    StringLookup.Lookup(-2060006890)
                }
            };
        }
    }
}
