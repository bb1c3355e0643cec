/*
 * Holds the supported mailbox types and excluded mailbox operations for Nomba Online.
 * NombaOnlineSettingsManager stores it as NombaOnlineSettings.xml.
 */
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace Ellavan.O365.ExchangeOnline.Settings
{
    public class NombaOnlineSettings
    {
        private Collection<string> supportedMailboxTypes;
        private Collection<ExcludedMailboxOperation> excludedMailboxOperations;

        /// <summary>
        /// Both collections start empty, so a fresh instance exposes no null lists. Only an
        /// explicit setter assignment can make them null.
        /// </summary>
        public NombaOnlineSettings()
        {
            SupportedMailboxTypes = new Collection<string>();
            ExcludedMailboxOperations = new Collection<ExcludedMailboxOperation>();
        }

        public Collection<string> SupportedMailboxTypes { get => supportedMailboxTypes; set => supportedMailboxTypes = value; }

        public Collection<ExcludedMailboxOperation> ExcludedMailboxOperations { get => excludedMailboxOperations; set => excludedMailboxOperations = value; }
    }
}
