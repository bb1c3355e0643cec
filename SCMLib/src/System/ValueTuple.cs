/*
 * Declares two- and three-element System.ValueTuple structs with public mutable fields, the types
 * that C# tuple syntax maps onto. Only constructors are defined here, with no equality or
 * formatting overrides.
 */
namespace System {
    [Serializable]
    public struct ValueTuple<T1, T2> {
        public T1 Item1;
        public T2 Item2;

        public ValueTuple(T1 item1, T2 item2) {
            this.Item1 = item1;
            this.Item2 = item2;
        }
    }

    [Serializable]
    public struct ValueTuple<T1, T2, T3> {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;

        public ValueTuple(T1 item1, T2 item2, T3 item3) {
            this.Item1 = item1;
            this.Item2 = item2;
            this.Item3 = item3;
        }
    }
}
