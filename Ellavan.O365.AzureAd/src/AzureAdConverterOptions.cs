/*
 * Carries conversion options. IncludeOrigination starts as true unless it is set otherwise.
 */
namespace Ellavan.O365.AzureAd
{
    public class AzureAdConverterOptions
    {
        private bool _includeOrigination = true;
        public AzureAdConverterOptions() { }
        public bool IncludeOrigination { get => _includeOrigination; set => _includeOrigination = value; }
    }
}
