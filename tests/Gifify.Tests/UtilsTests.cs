using GifClient.Util;

namespace Gifify.Tests;

public class UtilsTests
{
    // The name every save dialog proposes: Utils.GetName(Path.Combine(outdir, "Gifify.gif"))
    [Fact]
    public void GetName_proposes_the_first_free_copy_name()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var proposed = Path.Combine(dir, "Gifify.gif");

        Assert.Equal(Path.Combine(dir, "Gifify-clone.gif"), Utils.GetName(proposed));

        File.WriteAllText(Path.Combine(dir, "Gifify-clone.gif"), "");
        // Once "-clone" is taken, numbering starts at (2).
        Assert.Equal(Path.Combine(dir, "Gifify-clone(2).gif"), Utils.GetName(proposed));

        File.WriteAllText(Path.Combine(dir, "Gifify-clone(3).gif"), "");
        // (3) exists but (2) is still free, so the first free number wins, not the number after
        // the highest.
        Assert.Equal(Path.Combine(dir, "Gifify-clone(2).gif"), Utils.GetName(proposed));

        // an out folder that cannot be listed (not made yet): each proposal is still a name of its own
        var missing = Path.Combine(dir, "new", "Gifify.gif");
        // Nothing is written between the two calls, so the differing names cannot come from files
        // on disk.
        Assert.NotEqual(Utils.GetName(missing), Utils.GetName(missing));
    }
}
