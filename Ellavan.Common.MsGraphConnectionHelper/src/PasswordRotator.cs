/*
 * Replaces an application's password credentials through a Graph connection. Verify looks the
 * application up by its app id and throws if none is found. It then deletes each existing
 * password, creates one valid for three days from now, and passes the created credential to the
 * callback given at construction.
 */
using System;

using Ellavan.Common;
using Ellavan.Common.MicrosoftGraph;
using Ellavan.Common.MicrosoftGraph.MsGraphDataModel;
using Ellavan.Common.MsGraphConnectionHelper;

using Ellavan.Common.AzureApi;

internal sealed class PasswordRotator : Ellavan.Common.MsGraphConnectionHelper.IApplicationRequirementVerifier
{
	readonly Action<MsGraphPasswordCredential> _PasswordCreated;
	readonly MsGraphObjectsApi<MsGraphApplication> _ApplicationsApi = new MsGraphObjectsApi<MsGraphApplication>();

	public PasswordRotator(Action<MsGraphPasswordCredential> passwordCreated)
	{
		_PasswordCreated = passwordCreated;
	}

	public void Verify(IGraphApiConnection connection, string applicationId)
	{
		var application = _ApplicationsApi.GetByEqualFilter(connection, MsGraphApplicationsAttributeNames.AppId, applicationId);
		if (application == null)
			throw new InvalidOperationException($"Application '{applicationId}' was not found.");
		foreach (var existedPassword in application?.passwordCredentials)
		{
			MsGraphApplicationHelper.DeletePassword(connection, existedPassword.KeyId, application);
		}

		// Both times come from the current UTC time and use the shared Graph date format, so the
		// new password expires three days after this call.
		var data = new MsGraphPasswordCredential
		{
			StartDateTime	= DateTime.UtcNow.ToString(MsGraphUtcTimeSettings.DATE_FORMAT),
			EndDateTime		= DateTime.UtcNow.AddDays(3).ToString(MsGraphUtcTimeSettings.DATE_FORMAT)
		};

		var result = MsGraphApplicationHelper.CreatePassword(connection, data, application);

		_PasswordCreated(result);
	}
}
