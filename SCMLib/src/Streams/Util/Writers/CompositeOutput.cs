/*
 * Output conveyer that passes each write and flush on to every output in a list copied at
 * construction.
 */
using System.Collections.Generic;

namespace SCMLib.Streams.Util.Writers {
    public class CompositeOutput<T> : IOutputConveyer<T> {
        public delegate T Clone(T t);

        List<IOutputConveyer<T>> outputList = new List<IOutputConveyer<T>>();

        public CompositeOutput(ICollection<IOutputConveyer<T>> outputList) {
            this.outputList.AddRange(outputList);
        }

        public CompositeOutput(ICollection<IOutputConveyer<T>> outputList, Clone cl) {
            this.outputList.AddRange(outputList);
            this.cloner = cl;
        }

        Clone cloner;

        /// <summary>
        /// With a cloner, each output gets its own copy made for that call; without one, all
        /// outputs receive the same object.
        /// </summary>
        public void Write(T t) {
            T cloned = default(T);
            foreach (var output in outputList) {
                if (cloner != null) {
                    cloned = cloner(t);
                } else {
                    cloned = t;
                }
                output.Write(cloned);
            }
        }

        public void Flush() {
            foreach (var output in outputList) {
                output.Flush();
            }
        }
    }
}
