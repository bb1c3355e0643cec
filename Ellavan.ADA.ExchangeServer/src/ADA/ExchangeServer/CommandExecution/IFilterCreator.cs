namespace Ellavan.ADA.ExchangeServer.CommandExecution
{
    /// <summary>
    /// Allows to create complete filter expressions
    /// </summary>
    public interface IFilterCreator
    {
        /// <summary>
        /// Tries to create a filter expression
        /// </summary>
        /// <param name="filter">If successfull - string containing final filter expression, otherwise empty</param>
        /// <returns><see cref="true"/> if <see cref="string"/></returns>
        bool TryGetNextFilter(out string filter);

        /// <summary>
        /// True if there are more filter expressions to create, False if all filters are used
        /// </summary>
        /// <returns><see cref="true"/> if true, <see cref="false"/> otherwise</returns>
        bool MoreDataLeft();
    }
}
