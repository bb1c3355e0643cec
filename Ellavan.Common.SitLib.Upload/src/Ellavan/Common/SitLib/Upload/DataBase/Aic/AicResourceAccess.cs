/*
 * Immutable link between one resource, one trustee and one set of rights; each instance becomes
 * one row of the MergeAccess table parameter. The constructor accepts nulls, but building the row
 * reads all three parts, so a null part would throw during upload.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase.Aic
{
    public class AicResourceAccess
    {
        private readonly AicResource resource;
        private readonly AicTrustee trustee;
        private readonly AicRights rights;

        public AicResourceAccess(AicResource resource, AicTrustee trustee, AicRights rights)
        {
            this.resource = resource;
            this.trustee = trustee;
            this.rights = rights;
        }

        public AicResource Resource
        {
            get
            {
                return this.resource;
            }
        }

        public AicTrustee Trustee
        {
            get
            {
                return this.trustee;
            }
        }

        public AicRights Rights
        {
            get
            {
                return this.rights;
            }
        }
    }
}
