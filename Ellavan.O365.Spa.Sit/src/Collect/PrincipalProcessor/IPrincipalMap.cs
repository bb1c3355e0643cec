/*
 * Keyed store of State values, read with TryGetState or fetched-or-created with GetOrAddState,
 * which takes a factory and reports an isUpdated flag.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor {
	internal interface IPrincipalMap<T> {
		bool TryGetState( T key, out State state );
		State GetOrAddState( T key, Func<State> updateFunc, out bool isUpdated );
	}
}
