/*
 * Data holder for a role template: an AzureAdObject with a display name and description.
 * DirectoryRoleTemplateConverter fills it, and DirectoryRoleStorage uses it to build roles missing
 * from storage.
 */
using Ellavan.AzureAd.Snapshot;
using Ellavan.Common.MicrosoftGraph;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class DirectoryRoleTemplate : AzureAdObject
    {
        private string description;

        private string displayName;

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                this.displayName = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }
    }
}
