// Written from its caller (002 TaskService: App.ReminderDigest.SendDigest(), App.Request.RemoveExpiredAccess()):
// the part of the product's AccessInformationCenter.Web.App that is used.
using AccessInformationCenter.Web.Views.RequestModule;

namespace AccessInformationCenter.Web
{
    public static class App
    {
        public static ReminderDigest ReminderDigest { get; } = new ReminderDigest();

        public static RequestService Request { get; } = new RequestService();
    }
}
