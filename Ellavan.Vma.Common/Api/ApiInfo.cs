// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (177): the folders
// of the VMware API assemblies a collector may load, highest priority first.
namespace Ellavan.Vma.Common.Api
{
    public sealed class ApiInfo
    {
        public ApiInfo(int majorNumber, int minorNumber, string directory)
        {
            MajorNumber = majorNumber;
            MinorNumber = minorNumber;
            Directory = directory;
        }

        public int MajorNumber { get; }
        public int MinorNumber { get; }
        public string Directory { get; }

        public override string ToString() => $"API {MajorNumber}.{MinorNumber} ({Directory})";
    }

    public interface IApiInfoCollection
    {
        ApiInfo[] Infos { get; }
    }
}
