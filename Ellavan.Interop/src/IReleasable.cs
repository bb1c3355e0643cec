/// <summary>
/// Contract with one parameterless Release method, implemented by each enumerator class in
/// EnumeratorTypes.
/// </summary>
internal interface IReleasable
{
	void Release();
}
