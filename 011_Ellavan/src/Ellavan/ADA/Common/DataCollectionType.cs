namespace Ellavan.ADA.Common
{
    public enum DataCollectionType
    {
        RealTime,
        Daily,
        Forced
    }
}
