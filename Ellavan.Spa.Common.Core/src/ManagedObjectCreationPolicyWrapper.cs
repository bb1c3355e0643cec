namespace Ellavan.Spa.Common.Core
{
	/// <summary>
	/// Reads names through a creation policy; each property access calls Create again, so Name and
	/// DisplayName may come from two different objects.
	/// </summary>
	public class ManagedObjectCreationPolicyWrapper : IManagedObject
	{
		/// <summary> The creation policy. </summary>
		private readonly ICreationPolicy<IManagedObject> _creationPolicy;

		/// <summary> Initializes a new instance of the Ellavan.Spa.Common.Core.ManagedObjectCreationPolicyWrapper class. </summary>
		/// <param name="creationPolicy"> The creation policy. </param>
		public ManagedObjectCreationPolicyWrapper(ICreationPolicy<IManagedObject> creationPolicy) => _creationPolicy = creationPolicy;

		/// <summary> Gets the name. </summary>
		/// <value> The name. </value>
		public string Name => _creationPolicy.Create().Name;

		/// <summary> Gets the display name. </summary>
		/// <value> The display name. </value>
		public string DisplayName => _creationPolicy.Create().DisplayName;
	}
}
