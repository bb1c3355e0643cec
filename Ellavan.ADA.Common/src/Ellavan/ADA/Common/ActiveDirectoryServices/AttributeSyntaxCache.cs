/*
 * Stores attribute syntax data in a PropContainer that is backed by the object-syntax list file in
 * the domain's data folder. Reader creates the folder and the file when they are missing, and
 * returns an empty reader if any step fails. SaveFile writes the entries and then clears the
 * container, so it must be reloaded before it is used again.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.EllavanLists;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.ActiveDirectoryServices
{
	public class AttributeSyntaxCache : PropContainer
	{
		public override bool ContainsProp(string s)
		{
			return this.Properties.ContainsKey(s);
		}

		/// <summary>
		/// Returns an empty string both for a missing key and for a key stored with a null value.
		/// </summary>
		public override string GetPropValue(string prop)
		{
			string value = string.Empty;
			// On a miss TryGetValue sets value to null, which is why the result is coalesced
			// below.
			Properties.TryGetValue(prop, out value);
			return value ?? string.Empty;
		}

		private static IDataReader Reader(string domainName)
		{
			string text = string.Empty;
			try
			{
				string dataFolderForManagedObject = FileFolderOperations.GetDataFolderForManagedObject(eSessionProvider.espADCR, EllaVanFolders.Data, domainName);
				text = dataFolderForManagedObject;
				if (!Directory.Exists(text))
				{
					DirectoryHelper.CreateDirectory(text);
				}
				text = Path.Combine(text, EllaVanListNames.ListName[UserListNames.ObjectSyntax]);
				if (!File.Exists(text))
				{
					FileFunctions.SafeFileCreate(text);
					// A newly created file gets full access for everyone; an existing file keeps
					// its permissions.
					FileHelper.SetFileEveryoneFullAccessControl(text);
				}
				return new TxtFileReader(text);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError("Failed to load list {0}, Error: {1}", text, ex.ToString());
				// A failure yields an empty reader instead of an exception, so loading goes ahead
				// with no cached entries.
				return new EmptyDataReader();
			}
		}

		public void SaveFile()
		{
			try
			{
				Save();
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError("Failed to save list {0}, Error: {1}", EllaVanListNames.ListName[UserListNames.ObjectSyntax], ex);
			}
			finally
			{
				// Clear runs whether or not Save throws, so the in-memory entries are gone after
				// every save attempt.
				Clear();
			}
		}
	}
}
