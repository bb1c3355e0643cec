/*
 * Abstract session with Begin, End, Append and Commit; Append accepts any object and returns a
 * bool.
 */
namespace Ellavan.O365.AzureAd.StateInTime
{
    public abstract class DatabaseSession
    {
        public abstract void Begin();
        public abstract void End();

        public abstract bool Append(object obj);

        public abstract void Commit();
    }
}
