/*
 * Holds one database object's schema and name plus flags for successful and failed reads and
 * modifies, all fixed at construction.
 */
using q = global::ペルソナキトリマ.ムラコーヤキトリイチ;

namespace Ellavan.Cancellation.Oracle.Builders
{
    internal class SensitiveDataObject
    {
        internal readonly bool FailedModifies;
        internal readonly bool FailedReads;
        internal readonly bool Modifies;
        internal readonly string Name;
        internal readonly bool Reads;
        internal readonly string Schema;

        internal SensitiveDataObject(string schema, string name, bool reads, bool modifies, bool failedReads, bool failedModifies)
        {
            // Schema and name get the same substring replacement. Replace is called on each
            // argument, so a null schema or name throws here.
            Schema = schema.Replace(q.dd(1696338438), q.dd(1696338348));
            Name = name.Replace(q.dd(1696338438), q.dd(1696338348));
            Reads = reads;
            Modifies = modifies;
            FailedReads = failedReads;
            FailedModifies = failedModifies;
        }
    }
}
