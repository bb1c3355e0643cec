// Part of EllaVan.ComputerCollectionCRProviderType, missing from the tree and written from its callers
// (089 ELM provider; 092, 139, 155 use the same names): the computers of a managed object, kept in its
// SharedProviderConfiguration, and the platforms a provider supports.
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;
using sessioninterfaces.ComputerCollectionTypes;

namespace EllaVan.ComputerCollectionCRProviderType
{
    public static class SharedRecources
    {
        public static string ComputerCollectionDescription { get { return "A collection of computers"; } }
        public static Icon ComputerCollectionIcon { get { return SystemIcons.Application; } }
    }

    /// <summary>The platforms whose computers a provider audits.</summary>
    public interface ISupportedPlatforms
    {
        List<Platform> SupportedPlatforms { get; }
    }

    public class ComputerCollectionConfiguration
    {
        public List<DiscoverySharedObject> DiscoverySharedObjects { get; } = new List<DiscoverySharedObject>();
    }

    /// <summary>
    /// Reads and writes the configuration: &lt;ComputerCollection&gt;&lt;Computer Platform="Windows" Name="PC1"/&gt;...
    /// An empty text is an empty collection.
    /// </summary>
    public class ComputerCollectionConfigurator
    {
        public ComputerCollectionConfiguration Configuration { get; private set; } = new ComputerCollectionConfiguration();

        public void Load(string configuration)
        {
            Configuration = new ComputerCollectionConfiguration();
            if (string.IsNullOrEmpty(configuration))
                return;
            PlatformCollection platforms = PlatformCollection.Load();
            foreach (XElement computer in XElement.Parse(configuration).Elements("Computer"))
            {
                string platformName = (string)computer.Attribute("Platform");
                Platform platform = platforms.Find(p => p.Name == platformName) ?? new Platform(platformName);
                Configuration.DiscoverySharedObjects.Add(new DiscoverySharedObject(platform, new ComputerNameSource((string)computer.Attribute("Name"))));
            }
        }

        public string Save()
        {
            XElement root = new XElement("ComputerCollection");
            foreach (DiscoverySharedObject discovered in Configuration.DiscoverySharedObjects)
                root.Add(new XElement("Computer", new XAttribute("Platform", discovered.Platform.Name), new XAttribute("Name", discovered.Source.ToString())));
            return root.ToString(SaveOptions.DisableFormatting);
        }
    }
}

namespace EllaVan.ComputerCollectionCRProviderType
{
    /// <summary>A kind of computer source (a sessioninterfaces.ComputerCollectionTypes.SharedObjectSource type) that a provider takes (139).</summary>
    public class SharedObjectSourceType
    {
        public SharedObjectSourceType(System.Type sourceType)
        {
            SourceType = sourceType;
        }

        public System.Type SourceType { get; }
    }

    /// <summary>The kinds of computer source a provider takes, in the order the page offers them (139).</summary>
    public interface ISupportedComputerSources
    {
        IEnumerable<SharedObjectSourceType> ComputerSources();
    }
}
