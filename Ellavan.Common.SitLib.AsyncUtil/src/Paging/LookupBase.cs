namespace Ellavan.Common.SitLib.AsyncUtil.Paging
{
	/// <summary>
	/// Base class for modal lookup function wrappers
	/// </summary>
	/// <typeparam name="TRequest"></typeparam>
	/// <typeparam name="TResult"></typeparam>
	public abstract class LookupBase<TRequest, TResult>
	{
		/// <summary>
		/// Factory method creating instance of actual lookup object
		/// </summary>
		public abstract ISearchImpl<TRequest, TResult> CreateSearchImpl(TRequest t);
	}

}
