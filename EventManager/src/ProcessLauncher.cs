/*
 * Shows a container browser dialog and returns its LogonResult, where 1 means a path was chosen
 * and -1 a failure. LaunchProcess tries first with flags 589824 added and retries once without
 * them if the dialog reports -1. LaunchProcessAsUser converts the caller's path to
 * distinguished-name form before the dialog and to canonical form after it. CheckLaunchResult
 * turns a -1 into an error message box.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

using LogonResult = ContainerBrowser.LogonResult;
using BrowseInfo = ContainerBrowser.BrowseInfo;

internal sealed class ProcessLauncher
{
	public static LogonResult LaunchProcess(IntPtr ownerHandle, string caption,
		string title, string root, string objectClass, string objectAttribute, ref string path)
	{
		LogonResult result;
		try
		{
			try
			{
				// LaunchProcessImpl throws Win32Exception when the dialog returns -1, which
				// triggers the second attempt with useKerberos false.
				result = LaunchProcessImpl(ownerHandle, caption,
					title, root, objectClass, objectAttribute, ref path, true);
			}
			catch (Win32Exception e)
			{
				string error = e.ToString();
				Trace.TraceError(error);

				result = LaunchProcessImpl(ownerHandle, caption,
					title, root, objectClass, objectAttribute, ref path, false);
			}
		}
		catch (Exception ex)
		{
			// A failure in the retry, or any other exception type in the first attempt, ends up
			// here as -1.
			Trace.TraceError(ex.ToString());
			result = (LogonResult)(-1);
		}

		return result;
	}

	static LogonResult LaunchProcessImpl(IntPtr ownerHandle, string caption,
		string title, string root, string objectClass, string objectAttribute, ref string path, bool useKerberos)
	{
		BrowseInfo info = default(BrowseInfo);
		info.Owner = ownerHandle;
		info.Caption = caption;
		info.Title = title;
		info.Flags |= 1048576;

		if (useKerberos)
		{
			// 1048576 is set on every attempt; 589824 only when useKerberos is true.
			info.Flags |= 589824;
		}

		if (!string.IsNullOrEmpty(root))
		{
			// Class, attribute and flag 2097152 are applied only together with a non-empty root.
			info.Root = StringTable.cr(1799779503) + root;
			info.Flags |= 2097152;
			info.ObjectClass = objectClass;
			info.ObjectAttribute = objectAttribute;
		}

		info.FilterFlags = 7;

		if (!string.IsNullOrEmpty(path))
		{
			info.Path = string.Format(StringTable.cr(1799779537),
				sessioninterfaces.ComputerCollectionTypes.ADContainerSource.GetLdapDistinguishedName(path));
			// A preset path is converted with GetLdapDistinguishedName, formatted, and flagged
			// with 262144.
			info.Flags |= 262144;
		}

		LogonResult result = ContainerBrowser.ShowContainerDialog(ref info);
		if (result == (LogonResult)(-1))
		{
			// The parameterless Win32Exception records the last Win32 error code.
			throw new Win32Exception();
		}
		if (result == (LogonResult)1)
		{
			// path changes only on result 1; any other result leaves the caller's value as it was.
			path = info.Path;
		}

		return result;
	}

	public static LogonResult CheckLaunchResult(LogonResult code, string currentPassword)
	{
		if (code == (LogonResult)(-1))
		{
			// The message depends only on whether a password was supplied; the code itself is
			// returned unchanged.
			if (string.IsNullOrEmpty(currentPassword))
			{
				MessageBox.Show(ResourceStrings.GetText30(),
					MessageTexts.sr(),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			else
			{
				MessageBox.Show(ResourceStrings.GetText16(),
					MessageTexts.sr(),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		return code;
	}

	public static LogonResult LaunchProcessAsUser(IntPtr ownerHandle, string caption,
		string title, string root, string objectClass, string objectAttribute, ref string path)
	{
		LogonResult result;
		string recalcDN = string.Empty;
		//convert DN for collecting
		if (!string.IsNullOrEmpty(path))
		{
			// If conversion fails, recalcDN stays empty and the dialog opens without a preset
			// path; the boolean result is not checked.
			ConvertToLdapFormat(path, out recalcDN);
		}

		result = LaunchProcess(ownerHandle, caption,
					title, root, objectClass, objectAttribute, ref recalcDN);
		if (result == (LogonResult)1)
		{
			// An empty path from the dialog stays string.Empty instead of being passed to
			// ToCanonicalName.
			path = (!string.IsNullOrEmpty(recalcDN)) ?
				ConvertToLegacyFormat(recalcDN) : string.Empty;
		}

		return result;
	}

	static bool ConvertToLdapFormat(string DN, out string ldapDN)
	{
		bool result;
		try
		{
			ldapDN = sessioninterfaces.ComputerCollectionTypes.ADContainerSource.GetDistinguishedName(DN);
			result = true;
		}
		catch (Exception)
		{
			// Any exception is swallowed here; the caller only sees an empty string.
			ldapDN = string.Empty;
			result = false;
		}
		return result;
	}

	static string ConvertToLegacyFormat(string DN)
	{
		string result;
		using (NativeStringHolder helper = new NativeStringHolder(IntPtr.Zero))
		{
			result = helper.ToCanonicalName(DN);
		}
		return result;
	}
}
