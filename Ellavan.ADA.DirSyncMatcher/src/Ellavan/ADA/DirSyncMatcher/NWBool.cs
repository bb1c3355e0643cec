/*
 * Three-state boolean in which zero, the enum's default value, means the value was never set.
 */
namespace Ellavan.ADA.DirSyncMatcher
{
	public enum NWBool : int
	{
		NotDefined = 0,
		True = 1,
		False = 2
	}
}
