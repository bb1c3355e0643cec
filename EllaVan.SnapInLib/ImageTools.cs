// Part of EllaVan.SnapInLib, missing from the tree and written from its caller 089 (RuleNode.AddIcon):
// the hash by which the console's nodes find an image they already added to the snap-in's images.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;

namespace EllaVan.SnapInLib
{
    public static class ImageTools
    {
        /// <summary>The MD5 of the image's PNG form: equal images give equal hashes.</summary>
        public static byte[] GetImageHash(Bitmap image)
        {
            using (MemoryStream stream = new MemoryStream())
            using (MD5 md5 = MD5.Create())
            {
                image.Save(stream, ImageFormat.Png);
                return md5.ComputeHash(stream.ToArray());
            }
        }
    }
}
