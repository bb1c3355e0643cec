namespace Ellavan.Spa.Common.Core
{
	/// <summary>
	/// Plain mutable holder of a name and display name; no validation, so either value may be null.
	/// </summary>
	public class ManagedObject : IManagedObject
	{
		/// <summary> The name. </summary>
		private string _name;

		/// <summary> The display name. </summary>
		private string _displayName;

		/// <summary> Gets or sets the name. </summary>
		/// <value> The name. </value>
		public string Name { get => _name; set => _name = value; }

		/// <summary> Gets or sets the display name. </summary>
		/// <value> The display name. </value>
		public string DisplayName { get => _displayName; set => _displayName = value; }
	}
}
