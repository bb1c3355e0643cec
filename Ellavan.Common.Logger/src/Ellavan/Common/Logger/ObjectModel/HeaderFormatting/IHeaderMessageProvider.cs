/*
 * Declares one parameterless call returning a header string; each implementation decides its text.
 */
namespace Ellavan.Common.Logger.ObjectModel.HeaderFormatting
{
	public interface IHeaderMessageProvider
	{
		string GetHeaderMessage();
	}
}
