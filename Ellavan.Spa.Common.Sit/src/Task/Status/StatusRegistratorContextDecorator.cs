/*
 * Wraps another registrator and rewrites the step name of every report with a function supplied by
 * the caller before passing the report on. The Guid or HostItemKey and the exception pass through
 * unchanged, so only the name differs from what the caller sent. Decorators can be stacked, and
 * each one applies its own function in turn.
 */
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using System;

namespace Ellavan.Spa.Common.Sit.Task.Status
{
    internal class StatusRegistratorContextDecorator : IStatusRegistrator
    {
        readonly IStatusRegistrator                      _statusRegistrator;
        /// <summary>
        /// Maps the incoming step name to the name the inner registrator sees. It runs once per
        /// report, and whatever it returns, null included, is forwarded as is.
        /// </summary>
        readonly Func<String, String>                    _contextResolver  ;

        public StatusRegistratorContextDecorator(IStatusRegistrator x, Func<String, String> y) 
        { 
            _statusRegistrator = Throw.IfNullElseReturn( x, nameof( x ) );
            _contextResolver   = Throw.IfNullElseReturn( y, nameof( y ) );
        }

        public void AddCommonSucceeded(String               x             )
        {
            // With a resolver such as s => "Upload." + s, AddCommonSucceeded("Parse") reaches the
            // inner registrator as AddCommonSucceeded("Upload.Parse").
            _statusRegistrator.AddCommonSucceeded( _contextResolver( x ) );
        }
        public void AddCommonWarning  (String               x, Exception y)
        {
            _statusRegistrator.AddCommonWarning  ( _contextResolver( x ), y );
        }
        public void AddCommonFailed   (String               x, Exception y)
        {
            _statusRegistrator.AddCommonFailed   ( _contextResolver( x ), y );
        }

        public void AddContainerSucceeded(String x, Guid       y             )
        {
            _statusRegistrator.AddContainerSucceeded( _contextResolver( x ), y );
        }
        public void AddContainerWarning  (String x, Guid       y, Exception z)
        {
            _statusRegistrator.AddContainerWarning  ( _contextResolver( x ), y, z );
        }
        public void AddContainerFailed   (String x, Guid       y, Exception z)
        {
            _statusRegistrator.AddContainerFailed   ( _contextResolver( x ), y, z );
        }

        public void AddItemFailed        (String x, HostItemKey y, Exception z)
        {
            _statusRegistrator.AddItemFailed        ( _contextResolver( x ), y, z );
        }
        public void AddItemSucceeded     (String x, HostItemKey y             )
        {
            _statusRegistrator.AddItemSucceeded     ( _contextResolver( x ), y    );
        }
        public void AddItemWarning       (String x, HostItemKey y, Exception z)
        {
            _statusRegistrator.AddItemWarning       ( _contextResolver( x ), y, z );
        }
    }
}
