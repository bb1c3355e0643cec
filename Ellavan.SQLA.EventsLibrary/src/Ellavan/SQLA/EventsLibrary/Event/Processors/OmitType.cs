/*
 * Three omit categories: account, application and workstation.
 */
using Ellavan.SQLA.EventsLibrary.Common;

namespace Ellavan.SQLA.EventsLibrary.Event.Processors {
    public enum OmitType {
        Account,
        Application,
        Workstation
    }
}
