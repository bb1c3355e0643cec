using Ellavan.SQLA.Sit.ObjectModel;

/// <summary>
/// Gathers the Windows memberships of the logins and users a snapshot finds (GroupMembershipSync):
/// started before the server jobs, fed while they run, and stopped once every database is read.
/// </summary>
internal interface CollectContext
{
    void StartWorker();

    void StopWorker();

    void AddLogin(Login login);

    void AddUser(User user);
}
