/*
 * Holds the per-container IncludeOrigination option, true by default, and renders it as
 * "ContainerIncludeOrigination: value" for trace output.
 */
namespace Ellavan.O365.AzureAd
{
    public class AzureAdContainerSettings
    {
        private bool _includeOrigination = true;
        public AzureAdContainerSettings() { }
        public bool IncludeOrigination { get => _includeOrigination; set => _includeOrigination = value; }
        public override string ToString()
        {
            var container = $"ContainerIncludeOrigination: {IncludeOrigination}";
            return container;
        }
    }
}
