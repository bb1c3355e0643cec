namespace Ellavan.Common.DcLib.Ixdevo
{
    /// <summary>
    /// The asynchronous service for the plain ContainerStat, as the one-parameter
    /// IxdevoRestApiService2 and IxdevoClApiService2 give it.
    /// </summary>
    public interface IIxdevoService2<TDocument> : IIxdevoService2<TDocument, ContainerStat>
    {
    }
}
