// Added: lost from the tree; written from its caller (ChangeHandlerBuilder's audit core Session):
// the Active Directory audited-system template id, the one 006's ChangeHandlerFactory writes in the
// same Session field.
namespace Ellavan.ADA.Exchange
{
    internal static class ProductTemplates
    {
        public const string ActiveDirectory = "{ae317b6a-8341-4500-b5cf-724e0ec489ac}";
    }
}
