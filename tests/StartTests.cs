using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartsAndPatchesTheManifestFilesIntoTheGameFolder()
    {
        using (Launcher l = new Launcher())
        {
            l.Put("manifest.xml", Launcher.Manifest(
                "<launch exec=\"game.exe\">Game</launch>" + l.FileXml("game.exe", "client") + l.FileXml("data/a.txt", "data a")));
            l.Start();
            Assert.Equal("client", l.Game("game.exe"));
            Assert.Equal(Launcher.Md5("data a"), Launcher.Md5(File.ReadAllBytes(Path.Combine(l.game, "data/a.txt"))));
        }
    }
}
