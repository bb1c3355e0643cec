// Written from its caller (002 TaskService: WebApp.Start<Startup>(ConfigurationFile.BindingUrl)): the
// product's AccessInformationCenter.Web.Startup. The web pages it configures are not in the tree, so it
// holds nothing; the type names the application the web server hosts.
namespace AccessInformationCenter.Web
{
    public class Startup
    {
    }
}
