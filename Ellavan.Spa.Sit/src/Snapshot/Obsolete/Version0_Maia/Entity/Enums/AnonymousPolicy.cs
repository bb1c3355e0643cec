namespace Ellavan.Spa.Sit.Snapshot.Obsolete.Version0_Maia.Entity.Enums
{
    /// <summary>
    /// Uses the same values as the current AnonymousPolicy.
    /// </summary>
    enum AnonymousPolicy
    {
        None = 0,		        //No Rights
        DenyWrite = 1,	        //View Only (Web - No View Application Pages)
        DenyAll = 2		        //Granted Rights
    }
}
