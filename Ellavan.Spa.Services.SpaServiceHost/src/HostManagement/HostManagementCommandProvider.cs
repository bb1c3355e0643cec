/*
 * Turns force-collect requests into an event: subscribers attach to OnForceCollectSit, and
 * ForceCollectSid raises it synchronously on the calling thread with the request's container id
 * and item.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Services.SpaServiceHost.HostManagement
{
    internal class HostManagementCommandProvider : IHostManagementCommandProvider
    {
        private EventHandler<ForceCollectSitEventArgs> m_OnForceCollectSit;

        public event EventHandler<ForceCollectSitEventArgs> OnForceCollectSit
        {
            add
            {
                EventHandler<ForceCollectSitEventArgs> tmp = m_OnForceCollectSit;
                EventHandler<ForceCollectSitEventArgs> handler;

                // This is a lock-free update: read the current delegate, build the combined one,
                // and swap it in only if the field still holds what was read. If another thread
                // changed it meanwhile, the loop retries with the newer value so no subscription
                // is lost.
                do
                {
                    handler = tmp;
                    EventHandler<ForceCollectSitEventArgs> newValue = (EventHandler<ForceCollectSitEventArgs>)Delegate.Combine(handler, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref m_OnForceCollectSit, newValue, handler);
                }

                while (tmp != handler);
            }
            remove
            {
                EventHandler<ForceCollectSitEventArgs> tmp = m_OnForceCollectSit;
                EventHandler<ForceCollectSitEventArgs> handler;

                do
                {
                    handler = tmp;
                    EventHandler<ForceCollectSitEventArgs> newValue = (EventHandler<ForceCollectSitEventArgs>)Delegate.Remove(handler, value);
                    tmp = System.Threading.Interlocked.CompareExchange(ref m_OnForceCollectSit, newValue, handler);
                }
                while (tmp != handler);
            }
        }

        public void ForceCollectSid(string containerId, string item)
        {
            // Reading the field once into a local means a concurrent remove cannot change which
            // delegate list is invoked on the next line.
            EventHandler<ForceCollectSitEventArgs> events = m_OnForceCollectSit;
            events(this, new ForceCollectSitEventArgs { ContainerId = containerId, Item = item });
        }
    }
}
