// Part of the VMA host (177), missing from the tree and written from its callers (ApiInfoFactory):
// the VMware API folders of the host's config file (section "apiInfos" of VmaCollector.exe.config,
// elements read through ApiInfoElementCollection), highest version first.
using System.Configuration;
using System.Linq;
using Ellavan.Vma.Common.Api;
using Ellavan.Vma.Host.BLL;

namespace Ellavan.Vma.Host.BLL
{
    public sealed class ApiInfoSection : ConfigurationSection
    {
        public const string SectionName = "apiInfos";

        [ConfigurationProperty("", IsDefaultCollection = true)]
        public ApiInfoElementCollection ApiInfos => (ApiInfoElementCollection)base[""];
    }
}

/// <summary>In the global namespace, where Program's ApiInfoFactory finds it.</summary>
public sealed class ApiInfoList : IApiInfoCollection
{
    public ApiInfoList()
    {
        var section = (ApiInfoSection)ConfigurationManager.GetSection(ApiInfoSection.SectionName);
        Infos = section == null
            ? new ApiInfo[0]
            : section.ApiInfos.Cast<VersionConfigElement>()
                .OrderByDescending(e => e.MajorNumber).ThenByDescending(e => e.MinorNumber)
                .Select(e => new ApiInfo(e.MajorNumber, e.MinorNumber, e.Directory)).ToArray();
    }

    public ApiInfo[] Infos { get; }
}
