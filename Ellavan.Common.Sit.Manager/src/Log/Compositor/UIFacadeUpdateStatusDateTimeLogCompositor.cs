/*
 * Presents a group of IUpdateStatusDateTimeLog components as one such log. Each of the started,
 * succeeded, failed and canceled notifications is handed to the base ExecuteActionForAllComponents
 * with a lambda that calls the same method on a component. No method returns a value, so nothing
 * from the components is combined.
 */
using Ellavan.Common.Sit.UI.StateInTimeCommand.Writer;
using System;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    internal class UIFacadeUpdateStatusDateTimeLogCompositor : Compositor<IUpdateStatusDateTimeLog>, IUpdateStatusDateTimeLog
    {
        public UIFacadeUpdateStatusDateTimeLogCompositor(params IUpdateStatusDateTimeLog[] components)
            : base(components)
        {
        }

        public void UpdatingStatusDateTimeFailed( Exception e )
        {
            ExecuteActionForAllComponents( c => c.UpdatingStatusDateTimeFailed( e ) );
        }

        public void UpdatingStatusDateTimeStarted()
        {
            ExecuteActionForAllComponents( c => c.UpdatingStatusDateTimeStarted() );
        }

        public void UpdatingStatusDateTimeSucceded()
        {
            ExecuteActionForAllComponents( c => c.UpdatingStatusDateTimeSucceded() );
        }

        public void UpdatingStatusDateTimeCanceled()
        {
            ExecuteActionForAllComponents( c => c.UpdatingStatusDateTimeCanceled() );
        }
    }
}
