/*
 * Contract for looking up a named national cloud endpoint by identity, reporting enablement and
 * MailPermissionSettings.
 */
using System;

internal interface INationalCloudProvider
{
    Ellavan.Common.NationalClouds.NationalCloudEndpoint GetEndpoint(string name, Guid identity);

    bool IsEnabled();

    MailPermissionSettings GetOptions();
}
