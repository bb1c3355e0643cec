/*
 * Builds a file-backed store of PSSecurityPrincipal records, serialized as JSON text, and
 * registers six lookup indexes on its schema. The indexes let a record be found by SID, identity,
 * user-friendly name, user principal name, Exchange object id or external directory object id.
 * Each index name passed to CreateIndex equals one of the public constants declared above.
 */
using Ellavan.Auditing.Services.Database;
using Ellavan.Common.Services.IO;
using Ellavan.ADA.ExchangeServer;

namespace Ellavan.O365.MailboxPermissions
{
	public class SecurityPrincipalStorageFactory
	{
		public const string SidIndex = "sidmap";

		public const string IdentityIndex = "identitymap";

		public const string UserFriendlyNameIndex = "ufnmap";

		public const string UserPrincipalNameIndex = "upnmap";

		public const string ExchangeObjectIdIndex = "excidmap";

		public const string ExternalDirectoryObjectIdIndex = "extidmap";

		public static FileDatabase<PSSecurityPrincipal> Create(string filePath)
		{
			FileDatabase<PSSecurityPrincipal> fileDatabase = new FileDatabase<PSSecurityPrincipal>(filePath, SecurityPrincipalStorageFactory.CreateSerializer());
			fileDatabase.Schema.CreateIndex("sidmap", (PSSecurityPrincipal x) => x.Sid);
			fileDatabase.Schema.CreateIndex("identitymap", (PSSecurityPrincipal x) => x.Identity);
			fileDatabase.Schema.CreateIndex("ufnmap", (PSSecurityPrincipal x) => x.UserFriendlyName);
			fileDatabase.Schema.CreateIndex("upnmap", (PSSecurityPrincipal x) => x.UserPrincipalName);
			// The two id indexes key on the ToString form of each Guid, so a lookup through them
			// has to pass the id as a string in that same form.
			fileDatabase.Schema.CreateIndex("excidmap", (PSSecurityPrincipal x) => x.ExchangeObjectId.ToString());
			fileDatabase.Schema.CreateIndex("extidmap", (PSSecurityPrincipal x) => x.ExternalDirectoryObjectId.ToString());
			return fileDatabase;
		}

		/// <summary>
		/// Pairs a text serializer with a JSON converter for PSSecurityPrincipal; Create hands the
		/// result to the FileDatabase constructor.
		/// </summary>
		private static ISerializer<PSSecurityPrincipal> CreateSerializer()
		{
			return new TextSerializer<PSSecurityPrincipal>(new JsonObjectTextConveter<PSSecurityPrincipal>());
		}
	}
}
