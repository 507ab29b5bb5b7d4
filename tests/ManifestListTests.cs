/*
 * Tests the manifest list window and the quick menu. They drive the player through its command
 * strings (call, type, click, enter, exit) and check the UI tree and islandrum_manifests.xml,
 * which the launcher keeps in the data folder. TwoServers serves two manifests labelled First and
 * Second. SaveList writes that file before Start, so a test can begin with a chosen list. Rows are
 * addressed by child index, so a path such as ManifestWindowContent/1/Uparrow follows list order.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Jobs 8 and 9: the manifest list window and the manifest quick menu.
public class ManifestListTests
{
    /// <summary>
    /// This reads straight from disk, so it shows only what the launcher has already written.
    /// </summary>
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
            // The name field shows the label of the manifest at the typed URL only after frames
            // have run, hence the wait rather than an assert.
            l.Until(() => l.player.Text("ManifestWindowName") == "Second", "the label");
            l.Do("call ManifestAdd");
            l.Until(() => l.player.Find("ManifestWindowContent").transform.childCount == 2, "two manifests");
            Assert.Contains("name=\"Second\" url=\"" + l.url + "other.xml\"", Saved());

            // Uparrow on the second row moves it to the top. One frame lets the rows rebuild
            // before they are read.
            l.Do("click ManifestWindowContent/1/Uparrow");
            l.Frames(1);
            Assert.Equal("Second", l.player.Text("ManifestWindowContent/0/ManifestName"));
            Assert.True(Saved().IndexOf("other.xml") < Saved().IndexOf("manifest.xml"));

            // Clicking a row marks only that row. ManifestClose then leads to the selected
            // manifest being loaded, so the title turns to Second.
            l.Do("click ManifestWindowContent/0/Clickable");
            Assert.True(l.player.Find("ManifestWindowContent/0/Selection").activeSelf);
            Assert.False(l.player.Find("ManifestWindowContent/1/Selection").activeSelf);
            l.Do("call ManifestClose");
            l.Until(() => l.Status == "Ready To Play" && l.player.Text("ServerTitleText") == "Second", "the second server");

            l.Do("call MenuClick manifest");
            // After the move, row 1 is First at manifest.xml, so deleting it takes manifest.xml
            // out of the saved file.
            l.Do("click ManifestWindowContent/1/Trash");
            l.Frames(1);
            Assert.Equal(1, l.player.Find("ManifestWindowContent").transform.childCount);
            Assert.DoesNotContain("manifest.xml", Saved());
        }
    }

    // A saved manifest list: the manifests' names and URLs, the last one chosen.
    static void SaveList(params string[] manifests)
    {
        string xml = "<manifest_list>";
        // Arguments come as name and URL pairs, and the ids count the pairs: ("A", u1, "B", u2)
        // gives ids 0 and 1.
        for (int i = 0; i < manifests.Length; i += 2) xml += "<manifest id=\"" + i / 2 + "\" name=\"" + manifests[i] + "\" url=\"" + manifests[i + 1] + "\"></manifest>";
        // The default is the last pair's index: with four arguments, 4 / 2 - 1 = 1, the second
        // manifest.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "islandrum_manifests.xml"), xml + "<default>" + (manifests.Length / 2 - 1) + "</default></manifest_list>");
    }

    [Fact]
    public void AManifestOnAHostTheUpdateListDoesNotAllowIsDropped()
    {
        using (Launcher l = new Launcher())
        {
            SaveList("Blocked", "http://blocked.invalid/manifest.xml", "Allowed", l.url + "manifest.xml");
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
        using (Launcher l = new Launcher())
        {
            SaveList("First", l.url + "manifest.xml", "Second", l.url + "other.xml");
            l.Put("manifest.xml", Launcher.Manifest("<launch exec=\"a.exe\">A</launch>", "First"));
            l.Put("other.xml", Launcher.Manifest("<launch exec=\"b.exe\">B</launch>", "Second"));
            l.Start();
            // The saved default is 1, so the player starts on the second entry.
            Assert.Equal("Second", l.player.Text("ServerTitleText"));
            l.Do("call ManifestMenuClicked");
            l.Frames(1);
            Assert.Equal("Second", l.player.Text("ManifestMenuContent/1/TextButton"));
            // No row shows Selected until the pointer enters it, and enter and exit switch only
            // that row's marker.
            Assert.All(new[] { "0", "1" }, i => Assert.False(l.player.Find("ManifestMenuContent/" + i + "/Selected").activeSelf));
            l.Do("enter ManifestMenuContent/1");
            Assert.True(l.player.Find("ManifestMenuContent/1/Selected").activeSelf);
            l.Do("exit ManifestMenuContent/1");
            Assert.False(l.player.Find("ManifestMenuContent/1/Selected").activeSelf);
            // Clicking row 0 closes the menu and switches the server to First.
            l.Do("click ManifestMenuContent/0/TextButton");
            Assert.False(l.player.Find("ManifestMenu").activeSelf);
            l.Until(() => l.Status == "Ready To Play" && l.player.Text("ServerTitleText") == "First", "the first server");

            l.Do("call ManifestMenuClicked");
            // Moving the pointer out of the menu closes it, and ManifestMenuClose does the same.
            l.Do("exit ManifestMenu");
            Assert.False(l.player.Find("ManifestMenu").activeSelf);
            l.Do("call ManifestMenuClicked");
            l.Do("call ManifestMenuClose");
            Assert.False(l.player.Find("ManifestMenu").activeSelf);
        }
    }
}
