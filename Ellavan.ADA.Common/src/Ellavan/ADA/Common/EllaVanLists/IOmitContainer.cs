namespace Ellavan.ADA.Common.EllavanLists
{
	/// <summary>
	/// Expose public methods that are required to be implemented in any concrete OmitContainer
	/// </summary>
	public interface IOmitContainer
	{
		//is key exist in validate collection
		bool Contains(string data);

		//is key exist in validate collection and also OperandName and this MaskName are equals
		bool Contains(string type, string property);

	}
}
