/*
 * Guard methods that check one value each and throw the standard argument or disposal exception,
 * naming the argument, so callers can validate inputs in a single line.
 */
using System;

namespace Ellavan.AuditCoreHelpers
{
    public static class ThrowHelper
    {
        public static void ThrowIfNull( object o, string argumentName )
        {
            if ( o == null )
                throw new ArgumentNullException( argumentName );
        }

        //-------------------------------------------------------------------------------
        public static void ThrowIfNullOrEmpty( string s, string argumentName )
        {
            // Both null and "" throw ArgumentException rather than ArgumentNullException, while
            // whitespace-only text passes.
            if ( String.IsNullOrEmpty( s ) )
                throw new ArgumentException( argumentName + " is null or empty", argumentName );
        }

        //-------------------------------------------------------------------------------
        public static void ThrowIfEmptyGuid( Guid id, string argumentName )
        {
            // Only Guid.Empty is rejected; any other GUID passes.
            if ( id == Guid.Empty )
                throw new ArgumentException( argumentName + " is empty Guid.Empty", argumentName );
        }

        //-------------------------------------------------------------------------------
        public static void ThrowIfDisposed( bool disposed, object obj )
        {
            // The exception names the runtime type of obj, so a subclass reports its own name; obj
            // must not be null even when disposed is false.
            if ( disposed )
                throw new ObjectDisposedException( obj.GetType().Name );
        }
    }
}
