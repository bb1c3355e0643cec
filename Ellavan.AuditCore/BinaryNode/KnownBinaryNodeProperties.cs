// Part of Ellavan.AuditCore, the product's core, missing from the tree and written from its callers
// (the Oracle collector, 136, writes its error file's node with it).
namespace Ellavan.AuditCore.BinaryNode
{
    public static class KnownBinaryNodeProperties
    {
        /// <summary>The error message of a collector's error file.</summary>
        public const string ErrorMsg = "ErrorMsg";
    }
}
