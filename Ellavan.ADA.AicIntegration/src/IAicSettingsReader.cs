/*
 * Reads integration and connection settings and tells whether a plan has integration enabled.
 */
using System;

namespace Ellavan.ADA.AicIntegration
{
    internal interface IAicSettingsReader
    {
        AicIntegrationSettings ReadSettings();

        AicConnectionSettings ReadConnectionSettings();

        bool IsPlanIntegrationEnabled(Guid planId);
    }
}
