/*
 * Holds report settings as plain get/set properties: licensing state, product identity, the
 * computer's FQDN and attachment options. MailSender.Init passes an instance to
 * ReportNodeBuilder.BuildReportNode to build the configuration node, which then goes to the e-mail
 * client. No property validates or converts its value; each setter stores it as given.
 */
using System;

namespace Ellavan.Common.Reporting.MailNotification
{
    public class ReportMetaInfo
    {
        /// <summary>
        /// Backing fields start at their type defaults: null for the strings, zero for daysLeft and
        /// false for the flags. The constructor then replaces the null in attachmentFileName.
        /// </summary>
        private string licenseType;
        private int daysLeft;
        private bool outOfCompliance;
        private string productDisplayName;
        private string productCode;
        private string computerFqdn;
        private string attachmentFileName;
        private bool containsChangesInAttachment;
        private bool compressAttachment;
        private bool displayWorkstation;

        /// <summary>
        /// Sets AttachmentFileName to an empty string, so an instance built without that setting
        /// holds a non-null name; every other property keeps its type default.
        /// </summary>
        public ReportMetaInfo()
        {
            AttachmentFileName = string.Empty;
        }

        public String LicenseType
        {
            get
            {
                return this.licenseType;
            }
            set
            {
                this.licenseType = value;
            }
        }

        /// <summary>
        /// Any int is stored, zero and negative values included, since no range is enforced here.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                return this.daysLeft;
            }
            set
            {
                this.daysLeft = value;
            }
        }

        public bool IsOutOfCompliance
        {
            get
            {
                return this.outOfCompliance;
            }
            set
            {
                this.outOfCompliance = value;
            }
        }

        public string ProductDisplayName
        {
            get
            {
                return this.productDisplayName;
            }
            set
            {
                this.productDisplayName = value;
            }
        }

        public string ProductCode
        {
            get
            {
                return this.productCode;
            }
            set
            {
                this.productCode = value;
            }
        }

        public string ComputerFqdn
        {
            get
            {
                return this.computerFqdn;
            }
            set
            {
                this.computerFqdn = value;
            }
        }

        public string AttachmentFileName
        {
            get
            {
                return this.attachmentFileName;
            }
            // A later null assignment is stored as is and undoes the non-null value set by the
            // constructor.
            set
            {
                this.attachmentFileName = value;
            }
        }

        public bool ContainsChangesInAttachment
        {
            get
            {
                return this.containsChangesInAttachment;
            }
            set
            {
                this.containsChangesInAttachment = value;
            }
        }

        public bool CompressAttachment
        {
            get
            {
                return this.compressAttachment;
            }
            set
            {
                this.compressAttachment = value;
            }
        }

        public bool DisplayWorkstation
        {
            get
            {
                return this.displayWorkstation;
            }
            set
            {
                this.displayWorkstation = value;
            }
        }
    }
}
