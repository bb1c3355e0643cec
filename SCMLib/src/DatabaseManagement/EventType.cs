/*
 * Int-backed event outcome: None is 0, Success 1, Failure 2.
 */
namespace SCMLib.DatabaseManagement
{
    public enum EventType
        :int
    {
        None
        ,Success
        ,Failure
    }
}
