namespace Ellavan.ADA.Common.EllavanLists
{
	/// <summary>
	/// Expose public methods are required to be implemented in any concrete PropertyContainer
	/// </summary>
	public interface IPropertyContainer
	{
		// return coresponding item name
		string ItemName(string data);
	}
}
