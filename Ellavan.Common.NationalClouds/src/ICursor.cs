/// <summary>
/// Non-generic cursor contract: advance with MoveNext, read the current object, or Reset.
/// </summary>
internal interface ICursor
{
    bool MoveNext();

    object GetValue();

    void Reset();
}
