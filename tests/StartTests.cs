/*
 * Tests cover start-up: the update-list check, the patch of manifest files into the game folder,
 * what is remembered about hosts and manifests, and the self-update. Each test serves update.xml
 * and manifest.xml from the harness's web folder, starts the launcher and checks files,
 * preferences and output.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Jobs 1 and 2: start-up, the update-list check and the self-update.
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
            // Contents are compared by MD5, which also covers a file inside a subfolder.
            Assert.Equal(Launcher.Md5("data a"), Launcher.Md5(File.ReadAllBytes(Path.Combine(l.game, "data/a.txt"))));
            Assert.Contains("status: Update Check Complete | ", l.player.output);
            Assert.True(File.Exists(Path.Combine(l.game, "test.dat")));
            // The host that was checked is remembered in verify_history.
            Assert.Equal("127.0.0.1", PlayerPrefs.GetString("verify_history"));
        }
    }

    [Fact]
    public void AnUnreachableUpdateListGoesOnWithTheSavedHosts()
    {
        using (Launcher l = new Launcher())
        {
            // Without update.xml the update list cannot be read, so the saved host in
            // verify_history must be enough to go on.
            File.Delete(Path.Combine(l.web, "update.xml"));
            PlayerPrefs.SetString("verify_history", "127.0.0.1");
            l.Put("manifest.xml", Launcher.Manifest("<launch exec=\"game.exe\">Game</launch>" + l.FileXml("game.exe", "client")));
            l.Start();
            Assert.Contains("UpdateFailProcess", l.player.output);
            Assert.Equal("client", l.Game("game.exe"));
            // The manifest URL is saved in islandrum_manifests.xml under persistentDataPath.
            Assert.Contains("url=\"" + l.url + "manifest.xml\"", File.ReadAllText(Path.Combine(Application.persistentDataPath, "islandrum_manifests.xml")));
        }
    }

    [Fact]
    public void ANewerLauncherIsDownloadedCheckedUnzippedAndStarted()
    {
        using (Launcher l = new Launcher())
        {
            string app = Directory.GetCurrentDirectory();
            // An old launcher is put in the current directory so the test can see it moved aside.
            File.WriteAllText(Path.Combine(app, "Island Rum"), "old launcher");
            string log = Path.Combine(l.root, "new.log");
            // The new launcher is a shell script that appends "started" to a log, so running it
            // leaves proof it was started.
            byte[] zip = Launcher.Zip("Island Rum", "#!/bin/sh\necho \"started\" >> \"" + log + "\"\n");
            string bad = l.Put("bad.zip", "not the release");
            string good = l.Put("IslandRum.zip", zip);
            // The launcher entry of version 2.0.0 gets the zip's MD5 and two URLs, the bad one
            // first, so a failed check must fall through to the good one.
            l.Put("update.xml", Launcher.Update("2.0.0").Replace("md5=\"0\" version=\"2.0.0\"></launcher>",
                "md5=\"" + Launcher.Md5(zip) + "\" version=\"2.0.0\"><url>" + bad + "</url><url>" + good + "</url></launcher>"));
            l.Start("Re-Launching...");
            l.Until(() => EngineLoop.quitRequested, "quit");
            // The bad zip produces this MD5 error before the good one is used.
            Assert.Contains("MD5 Error: []", l.player.output);
            Assert.Equal("started\n", l.Recorded(log));
            Assert.Equal("old launcher", File.ReadAllText(Path.Combine(app, "old", "Island Rum")));
            // DeleteDir names the old folder, with a trailing slash.
            Assert.Equal(app + "/old/", PlayerPrefs.GetString("DeleteDir"));
        }
    }
}
