using System;

/// <summary>
/// The id a request names (ReadTaxonomies carries only this).
/// </summary>
internal sealed class IdOnlyQueryData
{
	private Guid _id;

	public void SetId(Guid value)
	{
		_id = value;
	}
}
