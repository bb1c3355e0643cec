/*
 * Disposable lookup that returns a BasicGroup for an id, with an optional memberExtended string
 * that defaults to null.
 */
using System;

namespace Ellavan.ADA.SitServiceWorkflow
{
	public interface ILightweightMembershipProvider<T> : IDisposable
	{
		BasicGroup GetMembership(T id, string memberExtended = null);
	}
}
