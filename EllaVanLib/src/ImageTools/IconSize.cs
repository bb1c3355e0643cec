// Part of the product's EllaVanLib assembly, missing from the tree: the icon sizes a console asks a
// provider for (IChangeReporterIconPresenter.GetIcon), in pixels.
namespace EllaVanLib.ImageTools
{
    public enum IconSize
    {
        Icon16 = 16,
        Icon24 = 24,
        Icon32 = 32,
        Icon36 = 36,
        Icon48 = 48
    }
}
