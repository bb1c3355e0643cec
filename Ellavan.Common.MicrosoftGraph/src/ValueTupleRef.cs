/// <summary>
/// A mutable pair with public fields; assignment copies both values.
/// </summary>
internal struct ValueTupleRef<T0, T1>
{
    public T0 Item1;

    public T1 Item2;

    public ValueTupleRef(T0 item1, T1 item2)
    {
        Item1 = item1;
        Item2 = item2;
    }
}
