/*
 * Management-console form view that takes the client proxy from its scope node's Tag during
 * initialization and exposes it read-only. It also relays each OnShow call to subscribers of its
 * Show event. ClientProxy is null until OnInitialize has run.
 */
using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterProviderInterfaces;

namespace EllaVan.SCChangeReporterProvider 
{
    public class ProviderFormView : FormView
    {
        private EventHandler m_OnShow;

        public event EventHandler Show
        {
            add
            {
                EventHandler showDelegate;
                EventHandler tmp;
                showDelegate = m_OnShow;

                // Lock-free update: combine onto a snapshot, store it only if the field still
                // holds that snapshot, and otherwise retry with the value another thread wrote.
                do
                {
                    tmp = showDelegate;
                    showDelegate = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_OnShow, 
                        (EventHandler)System.Delegate.Combine(showDelegate, 
                        value), tmp);
				} while (showDelegate != tmp);
            }
            remove
            {
                EventHandler showDelegate;
                EventHandler tmp;
                showDelegate = m_OnShow;

                do
                {
                    tmp = showDelegate;
				    showDelegate = System.Threading.Interlocked.CompareExchange<EventHandler>(ref m_OnShow, 
                        (EventHandler)System.Delegate.Remove(showDelegate, 
				        value), tmp);
				} while (showDelegate != tmp);
            }
        }


        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            InitializeComponent();
        }

        /// <summary>
        /// Throws InvalidCastException if the scope node's Tag holds something other than an
        /// IChangeReporterProviderClientProxy.
        /// </summary>
        private void InitializeComponent()
        {
            m_ClientProxy = (IChangeReporterProviderClientProxy)base.ScopeNode.Tag; 
        }
        
        protected override void OnShow()
        {
            // With no subscribers the field is null and the call is skipped.
            if(m_OnShow != null)
                m_OnShow(this, EventArgs.Empty);
        }



        public IChangeReporterProviderClientProxy ClientProxy
        {
            get 
            {
                return m_ClientProxy;
            }
            
        }

        private IChangeReporterProviderClientProxy m_ClientProxy;



    }

}
