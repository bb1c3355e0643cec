// Written from its caller (002 TaskService, which names the log folder by the company): the part of the
// product's AccessInformationCenter.Model.Product that is used; the Model library is missing from the
// tree. The name is the one 001's EllavanIntegration gives LogWriter.
namespace AccessInformationCenter.Model
{
    public static class Product
    {
        public const string CompanyName = "Ellavan";
    }
}
