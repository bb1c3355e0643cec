/*
 * Holds a row number, a sequence number and the source text for one effective-access row; each has
 * a get and set method pair with no checks.
 */
using Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions;

internal sealed class EffectiveAccessEntry : Entity
{
	private long _rowNumber;

	private long _sequenceNumber;

	private string _sourceText;

	public long GetRowNumber()
	{
		return _rowNumber;
	}

	public void SetRowNumber(long value)
	{
		_rowNumber = value;
	}

	public long GetSequenceNumber()
	{
		return _sequenceNumber;
	}

	public void SetSequenceNumber(long value)
	{
		_sequenceNumber = value;
	}

	public string GetSourceText()
	{
		return _sourceText;
	}

	public void SetSourceText(string value)
	{
		_sourceText = value;
	}
}
