namespace Ellavan.ADA.Common
{
    public enum DataCollectionType
    {
        RealTime,
        Daily,
        Forced,
        // A scope item run (026 initializes SuperSettings with it).
        Scope
    }
}
