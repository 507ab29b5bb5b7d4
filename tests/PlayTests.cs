/*
 * Tests start a launcher whose manifest has two launch entries, A running a.exe with -a and B
 * running b.exe with -b, then drive its UI with Do commands. Wine points the winePath preference
 * at a recorder, so each test reads back the exact command line that Play ran and compares it with
 * the entry's exec, params, saved command line or demo arguments. Other tests cover the selected
 * entry, the per-entry command line window, Play while busy, and demo files.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 5, 6, 7 and 13: play, launcher selection, the per-entry command line and demo files.
public class PlayTests
{
    /// <summary>
    /// The Launcher is returned undisposed; each caller owns it through its using block.
    /// </summary>
    static Launcher Ready()
    {
        Launcher l = new Launcher();
        l.Put("manifest.xml", Launcher.Manifest("<launch exec=\"a.exe\" params=\"-a\">A</launch><launch exec=\"b.exe\" params=\"-b\">B</launch>"));
        return l;
    }

    static string Wine(Launcher l)
    {
        // Recorder returns a log path; winePath gets that path without ".log", so a log at
        // root/wine.log means wine is run as root/wine.
        string wine = l.Recorder("wine", l.root);
        PlayerPrefs.SetString("winePath", wine.Replace(".log", ""));
        return wine;
    }

    [Fact]
    public void PlayWritesTheScriptAndRunsTheEntryThroughWine()
    {
        using (Launcher l = Ready())
        {
            string wine = Wine(l);
            l.Start();
            l.Do("call PlayClickedInterrupt");
            // The recorded line is the game folder, the entry's exec and its params.
            Assert.Equal(l.game + "/a.exe -a\n", l.Recorded(wine));
            // The script written into the game folder names the wine path, the quoted exe and its
            // params.
            Assert.Contains(wine.Replace(".log", "") + " \"" + l.game + "/a.exe\" -a", File.ReadAllText(Path.Combine(l.game, "islandrum.sh")));
        }
    }

    [Fact]
    public void TheSelectedEntryIsShownRememberedAndPlayed()
    {
        using (Launcher l = Ready())
        {
            string wine = Wine(l);
            l.Start();
            l.Do("click GameScrollContent/1/TextButton");
            // After the click only entry 1's Selected marker is active.
            Assert.Equal(new[] { false, true }, Enumerable.Range(0, 2).Select(i => l.player.Find("GameScrollContent/" + i + "/Selected").activeSelf));
            Assert.Equal("1", PlayerPrefs.GetString("last_selected_launcher"));
            // The rescan rebuilds the list, so the checks that follow show the selection coming
            // back from the saved preference.
            l.Do("call MenuClick rescan");
            l.Again("Ready To Play");
            l.Frames(1);
            Assert.Equal(new[] { false, true }, Enumerable.Range(0, 2).Select(i => l.player.Find("GameScrollContent/" + i + "/Selected").activeSelf));
            l.Do("call PlayClickedInterrupt");
            Assert.Equal(l.game + "/b.exe -b\n", l.Recorded(wine));
        }
    }

    [Fact]
    public void AnEntrysCommandLineIsShownSavedAndPassedOn()
    {
        using (Launcher l = Ready())
        {
            string wine = Wine(l);
            l.Start();
            l.Do("click GameScrollContent/0/CommandButton");
            Assert.True(l.player.Find("CommandLineWindow").activeSelf);
            // The text after the field name, "-window 1", is what is typed.
            l.Do("type CommandLineInput -window 1");
            l.Do("call CommandLineSaveWindow");
            Assert.False(l.player.Find("CommandLineWindow").activeSelf);
            // The command line is saved per entry, keyed by the entry's title.
            Assert.Contains("title=\"A\" command=\"-window 1\"", File.ReadAllText(Path.Combine(Application.persistentDataPath, "islandrum_commandline.xml")));
            l.Do("click GameScrollContent/1/CommandButton");
            // Entry B shows an empty field, so A's text is not carried over to another entry.
            Assert.Equal("", l.player.Find("CommandLineInput").GetComponent<InputField>().text);
            l.Do("call CommandLineCloseWindow");
            l.Do("click GameScrollContent/0/CommandButton");
            Assert.Equal("-window 1", l.player.Find("CommandLineInput").GetComponent<InputField>().text);
            l.Do("call PlayClickedInterrupt");
            // The saved command line is appended after the manifest's params.
            Assert.Equal(l.game + "/a.exe -a -window 1\n", l.Recorded(wine));
        }
    }

    [Fact]
    public void PlayWhileBusyHaltsThenExits()
    {
        using (Launcher l = Ready())
        {
            // Start stops while the launcher is still busy checking for updates.
            l.Start("Checking For Update");
            l.Do("call PlayClickedInterrupt");
            l.Frames(1);
            Assert.Equal("Processing Halted", l.Status);
            // A second press, once processing has halted, asks the engine to quit.
            l.Do("call PlayClickedInterrupt");
            Assert.True(EngineLoop.quitRequested);
        }
    }

    [Fact]
    public void ADemoFilePlaysInTheFirstEntrysClient()
    {
        using (Launcher l = Ready())
        {
            string wine = l.Recorder("wine");
            l.Start();
            l.Do("call MenuClick launchdemo");
            l.Do("type FileBrowser/Path /demos/fight.cohdemo");
            l.Do("click FileBrowser/Select");
            // The demo runs in the first entry's client with -demoplay, the chosen path and
            // -disable2d 1.
            Assert.Equal(l.game + "//a.exe -a -demoplay /demos/fight.cohdemo -disable2d 1\n", l.Recorded(wine));
        }
    }
}
