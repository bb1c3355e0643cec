/*
 * Two choices, Security and All, declared in that order, so Security is 0.
 */
namespace Ellavan.ADA.AicIntegration
{
    public enum UploadedGroupTypes
    {
        Security,

        All
    }
}
