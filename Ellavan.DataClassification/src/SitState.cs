/*
 * Lists the states a stored SIT status can map to; Undefined is the default.
 */
namespace Ellavan.DataClassification
{
    public enum SitState
    {
        Undefined = 0,
        Completed = 1
    }
}
