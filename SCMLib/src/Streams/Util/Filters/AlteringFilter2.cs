using System.Collections.Generic;

namespace SCMLib.Streams.Util.Filters
{
    /// <summary>
    /// Filter that <see cref="CreateFilterCore">creates</see> stateful object
    /// to be used for filtering, which can <see cref="FilterCore.Mangle">transform</see>
    /// each underlying object into arbitrary number of substitutes.
    /// </summary>
    /// <typeparam name="T">Type of filterable object</typeparam>
    public abstract class AlteringFilter2< T > : Filter< T >
    {
        /// <summary>
        /// Filter core factory method
        /// </summary>
        /// <returns>Fresh filter core to be applied to current input stream</returns>
        protected abstract FilterCore CreateFilterCore();

        /// <summary>
        /// Wraps given input provider into a filtering provider using the <see cref="AlteringFilter2<T>.FilterCore"/>
        /// provided by overriden factory method
        /// </summary>
        /// <param name="input">Native input provider</param>
        /// <returns>Filtering input provider</returns>
        protected override IDisposableInputConveyer< T > GetFilteredInput( IDisposableInputConveyer< T > input )
        {
            // A fresh core for each wrapped stream so core state is not shared between streams.
            return new InputProvider( CreateFilterCore(), input );
        }

        /// <summary>
        /// Wraps given output conveyer into a filtering conveyer using the <see cref="AlteringFilter2<T>.FilterCore"/>
        /// created by overriden factory method
        /// </summary>
        /// <param name="output">Native output conveyer</param>
        /// <returns>Filtering output coneyer</returns>
        protected override IOutputConveyer< T > GetFilteredOutput( IOutputConveyer< T > output )
        {
            // Separate core from the input side; the two directions never share state.
            return new OutputConveyer( CreateFilterCore(), output );
        }

        /// <summary>
        /// Filtering conveyer that uses the <see cref="AlteringFilter2<T>.FilterCore"/> to transform
        /// given objects into arbitrary number of filtered objects
        /// </summary>
        private sealed class OutputConveyer : IOutputConveyer< T >
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AlteringFilter2<T>.OutputConveyer"/>
            /// class for the specified core <see cref="AlteringFilter2<T>.FilterCore">core</see>
            /// and underlying <see cref="IOutputConveyer<T>"/>  conveyer
            /// </summary>
            /// <param name="core">Filtering core</param>
            /// <param name="conveyer">Underlying conveyer</param>
            public OutputConveyer( FilterCore core, IOutputConveyer< T > conveyer )
            {
                m_core     = core;
                m_conveyer = conveyer;
            }

            /// <see cref="IOutputConveyer<T>.Write"/>
            public void Write( T t )
            {
                // The core may return zero, one or many objects; zero drops the input entirely.
                foreach( T element in m_core.Mangle( t ) )
                    m_conveyer.Write( element );
            }

            /// <see cref="IOutputConveyer<T>.Flush"/>
            public void Flush()
            {
                // Only the underlying conveyer is flushed; the core has no flush step, so it must
                // not buffer output.
                m_conveyer.Flush();
            }

            /// <summary>
            /// Core to be used for filtering
            /// </summary>
            private readonly FilterCore m_core;

            /// <summary>
            /// Underlying native output provider
            /// </summary>
            private readonly IOutputConveyer< T > m_conveyer;
        }

        /// <summary>
        /// Filtering provider that uses the <see cref="AlteringFilter2<T>.FilterCore"/> to transform
        /// given objects into arbitrary number of filtered objects.
        /// </summary>
        private sealed class InputProvider : DisposableInputConveyer< T >
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AlteringFilter2<T>.InputProvider"/> class.
            /// </summary>
            /// <param name="core">Filtering core.</param>
            /// <param name="provider">Underlying provider.</param>
            public InputProvider( FilterCore core, IDisposableInputConveyer< T > provider )
            {
                // This provider takes ownership of both and disposes them.
                m_core          = core;
                m_inputProvider = provider;
            }
            
            /// <summary>
            /// Gets the enumerator.
            /// </summary>
            /// <value>The enumerator.</value>
            protected IEnumerator< T > Enumerator
            {
                get { return m_enumerator; }
            }

            /// <see cref="IInputConveyer<T>.Read"/>
            public override T Read()
            {
                // Loops past inputs the core expands to nothing, so Read returns only on a
                // produced object or end of input.
                while( m_enumerator == null || !m_enumerator.MoveNext() )
                {
                    T t = m_inputProvider.Read();
                    // A null from below means end of input; a core that yields null would also
                    // look like the end to callers.
                    if( t == null )
                        return default( T );
                    // The spent enumerator is released before the next one replaces it.
                    if( m_enumerator != null )
                        m_enumerator.Dispose();
                    m_enumerator = m_core.Mangle( t ).GetEnumerator();
                }
                // Remaining results of the current input are returned on later calls before
                // reading again.
                return m_enumerator.Current;
            }

            /// <see cref="IDisposable.Dispose"/>
            protected override void Dispose( bool disposing )
            {
                // Only on explicit disposal; there is no finalizer path with work to do.
                if( disposing )
                {
                    if( m_inputProvider != null )
                        m_inputProvider.Dispose();

                    if( m_enumerator != null )
                        m_enumerator.Dispose();

                    // dispose a filter core as it may hold stream of files and so on
                    System.IDisposable resource = m_core as System.IDisposable;
                    if( resource != null )
                        resource.Dispose();
                }
            }

            /// <summary>
            /// Core to be used for filtering
            /// </summary>
            private readonly FilterCore m_core;

            /// <summary>
            /// Underlying native input provider
            /// </summary>
            private readonly IDisposableInputConveyer< T > m_inputProvider;

            /// <summary>
            /// Current filtering results which are used to provide filtered objects
            /// </summary>
            private IEnumerator< T > m_enumerator;
        }

        /// <summary>
        /// Type of object to be used for filtering the input into output
        /// </summary>
        protected abstract class FilterCore
        {
            /// <summary>
            /// Filters the specified input object into filtered output
            /// </summary>
            /// <param name="t">Object to be mangled</param>
            /// <returns>Filtered objects</returns>
            public abstract IEnumerable< T > Mangle( T t );
        }
    }
}
