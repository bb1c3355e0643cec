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
        Icon48 = 48,
        // The same sizes as 139 names them.
        IconSize16 = Icon16,
        IconSize24 = Icon24,
        IconSize36 = Icon36,
        // The same sizes as 027 names them.
        Is16x16 = Icon16,
        Is24x24 = Icon24,
        Is36x36 = Icon36
    }
}
