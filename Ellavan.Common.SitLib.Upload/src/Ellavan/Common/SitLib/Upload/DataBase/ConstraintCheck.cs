/*
 * Three-state setting with explicit values: On is 0, Off is 1, Auto is 2.
 */
namespace Ellavan.Common.SitLib.Upload.DataBase
{
	public enum ConstraintCheck
	{
		On = 0,
		Off = 1,
		Auto = 2
	}
}
