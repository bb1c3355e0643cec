// Part of EllaVanLib, missing from the tree and written from its caller (137 PEN provider): the
// licence, address, version and directory helpers its pages call.
using System;
using System.Collections;
using System.DirectoryServices;
using System.Net.Mail;
using System.Reflection;
using System.Security.Principal;
using EllaVanLib.DirectoryObjectPicker;
using EllaVanLib.Forms;

namespace EllaVanLib
{
    public static partial class AD_Utils
    {
        /// <summary>
        /// True only with a full licence of the product. The product's licensing is not in the tree,
        /// so no licence is known here and the answer is false (as 011's AD_Utils.IsFullVersion).
        /// </summary>
        public static bool IsFullVersion(string productCode)
        {
            return false;
        }

        /// <summary>True when the text is one mail address and nothing else.</summary>
        public static bool IsValidEmail(string text)
        {
            try
            {
                return !string.IsNullOrWhiteSpace(text) && new MailAddress(text).Address == text.Trim();
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static void GetProductVersionByAssembly(Assembly assembly, out int major, out int minor)
        {
            Version version = assembly.GetName().Version;
            major = version.Major;
            minor = version.Minor;
        }

        /// <summary>The SID (S-1-5-…) of the group of this name in the domain, or null where the domain has none.</summary>
        public static string GetGroupSID(string domainName, string groupName)
        {
            using (DirectoryEntry root = new DirectoryEntry("LDAP://" + domainName))
            using (DirectorySearcher searcher = new DirectorySearcher(root, "(&(objectClass=group)(sAMAccountName=" + EscapeLdapValue(groupName) + "))", new[] { "objectSid" }))
            {
                SearchResult found = searcher.FindOne();
                if (found == null || found.Properties["objectSid"].Count == 0)
                    return null;
                return new SecurityIdentifier((byte[])found.Properties["objectSid"][0], 0).Value;
            }
        }

        /// <summary>
        /// Edits a list of directory objects' names (distinguished names), one a line. The directory
        /// object picker is a Windows dialog that is not in the tree, so the names are typed. The list
        /// changes only on OK.
        /// </summary>
        public static void EditList(ArrayList list, SelectionDialogType type, bool singleSelection, string caption)
        {
            using (ListEditorDialog dialog = new ListEditorDialog(caption, type == SelectionDialogType.OrganizationalUnit ? "Organizational units, one a line:" : "Containers, one a line:", list))
            {
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return;
                list.Clear();
                foreach (string item in dialog.Items)
                {
                    list.Add(item);
                    if (singleSelection)
                        break;
                }
            }
        }

        private static string EscapeLdapValue(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }
    }
}
