namespace SCMLib.Streams.Util.Filters
{
    /// <summary>
    /// Filter that consist of list of separate filters
    /// </summary>
    public class FilterChain< T > : IFilter< T >
    {
        /// <summary>
        /// The filters
        /// </summary>
        private readonly System.Collections.Generic.List< IFilter< T > > m_filters = new System.Collections.Generic.List< IFilter< T > >();

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterChain< T >"/> class.
        /// </summary>
        /// <param name="filters">The filters.</param>
        public FilterChain( System.Collections.Generic.ICollection< IFilter< T > > filters )
        {
            // Filters are copied, so later changes to the passed collection do not affect the
            // chain; a null collection throws here.
            m_filters.AddRange( filters );
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterChain< T >"/> class.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public FilterChain( Filter< T > filter )
        {
            m_filters.Add( filter );
        }

        #region IFilter<T> Members

        /// <summary>
        /// Creates input provider
        /// </summary>
        /// <param name="input">Native input provider</param>
        public IInputProvider< T > CreateInputProvider( IInputProvider< T > input )
        {
            // The first filter wraps the raw input directly, so each later filter reads the output
            // of the one before.
            IInputProvider< T > current = input;
            foreach( IFilter< T > filter in m_filters )
            {
                IInputProvider< T > newCurrent = filter.CreateInputProvider( current );
                current = newCurrent;
            }
            // With no filters the input is returned unchanged.
            return current;
        }

        /// <summary>
        /// Creates output conveyer
        /// </summary>
        /// <param name="output">Native output conveyer</param>
        public IOutputConveyer< T > CreateOutputConveyer( IOutputConveyer< T > output )
        {
            IOutputConveyer< T > result = null;
            // A copy is reversed so m_filters keeps its order.
            var filters = new System.Collections.Generic.List< IFilter< T > >( m_filters );
            // Wrapping from the last filter inward makes the first filter outermost, so written
            // objects pass through filters in the same order as on reading.
            filters.Reverse();
            result = output;
            foreach( IFilter< T > filter in filters )
            {
                var newCurrent = filter.CreateOutputConveyer( result );
                result = newCurrent;
            }
            // With no filters the output itself is returned.
            return result;
        }

        #endregion
    }
}
