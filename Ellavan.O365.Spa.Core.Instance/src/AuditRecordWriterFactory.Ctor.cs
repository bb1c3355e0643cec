// The other half of the partial AuditRecordWriterFactory: the constructor its base
// (141 LazyFileDataSetWriterFactory) requires, missing from the tree. The path getter names the
// endpoint folder that CreateDataSetCore writes into.
using System;

internal sealed partial class AuditRecordWriterFactory
{
    public AuditRecordWriterFactory(Func<string> pathGetter)
        : base(pathGetter)
    {
    }
}
