internal interface IValueHolder
{
    bool IsEmpty();
    object GetValue();
    void Reset();
}

internal interface ITypedValueHolder<T0> : IValueHolder, IStoreBase
{
    /// <summary>
    /// The new GetValue hides IValueHolder's object version and returns T0 instead.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    new T0 GetValue();
}
