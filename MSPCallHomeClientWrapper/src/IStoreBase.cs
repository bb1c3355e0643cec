// Written for the build: the base interface that ITypedValueHolder<T0> names. It stands nowhere
// else in the tree, and nothing here calls a member of it, so it declares none.
internal interface IStoreBase
{
}
