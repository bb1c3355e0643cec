namespace Ellavan.SQLA.Sit.Collect
{
    /// <summary>
    /// Where a snapshot collection reports what went wrong without stopping it (a database that
    /// could not be read, missing admin rights).
    /// </summary>
    public interface ICollectStatus
    {
        void AddCollectError(string error);

        void AddCollectWarning(string warning);
    }
}
