/*
 * Runs the macOS wine branch from start to finish. Client serves an update list whose mac6 element
 * points at a zip holding a wine script, and that script appends its arguments to wine.log. Each
 * test starts the player with the Mac string as Start's macOS argument and waits for the
 * missing-client window. It then starts the download and reads wine.log to see which arguments the
 * launch passed.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Jobs 17 and 18 on the macOS branches, run with the stand-in's platform set to OSXPlayer. The wineskin and
// cider launches need bundles in /Applications and are left to a read of the code.
public class MacTests
{
    const string Mac = "Mac OS X 10.15.7";

    /// <summary>
    /// Once unzipped, the single zip entry lands at wine/bin/wine under the game folder, and the
    /// mac6 element carries the MD5 of the very bytes served.
    /// </summary>
    static Launcher Client(string manifest)
    {
        Launcher l = new Launcher();
        string log = Path.Combine(l.root, "wine.log");
        byte[] zip = Launcher.Zip("wine/bin/wine", "#!/bin/sh\necho \"$*\" >> \"" + log + "\"\n");
        string url = l.Put("client/wine.zip", zip);
        l.Put("update.xml", Launcher.Update("1.0.0", "<mac6 name=\"wine.zip\" md5=\"" + Launcher.Md5(zip) + "\"><url>" + url + "</url></mac6>"));
        l.Put("manifest.xml", Launcher.Manifest(manifest));
        return l;
    }

    [Fact]
    public void AMissingClientIsDownloadedAndUnzippedThenTheWineEntryPlays()
    {
        using (Launcher l = Client("<launch exec=\"a.exe\" params=\"-a\" mac=\"-mac\">A</launch>" ))
        {
            l.Start("Could Not Detect Game Client", Mac);
            l.Until(() => l.player.Find("GameClientErrorWindow").activeSelf, "the client window");
            Assert.Equal("Could Not Detect Game Client!", l.player.Text("GameClientErrorText"));
            l.Do("call GameClientStartDownload");
            Assert.False(l.player.Find("GameClientErrorWindow").activeSelf);
            l.Until("Ready To Play");
            // The output has to hold the install status line, and afterwards the script is in the
            // game folder while the downloaded zip is gone.
            Assert.Contains("status: Finished Wine Install | ", l.player.output);
            Assert.True(File.Exists(Path.Combine(l.game, "wine/bin/wine")));
            Assert.False(File.Exists(Path.Combine(l.game, "wine.zip")));

            l.Do("call PlayClickedInterrupt");
            // The one recorded call is the exe's full path under the game folder, then the params
            // value, then the mac value, each separated by a space.
            Assert.Equal(l.game + "/a.exe -a -mac\n", l.Recorded(Path.Combine(l.root, "wine.log")));
            Assert.Contains("/wine/bin/wine", File.ReadAllText(Path.Combine(l.game, "islandrum.sh")));
        }
    }

    [Fact]
    public void TheClientWindowClosesAndAutoLaunchPlaysThenQuits()
    {
        using (Launcher l = Client("<launch exec=\"a.exe\" architecture=\"x64\">A</launch><autolaunch value=\"true\"></autolaunch>"))
        {
            l.Start("Could Not Detect Game Client", Mac);
            l.Until(() => l.player.Find("GameClientErrorWindow").activeSelf, "the client window");
            l.Do("call GameClientClose");
            Assert.False(l.player.Find("GameClientErrorWindow").activeSelf);
            l.Do("call GameClientStartDownload");
            // Closing the window still lets GameClientStartDownload install and launch. With no
            // params or mac attribute, only the path is recorded.
            Assert.Equal(l.game + "/a.exe\n", l.Recorded(Path.Combine(l.root, "wine.log")));
            // This is a single frame with a step of 11 rather than the 1/60 used elsewhere, so a
            // timed wait before the quit can pass in one call.
            l.player.Frame(11);
            Assert.True(EngineLoop.quitRequested);
        }
    }
}
