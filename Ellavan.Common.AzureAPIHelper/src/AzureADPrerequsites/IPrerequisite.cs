/*
 * Describes one installable prerequisite: display details, an id, a weight, the prerequisites it
 * depends on, and calls to check requirements, test installation and install.
 */
using System.Collections.Generic;

namespace Ellavan.Common.AzureApiHelper.AzureADPrerequsites
{
    public interface IPrerequisite
    {
        string DisplayName { get; }

        string Description { get; }

        string DownloadLink { get; }

        byte[] Icon { get; }

        string Id { get; }

        bool IsInstalled();

        IEnumerable<IPrerequisite> Dependencies { get; }

        void Install();

        int Weight { get; }

        bool CheckRequirements(ref string errotText);
    }
}
