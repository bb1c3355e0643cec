/*
 * Fans each status report out to several registrators. Every method wraps its arguments in a
 * lambda and passes it to the base class's ExecuteActionForAllComponents, which applies it to the
 * components given at construction. The arguments are forwarded unchanged, so every component
 * receives the same name, key and exception.
 */
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using System;
using Ellavan.Common.Sit;

namespace Ellavan.Spa.Common.Sit.Task.Status
{
    internal class StatusRegistratorCompositor : Compositor<IStatusRegistrator> ,IStatusRegistrator
    {
        /// <summary>
        /// The constructor takes params, so callers can pass registrators one by one or as an
        /// array; a call with no arguments passes an empty array, not null.
        /// </summary>
        public StatusRegistratorCompositor(params IStatusRegistrator[] components)
            : base(components)
        {
        }

        public void AddCommonSucceeded(String               x             ) { ExecuteActionForAllComponents( c => c.AddCommonSucceeded( x    ) ); }
        public void AddCommonWarning  (String               x, Exception y) { ExecuteActionForAllComponents( c => c.AddCommonWarning  ( x, y ) ); }
        public void AddCommonFailed   (String               x, Exception y) { ExecuteActionForAllComponents( c => c.AddCommonFailed   ( x, y ) ); }

        public void AddContainerSucceeded(String x, Guid       y             ) { ExecuteActionForAllComponents( c => c.AddContainerSucceeded( x, y    ) ); }
        public void AddContainerWarning  (String x, Guid       y, Exception z) { ExecuteActionForAllComponents( c => c.AddContainerWarning  ( x, y, z ) ); }
        public void AddContainerFailed   (String x, Guid       y, Exception z) { ExecuteActionForAllComponents( c => c.AddContainerFailed   ( x, y, z ) ); }

        public void AddItemSucceeded     (String x, HostItemKey y             ) { ExecuteActionForAllComponents( c => c.AddItemSucceeded     ( x, y    ) ); }
        public void AddItemWarning       (String x, HostItemKey y, Exception z) { ExecuteActionForAllComponents( c => c.AddItemWarning       ( x, y, z ) ); }
        public void AddItemFailed        (String x, HostItemKey y, Exception z) { ExecuteActionForAllComponents( c => c.AddItemFailed        ( x, y, z ) ); }
    }
}
