/// <summary>
/// Holds the mail-read permission string, which starts from a ResourceStrings lookup and can be
/// replaced by callers.
/// </summary>
internal sealed class MailPermissionSettings
{
	private string mailReadPermission;

	public MailPermissionSettings()
	{
		SetMailReadPermission(ResourceStrings.GetString(-1027377141));
	}

	public string GetMailReadPermission()
	{
		return mailReadPermission;
	}

	public void SetMailReadPermission(string value)
	{
		mailReadPermission = value;
	}
}
