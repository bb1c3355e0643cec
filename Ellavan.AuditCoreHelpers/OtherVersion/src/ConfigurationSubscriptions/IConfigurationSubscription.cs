using System;
using System.Collections.Generic;

namespace Ellavan.AuditCoreHelpers.ConfigurationSubscriptions
{
    /// <summary>
    /// Encapsulates all logic to get the initial event about some event about groups of configuration nodes 
    /// as well as all event about changing such nodes in a single object creation, e.g. something like 
    /// <code>
    /// 	class ListOfGroupNodeConfigurationSubscription : 
    /// 	    ConfigurationSubscription&lt;ListOfGroupNodeConfigurationChangedEventArgs&gt;
    /// </code>
    /// See ConfigurationSubscriptionPolicy to understand the role of a policy and the struture of generalized 
    /// classes such as <see cref="ConfigurationSubscription{T}"/>. To get less theory, we can first look at 
    /// some particular actual subclass hierarchy in the same code folder:
    /// <c>ConfigurationSubscriptions/ListOfGroupNodeConfigurationSubscription.cs</c>.
    /// </summary>
    /// <typeparam name="T">The event argument class that stores event values.</typeparam>
    /// <remarks>
    /// The class <see cref="ConfigurationSubscription{T}"/> encapsulates all typical logic for the 
    /// tasks to retrieve data from I/O to a configuration node and to react on changes in configuration data 
    /// from other processes. The class is parametrized by the type of event argument for further
    /// processing. (All classes described below are in the namespace 
    /// <b>AuditCoreHelpers::ConfigurationSubscriptions</b> to refer locally.)
    /// <br></br>
    /// The generalized class <see cref="ConfigurationSubscription{T}"/> implements the interface 
    /// <see cref="IConfigurationSubscription{T}"/>, which means that the generalized class instance 
    /// shares some common common operations as well as generates and listens specific events for that usage. 
    /// Listener usage consists of 
    /// <list type="bullet">
    ///     <item>
    ///     <description>
    ///     first informing the subscription by calling the method
    ///     <see cref="IConfigurationSubscription{T}.Subscribe"/>;
    ///     </description>
    ///     </item>
    ///     <item>
    ///     <description>
    ///     adding a function by appending it to the event 
    ///     <see cref="IConfigurationSubscription{T}.ConfigurationChanged"/> that will handle the event data 
    ///     later when subscription raises initial or subsequent change events with the value of event 
    ///     argument class <see cref="T"/>; and
    ///     </description>
    ///     </item>
    ///     <item>
    ///     <description>
    ///     releasing all acquired resources by calling 
    ///     either IConfigurationSubscription{T}.Dispose or IConfigurationSubscription{T}.Unsubscribe;
    ///     </description>
    ///     </item>
    /// </list>    
    /// The first two operations and their order are the obligatory parts of subscription functionality, while 
    /// the last operation anyway should be called at some point, or else the subscription object will not be
    /// recollected by GC by design. It may cause yet another incident of resource leaks in Ellavan products, and 
    /// should be avoided. In general, it is a good practice that the party using IDisposable object should 
    /// use them with the structure "using (xxx) {...}", or earlier call the dispose operation, as 
    /// implemented in the method in <see cref="IConfigurationSubscription{T}.Unsubscribe"/>.
    /// <br></br>
    /// Subscription in our case is done over configuration tree to a node and scription nodes that are 
    /// children of that node. The node is to be determined by the instance creator when created.
    /// Since the usage of <see cref="ConfigurationSubscription{T}"/> implementation will mostly go 
    /// for many-to-one XML node path pattern as argument, the subscription will stretch to all instances 
    /// of the XML nodes equal to the pattern with the exception of a final wildcard "*". 
    /// For example, if the argument is the pattern
    /// <i> 
    /// AuditSystems/InactivityAlertsMonitoring/* </i>
    /// the actual instances can be <i>/InactivityAlertsMonitoring/1</i> and so on.
    /// <br></br>
    /// The subscription implements one time subscription per an instance life time as the following sequence 
    /// of operations: <c>Subscribe() -→ Unsubscribe()      or
    ///   Subscribe() -→ Dispose() </c> 
    /// Though it is possibly to call the method <see cref="IConfigurationSubscription{T}.Subscribe"/> 
    /// after <see cref="IConfigurationSubscription{T}.Unsubscribe"/> method call, so as to implement the 
    /// sequence <c>Subscribe() -→ Unsubscribe() -→ Subscribe()</c>, it seems like a misleading way of usage, 
    /// resulting in exceptions to check after all, so better not use that sequence.
    /// <br></br>
    /// The implementer <see cref="ConfigurationSubscription{T}"/> uses boilerplate callback adoption pattern, 
    /// which means that API users should implement private method to handle events that were already raised 
    /// and are dispatched to a function for further processing. Moreover, subscription instance will hold 
    /// references to any function that was subscribed to the <see cref="ConfigurationChanged"/> event, so it 
    /// is of prime importance to unsubscribe each such function when the corresponding resources will not be 
    /// used at all.
    /// </remarks>
    public interface IConfigurationSubscription<T> : IDisposable where T : EventArgs
    {
        /// <summary>
        /// Subscribes to value changes in configuration nodes.
        /// </summary>
        void Subscribe();

        /// <summary>
        /// Releases all resources acquired in <see cref="Subscribe"/> method.
        /// </summary>
        void Unsubscribe();

        /// <summary>
        /// Notifies that values of configuration nodes have changed. 
        /// </summary>
        event EventHandler<T> ConfigurationChanged;
    }

    /// <summary>
    /// Separates the subscription logic from the configuration node method abstraction in order to provide the
    /// additional degree of freedom enhance separation of concerns.
    /// </summary>
    public interface ISubscriptionPolicy<T> where T : EventArgs
    {
        /// <summary>
        /// Called to create the store subscriptions for the watched node pattern; each one later
        /// feeds TryCreateEvent.
        /// </summary>
        IEnumerable<IConfigServerSubscription> CreateSubscriptions();
        /// <summary>
        /// bInitialData distinguishes the first data delivery from later changes; returning false
        /// means no event is raised for that notification.
        /// </summary>
        bool TryCreateEvent( IConfigServerSubscription subscription, bool bInitialData, ISubscribeModification subscriptionModification, out T eventArgs );
    }
}
