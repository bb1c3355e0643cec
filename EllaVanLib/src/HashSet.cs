// Part of EllaVanLib, missing from the tree and written from its callers (004 EventManager): the
// library's own set type, from the days before System.Collections.Generic.HashSet.
using System.Collections.Generic;

namespace EllaVanLib
{
    public class HashSet<T> : System.Collections.Generic.HashSet<T>
    {
        public HashSet() { }
        public HashSet(IEnumerable<T> items) : base(items) { }
    }
}
