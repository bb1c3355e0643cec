/// <summary>
/// How NodeHelper stores a value of a row as a node attribute.
/// </summary>
internal enum ColumnMapping
{
	String,
	Int32,
	Guid,
	StringArray
}
