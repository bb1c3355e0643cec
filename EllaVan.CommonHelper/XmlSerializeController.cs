// Part of the product's EllaVan.CommonHelper library, missing from the tree and written from its caller
// (156 NavigationLinkHelper): reads an object of type T from an XML file.
using System.IO;
using System.Xml.Serialization;

namespace EllaVan.CommonHelper
{
    public static class XmlSerializeController<T>
    {
        public static T Load(string path)
        {
            using (FileStream stream = File.OpenRead(path))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }
}
