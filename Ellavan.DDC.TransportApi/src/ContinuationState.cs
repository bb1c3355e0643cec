/*
 * Holds one continuation's state as plain get/set pairs: an id, an optional start index and page
 * limit, a cursor string and token data. Nothing is checked or derived.
 */
using Ellavan.DDC.TransportApi;
using System;

internal sealed class ContinuationState

{
    private Guid _continuationId;
    /// <summary>
    /// Backs GetStartIndex and SetStartIndex.
    /// </summary>
    private int? _supportId;
    private int? _found;
    private string _quickCriteriaString;
    private ContinuationTokenData _continuationTokenData;

	public ContinuationState()
    {
        // Token data starts as a new instance, so GetTokenData returns non-null until SetTokenData
        // is given null.
        _continuationTokenData = new ContinuationTokenData();
	}

	public Guid GetId()
	{
		return _continuationId;
	}

	public void SetId(Guid value)
	{
		_continuationId = value;
	}

	public int? GetStartIndex()
	{
		return _supportId;
	}

	public void SetStartIndex(int? value)
	{
		_supportId = value;
	}

	public int? GetPageLimit()
	{
		return _found;
	}

	public void SetPageLimit(int? value)
	{
		_found = value;
	}

	public string GetCursor()
	{
		return _quickCriteriaString;
	}

	public void SetCursor(string value)
	{
		_quickCriteriaString = value;
	}

	public ContinuationTokenData GetTokenData()
	{
		return _continuationTokenData;
	}

	public void SetTokenData(ContinuationTokenData value)
	{
		_continuationTokenData = value;
	}
}
