namespace Ellavan.Spa.Sit.Snapshot.Entity.Enums
{
    /// <summary>
    /// The stored numbers decide the meaning, so the members must not be renumbered.
    /// </summary>
    enum AnonymousPolicy
    {
        None = 0,		        //No Rights
        DenyWrite = 1,	        //View Only (Web - No View Application Pages)
        DenyAll = 2		        //Granted Rights
    }
}
