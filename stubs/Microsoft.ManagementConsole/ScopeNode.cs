// Stands in for Microsoft.ManagementConsole.ScopeNode (MMC 3.0 SDK): a node of the console's scope
// tree. Called members only.
namespace Microsoft.ManagementConsole
{
    public class ScopeNode
    {
        public ScopeNode()
        {
        }

        public ScopeNode(bool hideExpandIcon)
        {
        }

        public string DisplayName { get; set; }

        public object Tag { get; set; }
    }
}
