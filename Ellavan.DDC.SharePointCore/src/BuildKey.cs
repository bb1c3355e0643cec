// Stand-in for the hidden string table this part reads (BuildKey.__n1be72c85089e22e1c751dc98):
// it decodes nothing. Each entry is its own index as text, so the nested-categories updater gets
// "0" and "1" in place of its two SQL object names and the missing-parent warning reads "2".
internal static class BuildKey
{
  internal static readonly string[] __n1be72c85089e22e1c751dc98 = { "0", "1", "2" };
}
