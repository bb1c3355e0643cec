/*
 * Output conveyer that discards every item; Write and Flush do nothing.
 */
namespace SCMLib.Streams.Util.Writers {
    public class NullOutput<T> : IOutputConveyer<T> {
        public void Write(T t) { }

        public void Flush() { }
    }
}
