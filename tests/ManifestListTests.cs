using System.IO;
using UnityEngine;
using Xunit;

// Jobs 8 and 9: the manifest list window and the manifest quick menu.
public class ManifestListTests
{
    static string Saved() => File.ReadAllText(Path.Combine(Application.persistentDataPath, "islandrum_manifests.xml"));

    static Launcher TwoServers()
    {
        Launcher l = new Launcher();
        l.Put("manifest.xml", Launcher.Manifest("<launch exec=\"a.exe\">A</launch>", "First"));
        l.Put("other.xml", Launcher.Manifest("<launch exec=\"b.exe\">B</launch>", "Second"));
        l.Start();
        return l;
    }

    [Fact]
    public void AManifestIsNamedAddedSelectedMovedDeletedAndLoaded()
    {
        using (Launcher l = TwoServers())
        {
            l.Do("call MenuClick manifest");
            l.Do("type ManifestWindowURL " + l.url + "other.xml");
            l.Do("call ManifestChange");
            l.Until(() => l.player.Text("ManifestWindowName") == "Second", "the label");
            l.Do("call ManifestAdd");
            l.Until(() => l.player.Find("ManifestWindowContent").transform.childCount == 2, "two manifests");
            Assert.Contains("name=\"Second\" url=\"" + l.url + "other.xml\"", Saved());

            l.Do("click ManifestWindowContent/1/Uparrow");
            l.Frames(1);
            Assert.Equal("Second", l.player.Text("ManifestWindowContent/0/ManifestName"));
            Assert.True(Saved().IndexOf("other.xml") < Saved().IndexOf("manifest.xml"));

            l.Do("click ManifestWindowContent/0/Clickable");
            Assert.True(l.player.Find("ManifestWindowContent/0/Selection").activeSelf);
            Assert.False(l.player.Find("ManifestWindowContent/1/Selection").activeSelf);
            l.Do("call ManifestClose");
            l.Until(() => l.Status == "Ready To Play" && l.player.Text("ServerTitleText") == "Second", "the second server");

            l.Do("call MenuClick manifest");
            l.Do("click ManifestWindowContent/1/Trash");
            l.Frames(1);
            Assert.Equal(1, l.player.Find("ManifestWindowContent").transform.childCount);
            Assert.DoesNotContain("manifest.xml", Saved());
        }
    }

    [Fact]
    public void AManifestOnAHostTheUpdateListDoesNotAllowIsDropped()
    {
        using (Launcher l = new Launcher())
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "islandrum_manifests.xml"), "<manifest_list>" +
                "<manifest id=\"0\" name=\"Blocked\" url=\"http://blocked.invalid/manifest.xml\"></manifest>" +
                "<manifest id=\"1\" name=\"Allowed\" url=\"" + l.url + "manifest.xml\"></manifest><default>1</default></manifest_list>");
            l.Put("manifest.xml", Launcher.Manifest("<launch exec=\"a.exe\">A</launch>", "Allowed"));
            l.Start();
            l.Do("call MenuClick manifest");
            l.Frames(1);
            Assert.Equal("Allowed", l.player.Text("ManifestWindowContent/0/ManifestName"));
            Assert.Equal(1, l.player.Find("ManifestWindowContent").transform.childCount);
        }
    }

    [Fact]
    public void TheQuickMenuSwitchesToAManifest()
    {
        using (Launcher l = TwoServers())
        {
            l.Do("call MenuClick manifest");
            l.Do("type ManifestWindowURL " + l.url + "other.xml");
            l.Do("call ManifestAdd");
            l.Until(() => l.player.Find("ManifestWindowContent").transform.childCount == 2, "two manifests");
            l.Do("call ManifestClose");

            l.Do("call ManifestMenuClicked");
            l.Frames(1);
            Assert.Equal("Second", l.player.Text("ManifestMenuContent/1/TextButton"));
            l.Do("enter ManifestMenuContent/1");
            Assert.True(l.player.Find("ManifestMenuContent/1/Selected").activeSelf);
            l.Do("exit ManifestMenuContent/1");
            Assert.False(l.player.Find("ManifestMenuContent/1/Selected").activeSelf);
            l.Do("click ManifestMenuContent/1/TextButton");
            Assert.False(l.player.Find("ManifestMenu").activeSelf);
            l.Until(() => l.Status == "Ready To Play" && l.player.Text("ServerTitleText") == "Second", "the second server");

            l.Do("call ManifestMenuClicked");
            l.Do("exit ManifestMenu");
            Assert.False(l.player.Find("ManifestMenu").activeSelf);
            l.Do("call ManifestMenuClicked");
            l.Do("call ManifestMenuClose");
            Assert.False(l.player.Find("ManifestMenu").activeSelf);
        }
    }
}
