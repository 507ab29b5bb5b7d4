/*
 * Checks the launcher list built from a manifest. Items reads the player's Show dump and keeps its
 * list lines, one per entry in display order, so tests compare whole lines with markers such as
 * [selected], [icon WxH] and (dev). Each test serves a manifest on the test server, starts the
 * player and reads the list, the title or the status.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 3: the manifest load and the launcher list; job 15: the launcher icons.
public class ManifestTests
{
    static string[] Items(Launcher l) => l.player.Show().Split('\n').Where(s => s.StartsWith("list ")).ToArray();

    [Fact]
    public void TheListHasOneItemPerLaunchInOrderWithTitleIconAndDevEntries()
    {
        using (Launcher l = new Launcher())
        {
            PlayerPrefs.SetString("devMode", "yes");
            string icon = l.Put("icon.png", File.ReadAllBytes(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../../../../example/server/icon.png")));
            l.Put("manifest.xml", Launcher.Manifest(
                "<launch exec=\"c.exe\" order=\"2\">C</launch><launch exec=\"a.exe\" order=\"0\" icon=\"" + icon + "\">A</launch>" +
                "<launch exec=\"b.exe\" order=\"1\">B</launch><devlaunch exec=\"d.exe\">D</devlaunch>", "My Server"));
            l.Start();
            // The icon arrives after the list is shown, so the test waits for its marker. 16x16 is
            // the size the Texture2D stub reads from the served PNG's header.
            l.Until(() => Items(l)[0].EndsWith("[icon 16x16]"), "icon");
            Assert.Equal("My Server", l.player.Text("ServerTitleText"));
            // The order values 0, 1 and 2 sort A, B and C whatever their place in the XML, and the
            // devlaunch entry follows them, with devMode set to yes.
            Assert.Equal(new[] { "list 0: A [selected] [icon 16x16]", "list 1: B", "list 2: C", "list 3: D (dev) " }, Items(l));
        }
    }

    [Fact]
    public void AForwardLoadsTheForwardedManifest()
    {
        using (Launcher l = new Launcher())
        {
            string other = l.Put("other.xml", Launcher.Manifest("<launch exec=\"a.exe\">Forwarded</launch>", "Other"));
            l.Put("manifest.xml", Launcher.Manifest("<forward url=\"" + other + "\"></forward>"));
            l.Start();
            Assert.Equal("Other", l.player.Text("ServerTitleText"));
            Assert.Equal(new[] { "list 0: Forwarded [selected]" }, Items(l));
        }
    }

    [Fact]
    public void AServerDownLoadsTheCachedManifestAndBadXmlIsAnError()
    {
        using (Launcher l = new Launcher())
        {
            // manifest.xml is not served yet, so the fetch gets a 404 and the player falls back to
            // the CachedXML preference.
            PlayerPrefs.SetString("CachedXML", Launcher.Manifest("<launch exec=\"a.exe\">Cached</launch>", "Cached Server"));
            l.Start();
            Assert.Contains("CACHED Manifest Selected", l.player.output);
            Assert.Equal(new[] { "list 0: Cached [selected]" }, Items(l));

            // The manifest element is never closed, so this XML does not parse on the rescan.
            l.Put("manifest.xml", "<manifest><label>Broken</label>");
            l.Do("call MenuClick rescan");
            l.Until("Error With Manifest XML");
        }
    }
}
