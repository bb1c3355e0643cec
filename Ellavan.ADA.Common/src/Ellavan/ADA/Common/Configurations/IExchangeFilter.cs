namespace Ellavan.ADA.Common.Configurations
{
    // Filter over Exchange server catalog records (lost from this assembly); its implementers
    // in ExchangeFilter.cs each give Filter(ServerCatalog).
    public interface IExchangeFilter : IFilter<ServerCatalog>
    {
    }
}
