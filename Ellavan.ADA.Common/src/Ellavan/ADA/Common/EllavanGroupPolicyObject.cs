/*
 * Mutable holder for a group policy object's GUID, display name, link-enabled value and status.
 * Each property just reads and writes its private field.
 */
namespace Ellavan.ADA.Common
{
    public class EllaVanGroupPolicyObject
    {
        public string PolicyGuid
        {
            get { return PolicyGuid_; }
            set { PolicyGuid_ = value; }
        }

        /// <summary>
        /// This is an int rather than a bool, so any integer is kept as given.
        /// </summary>
        public int LinkEnabled
        {
            get { return LinkEnabled_; }
            set { LinkEnabled_ = value; }
        }

        public int GpoStatus
        {
            get { return GpoStatus_; }
            set { GpoStatus_ = value; }
        }

        public string PolicyDisplayName
        {
            get { return PolicyDisplayName_; }
            set { PolicyDisplayName_ = value; }
        }

        private string PolicyGuid_;
        private int LinkEnabled_;
        private int GpoStatus_;
        private string PolicyDisplayName_;
    }
}
