/*
 * Wraps the archive settings node, renaming it to AuditArchive and adding defaults on
 * construction, then maps three attributes to typed properties. Archiving defaults to on, the path
 * to empty and the custom account flag to off, and values already stored are left untouched.
 */
using System;
using System.Security;
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
    public class AuditArchiveSettings : IACNodeCompatible, IDisposable

    {
        private IACNode settingsNode;
        public const string AuditArchive = "AuditArchive";

        public AuditArchiveSettings(IACNode node)
        {
            settingsNode = node;
            InitializeDefaults();
        }

        private void InitializeDefaults()
        {
            if (!settingsNode.Name.Equals("AuditArchive"))
            {
                settingsNode.Name = "AuditArchive";
            }

            // Enabled is written only when it is absent, so a stored false survives when the node
            // is wrapped again.
            if (settingsNode.CheckAttribute("Enabled") == null)
            {
                settingsNode.SetAttribute("Enabled", true);
            }

            if (settingsNode.CheckAttribute("Path") == null)
            {
                settingsNode.SetAttribute("Path", string.Empty);
            }

            if (settingsNode.CheckAttribute("UseCustomAccount") == null)
            {
                settingsNode.SetAttribute("UseCustomAccount", false);
            }
        }

        /// <summary>
        /// The property is named for long-term archiving, but its value is stored under the plain
        /// Enabled attribute of this node.
        /// </summary>
        public bool IsLongTermArchivingEnabled
        {
            get { return settingsNode.GetAttributeBool("Enabled"); }
            set { settingsNode.SetAttribute("Enabled", value); }
        }

        public string ArchivePath
        {
            get { return settingsNode.GetAttributeString("Path"); }
            set { settingsNode.SetAttribute("Path", value); }
        }

        public bool UseCustomAccount
        {
            get { return settingsNode.GetAttributeBool("UseCustomAccount"); }
            set { settingsNode.SetAttribute("UseCustomAccount", value); }
        }

        public IACNode GetNode()
        {
            return settingsNode.CloneNode(true);
        }

        /// <summary>
        /// Disposes the wrapped node itself, so the node passed to the constructor is disposed
        /// along with the wrapper.
        /// </summary>
        public void Dispose()
        {
            if (settingsNode != null)
            {
                settingsNode.Dispose();
            }
        }
    }
}
