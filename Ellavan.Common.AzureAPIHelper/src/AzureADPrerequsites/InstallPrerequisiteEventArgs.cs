/*
 * Event data and handler delegate that report install progress through a single integer,
 * TotalPercentComplete.
 */
using System;

namespace Ellavan.Common.AzureApiHelper.AzureADPrerequsites
{
    public class InstallPrerequisiteEventArgs : EventArgs
    {
        public int TotalPercentComplete;
    }

    public delegate void InstallPrerequisiteEventHandler(object sender, InstallPrerequisiteEventArgs e);
}
