/*
 * Tests for the launcher's main menu, options window, game-folder chooser, error and 64-bit
 * windows, daily rescan and movie link. Each test builds a Launcher with Ready, starts it, and
 * drives the UI with "call", "toggle", "type" and "click" commands through Do. It then checks
 * active objects, PlayerPrefs values and the logs written by Recorder programs. Checks counts
 * finished scans, so a count of 2 means one rescan after the startup scan.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 10, 11, 12, 14, 16 and 19: the main menu, options, the game folder, the windows, the daily rescan
// and the movie link.
public class MenuTests
{
    // A manifest with one entry, a forum and, when asked, the file a.txt.
    static Launcher Ready(bool file = false, string more = "")
    {
        Launcher l = new Launcher();
        // With file set, a.txt is listed after the forum entry, and any extra XML in more is
        // appended at the end.
        l.Put("manifest.xml", Launcher.Manifest("<launch exec=\"a.exe\" params=\"-a\">A</launch><forum url=\"http://forum.test/\"></forum>" +
            (file ? l.FileXml("a.txt", "a") : "") + more));
        return l;
    }

    /// <summary>
    /// Each full scan logs this line once for a.txt, so the count tracks how many scans have run.
    /// </summary>
    static int Checks(Launcher l) => l.player.output.Count(s => s.StartsWith("status: Processing Files | Checking a.txt"));

    [Fact]
    public void TheMainMenuRescansAndOpensTheForumAndFolders()
    {
        using (Launcher l = Ready(true))
        {
            string opener = l.Recorder("xdg-open");
            l.Start();
            l.Do("call MainMenuClicked");
            // Hovering a menu item shows its Selected child, and leaving hides it again.
            l.Do("call PointerEnter rescan");
            Assert.True(l.player.Find("GameMenuContent/rescan/Selected").activeSelf);
            l.Do("call PointerExit rescan");
            Assert.False(l.player.Find("GameMenuContent/rescan/Selected").activeSelf);
            l.Do("call MainMenuClose");
            Assert.False(l.player.Find("GameMenu").activeSelf);

            l.Do("call MenuClick rescan");
            l.Again("Ready To Play");
            // Two checks: the one from startup plus the one the rescan click caused.
            Assert.Equal(2, Checks(l));
            l.Do("call MenuClick forum");
            l.Do("call MenuClick screenshots");
            l.Do("call MenuClick demorecords");
            // Until polls the log until it holds three lines.
            l.Until(() => File.Exists(opener) && File.ReadAllLines(opener).Length == 3, "three opens");
            // Sorting by length makes the comparison ignore the order in which the opens were
            // logged.
            Assert.Equal(new[] { "http://forum.test/", l.game + "//screenshots", l.game + "//client_demos" }, File.ReadAllLines(opener).OrderBy(s => s.Length));
        }
    }

    [Fact]
    public void OptionsShowAndSaveTheSettings()
    {
        using (Launcher l = Ready(false, "<devlaunch exec=\"d.exe\">D</devlaunch>"))
        {
            PlayerPrefs.SetString("winePath", "/opt/wine");
            l.Start();
            l.Do("call MenuClick options");
            Assert.Equal(l.game + "/", l.player.Find("OptionsWindowInstallPath").GetComponent<InputField>().text);
            Assert.Equal("/opt/wine", l.player.Find("OptionsWindowWinePath").GetComponent<InputField>().text);
            foreach (string option in new[] { "DevMode", "CloseAfter", "Optional", "LogLaunchError", "WinePath" })
            {
                // WinePath has no toggle, so it is only saved. Optional is saved through
                // SaveOptionalContent.
                if (option != "WinePath") l.Do("toggle OptionsWindow" + option);
                l.Do("call Save" + (option == "Optional" ? "OptionalContent" : option));
            }
            Assert.Equal(new[] { "yes", "yes", "yes" }, new[] { "devMode", "closeAfter", "optionalContent" }.Select(PlayerPrefs.GetString));
            // LogLaunchError is stored as an int, unlike the three yes/no strings checked above.
            Assert.Equal(1, PlayerPrefs.GetInt("LogLaunchError"));
            l.Do("call CloseOptionsWindow");
            // With devMode now on, closing the window lists the devlaunch entry with a (dev) tag.
            l.Until(() => l.player.Show().Contains("list 1: D (dev) "), "the dev entry");

            l.Do("call MenuClick options");
            Assert.True(l.player.Find("OptionsWindowDevMode").GetComponent<Toggle>().isOn);
            l.Do("toggle OptionsWindowDefaultPath");
            l.Do("call SavePathDefault");
            // Ticking the default-path toggle stores the fixed default folder, replacing the
            // install path.
            Assert.Equal("/usr/local/games/coh/", PlayerPrefs.GetString("originalPath"));
        }
    }

    [Fact]
    public void ChoosingAGameFolderPatchesIntoItAndAnEmptyPathIsRefused()
    {
        using (Launcher l = Ready(true))
        {
            l.Start();
            string folder = Path.Combine(l.root, "other game");
            l.Do("call MenuClick resetpath");
            // The path is typed with a trailing slash, and originalPath keeps that slash.
            l.Do("type FileBrowser/Path " + folder + "/");
            l.Do("click FileBrowser/Select");
            l.Until(() => l.Status == "Ready To Play" && File.Exists(Path.Combine(folder, "a.txt")), "the new folder");
            Assert.Equal(folder + "/", PlayerPrefs.GetString("originalPath"));
            // Moving to the new folder runs one more scan, which copies a.txt into it.
            Assert.Equal(2, Checks(l));

            l.Do("call ResetPathClick");
            // Selecting with no path typed is refused and leaves originalPath unchanged.
            l.Do("click FileBrowser/Select");
            Assert.Contains("Invalid path given", l.player.output);
            Assert.Equal(folder + "/", PlayerPrefs.GetString("originalPath"));
            l.Frames(1);
            // One frame after the refusal the browser is gone, so Find throws.
            Assert.Throws<System.ArgumentException>(() => l.player.Find("FileBrowser"));
        }
    }

    [Fact]
    public void ErrorWindowsCloseAfterTenSecondsOrQuitAfterAFatalError()
    {
        using (Launcher l = Ready())
        {
            // The file's URL points at a missing resource, so the download fails and the launcher
            // pauses before rescanning.
            l.Put("manifest.xml", Launcher.Manifest("<launch exec=\"a.exe\">A</launch><file name=\"a.txt\" size=\"1\" md5=\"0\"><url>" + l.url + "none</url></file>"));
            l.Start("Pausing Before Rescan");
            Assert.True(l.player.Find("ErrorWindow").activeSelf);
            // Advancing 11 frames passes the window's ten-second auto-close.
            l.player.Frame(11);
            Assert.False(l.player.Find("ErrorWindow").activeSelf);

            string zip = l.Put("new.zip", "not a zip");
            // The update's md5 of 1 cannot match the non-zip file, so the update fails with an MD5
            // error.
            l.Put("update.xml", Launcher.Update("2.0.0").Replace("md5=\"0\" version=\"2.0.0\"></launcher>", "md5=\"1\" version=\"2.0.0\"><url>" + zip + "</url></launcher>"));
            l.Start("Update Error");
            Assert.Equal("MD5 Error Downloading new.zip", l.player.Text("ErrorWindowText"));
            l.Do("call ErrorWindowClose");
            // An update error is fatal, so closing its window asks the engine to quit.
            Assert.True(EngineLoop.quitRequested);
        }
    }

    [Fact]
    public void The64BitPromptCancelsOrPlays()
    {
        using (Launcher l = Ready())
        {
            string wine = l.Recorder("wine", l.root);
            // Dropping .log from the recorder's log path gives the program that writes it, which
            // is then used as wine.
            PlayerPrefs.SetString("winePath", wine.Replace(".log", ""));
            l.Start();
            l.Do("call Show64BitError");
            Assert.True(l.player.Find("Window64Bit").activeSelf);
            l.Do("call Cancel64Bit");
            Assert.False(l.player.Find("Window64Bit").activeSelf);
            // Cancel launches nothing, so the recorder never creates its log.
            Assert.False(File.Exists(wine));
            l.Do("call Show64BitError");
            l.Do("call Go64Bit");
            Assert.False(l.player.Find("Window64Bit").activeSelf);
            // Go runs the launch entry's exec and params through wine from the game folder.
            Assert.Equal(l.game + "/a.exe -a\n", l.Recorded(wine));
        }
    }

    [Fact]
    public void TheDailyTimerRescansAndTheMovieLinkOpens()
    {
        using (Launcher l = Ready(true))
        {
            string opener = l.Recorder("xdg-open");
            l.Start();
            // 86400 frames, one day in seconds, triggers the daily rescan.
            l.player.Frame(86400);
            l.Again("Ready To Play");
            Assert.Equal(2, Checks(l));

            l.player.script.movie_click_url = "http://movie.test/";
            l.Do("call MovieClickURLClick");
            Assert.Equal("http://movie.test/\n", l.Recorded(opener));
        }
    }
}
