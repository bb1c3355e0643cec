namespace Ellavan.ADA.Common.Logging
{
    /// <summary>
    /// Generic over the error type T, the same parameter IErrorHandler uses.
    /// </summary>
    public interface IErrorFilter<T>
    {
        /// <summary>
        /// Returns true if Log engine need log Error
        /// </summary>
        bool FilterError(T error);
    }
}
