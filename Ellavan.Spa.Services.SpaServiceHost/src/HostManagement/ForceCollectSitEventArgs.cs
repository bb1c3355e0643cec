/*
 * Carries the container id and item of a force-collect request from the command provider to
 * subscribers of its OnForceCollectSit event.
 */
using System;

namespace Ellavan.Spa.Services.SpaServiceHost.HostManagement
{
    internal class ForceCollectSitEventArgs : EventArgs
    {
        private string m_ContainerId;
        private string m_Item;

        public string ContainerId
        {
            get { return m_ContainerId; }
            set { m_ContainerId = value; }
        }

        public string Item
        {
            get { return m_Item; }
            set { m_Item = value; }
        }
    }
}
