/*
 * Each test builds a manifest from launch, file, delete and optional entries, serves it through a
 * Launcher harness, starts the launcher, then checks the game folder and the player's output
 * lines. Patching is judged by what is written or removed on disk and by the messages printed
 * while files are saved, skipped or rejected.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Job 4: patching the game folder.
public class PatchTests
{
    [Fact]
    public void ASecondStartWithTheSameManifestDownloadsNothing()
    {
        using (Launcher l = new Launcher())
        {
            l.Put("manifest.xml", Launcher.Manifest("<launch exec=\"game.exe\">Game</launch>" + l.FileXml("game.exe", "client")));
            l.Start();
            // The first start has to save game.exe, so the missing download on the second start
            // shows that the existing file is kept.
            Assert.Contains(l.player.output, s => s.StartsWith("Saving File: "));
            // The quit is given one frame before Start is called a second time.
            l.Do("quit");
            l.Frames(1);
            l.Start();
            Assert.DoesNotContain(l.player.output, s => s.StartsWith("Downloading File"));
            Assert.Equal("client", l.Game("game.exe"));
        }
    }

    [Fact]
    public void DeletesZeroSizedAndListedFilesKeepsNoupdateSkipsOutsideAndTakesOptionalFiles()
    {
        using (Launcher l = new Launcher())
        {
            // The preference is set before Start so that the optional_file entry is fetched;
            // extra.txt is checked at the end.
            PlayerPrefs.SetString("optionalContent", "yes");
            // These three local files hold "mine", so a deletion or a kept file can be seen
            // afterwards.
            foreach (string name in new[] { "old.txt", "zero.txt", "keep.txt" }) File.WriteAllText(Path.Combine(l.game, name), "mine");
            string bad = l.Put("bad.txt", "wrong content");
            string good = l.FileXml("fallback.txt", "right content");
            // The fallback entry keeps its own URL and gains one that serves "wrong content", so
            // an MD5 Error line is expected while the file still ends with the right content.
            l.Put("manifest.xml", Launcher.Manifest("<launch exec=\"game.exe\">Game</launch><delete name=\"old.txt\"></delete>" +
                "<file name=\"zero.txt\" size=\"0\" md5=\"0\"></file>" + l.FileXml("keep.txt", "theirs", "file", " noupdate=\"1\"") +
                l.FileXml("../outside.txt", "escaped") + good.Replace("</file>", "<url>" + bad + "</url></file>") +
                "<optional_config params=\"-opt\"></optional_config>" + l.FileXml("extra.txt", "optional", "optional_file")));
            l.Start();
            Assert.False(File.Exists(Path.Combine(l.game, "old.txt")));
            Assert.False(File.Exists(Path.Combine(l.game, "zero.txt")));
            Assert.Equal("mine", l.Game("keep.txt"));
            // The entry's name climbs out of the game folder, so the check looks one level up, in
            // root, and for the skip message.
            Assert.False(File.Exists(Path.Combine(l.root, "outside.txt")));
            Assert.Contains("Skipping File Outside Game Path: ../outside.txt", l.player.output);
            Assert.Contains(l.player.output, s => s.StartsWith("MD5 Error"));
            Assert.Equal("right content", l.Game("fallback.txt"));
            Assert.Equal("optional", l.Game("extra.txt"));
        }
    }

    [Fact]
    public void AFileWhoseEveryUrlFailsPausesBeforeRescan()
    {
        using (Launcher l = new Launcher())
        {
            // The only URL points at a resource that is never put, so every download of game.exe
            // fails.
            l.Put("manifest.xml", Launcher.Manifest("<launch exec=\"game.exe\">Game</launch>" +
                "<file name=\"game.exe\" size=\"3\" md5=\"0\"><url>" + l.url + "missing</url></file>"));
            l.Start("Pausing Before Rescan");
            // Besides the pause status, the failure must reach the user through ErrorWindow's
            // text.
            Assert.Contains("window ErrorWindow: ErrorWindowText \"One or more files failed to download!\"", l.player.output);
        }
    }
}
