namespace Ellavan.Spa.Common.Sit.Database.Bulk
{
    // Lost half of ReferenceCountBulkManager<T>.ReferenceCountInitiator (the class is partial), written
    // from its fields: disposing ends the bulk scope (IBulkInitiator), once. An initiator still in the
    // bulk stage gives up its reference with the empty exit action, so the last owner's DeinitBulk
    // work is not run twice.
    partial class ReferenceCountBulkManager<T>
    {
        sealed partial class ReferenceCountInitiator<T1>
        {
            public void Dispose()
            {
                if (_disposeStage)
                {
                    return;
                }

                _disposeStage = true;
                DeinitBulk(Stub);
            }
        }
    }
}
