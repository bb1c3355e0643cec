/*
 * String constants holding camel-case user property names for the GraphApi model.
 */
namespace Ellavan.O365.Spa.Sit.Collect.GraphApi.Model {
	internal static class UserPropertyNames {
		public const string Id = "id";
		public const string AccountEnabled = "accountEnabled";
		public const string UserType = "userType";
	}
}
