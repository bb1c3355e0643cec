/*
 * Holds three deletion flags, each a plain get/set with no checks, so setting one never changes
 * another and callers must keep them consistent.
 */
namespace Ellavan.O365.AzureAd.DiffQuery
{
    public class DiffQueryIsDeletedProperty
    {
        private bool presentInChange;

        private bool isDeleted;

        private bool isSoftDeleted;

        public bool PresentInChange
        {
            get
            {
                return this.presentInChange;
            }

            set
            {
                this.presentInChange = value;
            }
        }

        public bool IsDeleted
        {
            get
            {
                return this.isDeleted;
            }

            set
            {
                this.isDeleted = value;
            }
        }

        public bool IsSoftDeleted
        {
            get
            {
                return this.isSoftDeleted;
            }

            set
            {
                this.isSoftDeleted = value;
            }
        }
    }
}
