/*
 * Contract for a disposable wrapper that runs a function and returns its result.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Collect.Common {
	internal interface IMeter : IDisposable {
		T Execute<T>( Func<T> action );

	}
}
