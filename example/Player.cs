// The console player: it does the engine's part for PatchScript. It builds the objects that PatchScript's
// fields point at (no scene file: the scene is the list below), runs the player loop at the target frame
// rate, prints the status and the open windows when they change, and takes typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Drives PatchScript without the engine. The constructor resets the shared EngineLoop state, turns
/// each Scene entry into a GameObject with its components, and fills PatchScript's GameObject
/// fields by matching field names to object names. Main then calls Frame once per loop turn with
/// the elapsed seconds; Frame steps EngineLoop and prints the lines of Show that were not in the
/// previous snapshot. Typed lines reach Command between frames through a queue filled by a reader
/// thread, and Command locates objects with Find and acts on their Button, EventTrigger, InputField
/// or Toggle. Because EngineLoop, Application and PlayerPrefs are static, only one Player is live
/// at a time, and constructing another drops the previous one's objects from the loop.
/// </summary>
public class Player
{
    // Each object: its path from its root, then its components. Roots ending in "Prefab" are inactive
    // templates; windows and menus start closed.
    static readonly string[] Scene =
    {
        "MainCanvas",
        "MainCanvas/MainBar", "MainCanvas/MainBar/ProgressBarSingle:Image",
        "MainCanvas/SplitBar", "MainCanvas/SplitBar/ProgressBarDouble1:Image", "MainCanvas/SplitBar/ProgressBarDouble2:Image",
        "MainCanvas/asset_PlayButton:Button,Image", "MainCanvas/asset_BuildBumber:Text",
        "MainCanvas/asset_MainStatus:Text", "MainCanvas/asset_SubStatus:Text",
        "MainCanvas/asset_ServerTitle", "MainCanvas/asset_ServerTitle/ServerTitleText:Text",
        "MainCanvas/GameScroll", "MainCanvas/GameScroll/GameScrollContent", "MainCanvas/GameScrollBar", "MainCanvas/GameScrollScanning",
        "MainCanvas/GameMenu", "MainCanvas/GameMenu/GameMenuContent",
        "MainCanvas/ManifestMenu:EventTrigger", "MainCanvas/ManifestMenu/ManifestMenuContent",
        "MainCanvas/ManifestWindow", "MainCanvas/ManifestWindow/ManifestWindowContent",
        "MainCanvas/ManifestWindow/ManifestWindowName:Text", "MainCanvas/ManifestWindow/ManifestWindowURL:InputField",
        "MainCanvas/OptionsWindow", "MainCanvas/OptionsWindow/OptionsWindowDevMode:Toggle",
        "MainCanvas/OptionsWindow/OptionsWindowCloseAfter:Toggle", "MainCanvas/OptionsWindow/OptionsWindowOptional:Toggle",
        "MainCanvas/OptionsWindow/OptionsWindowLogLaunchError:Toggle", "MainCanvas/OptionsWindow/OptionsWindowDefaultPath:Toggle",
        "MainCanvas/OptionsWindow/OptionsWindowWinePath:InputField", "MainCanvas/OptionsWindow/OptionsWindowInstallPath:InputField",
        "MainCanvas/ErrorWindow", "MainCanvas/ErrorWindow/ErrorWindowText:Text",
        "MainCanvas/GameClientErrorWindow", "MainCanvas/GameClientErrorWindow/GameClientErrorText:Text",
        "MainCanvas/CommandLineWindow", "MainCanvas/CommandLineWindow/CommandLineInput:InputField",
        "MainCanvas/Window64Bit",
        "GameScrollPrefab", "GameScrollPrefab/TextButton:Text,Button", "GameScrollPrefab/CommandButton:Button",
        "GameScrollPrefab/ServerImage:ImageLoad,Image", "GameScrollPrefab/Selected",
        "ManifestMenuPrefab:EventTrigger", "ManifestMenuPrefab/TextButton:Text,Button", "ManifestMenuPrefab/Selected",
        "ManifestWindowPrefab", "ManifestWindowPrefab/ManifestName:Text", "ManifestWindowPrefab/ManifestURL:Text",
        "ManifestWindowPrefab/Trash:Button", "ManifestWindowPrefab/Uparrow:Button", "ManifestWindowPrefab/Downarrow:Button",
        "ManifestWindowPrefab/Clickable:Button", "ManifestWindowPrefab/Selection",
        "FileBrowserPrefab", "FileBrowserPrefab/Path:InputField", "FileBrowserPrefab/Select:Button",
    };

    /// <summary>
    /// The constructor turns each item into two objects under GameMenuContent: the item itself and
    /// an inactive Selected child, so "manifest" gives GameMenuContent/manifest and
    /// GameMenuContent/manifest/Selected.
    /// </summary>
    static readonly string[] MenuItems = { "manifest", "rescan", "resetpath", "forum", "screenshots", "demorecords", "launchdemo", "options" };
    /// <summary>
    /// These are matched by exact object name. Each starts inactive, and Show lists only the ones
    /// that are active in the hierarchy.
    /// </summary>
    static readonly string[] Windows = { "GameMenu", "ManifestMenu", "ManifestWindow", "OptionsWindow", "ErrorWindow", "GameClientErrorWindow", "CommandLineWindow", "Window64Bit", "FileBrowser" };

    public PatchScript script;
    /// <summary>
    /// Collects both the screen lines that Frame prints and every Debug line, through the hook set
    /// at the end of the constructor.
    /// </summary>
    public readonly List<string> output = new List<string>();
    /// <summary>
    /// Holds the previous Show text, so that Frame prints only the lines that are new.
    /// </summary>
    string shown = "";

    // Builds the scene afresh. updateurl and patchurl point at the update and patch servers; macOS, when given,
    // is the OS text with which the macOS branches run.
    public Player(string updateurl, string patchurl, string macOS = null)
    {
        // This must come before the macOS override, because Reset puts the platform and OS text
        // back to the host's values.
        EngineLoop.Reset();
        if (macOS != null)
        {
            Application.platform = RuntimePlatform.OSXPlayer;
            SystemInfo.operatingSystem = macOS;
        }
        Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
        // Every parent path has to appear before its children, because the parenting step looks
        // the parent up by path and would throw on a missing key. The menu items come after Scene,
        // so GameMenuContent already exists when they are built.
        foreach (string line in Scene.Concat(MenuItems.SelectMany(m => new[] { "MainCanvas/GameMenu/GameMenuContent/" + m, "MainCanvas/GameMenu/GameMenuContent/" + m + "/Selected" })))
        {
            // For example, "MainCanvas/asset_PlayButton:Button,Image" gives the path
            // "MainCanvas/asset_PlayButton" and the components "Button,Image". An entry with no
            // colon gets no components.
            string[] parts = line.Split(':');
            string path = parts[0];
            int slash = path.LastIndexOf('/');
            GameObject go = new GameObject(path.Substring(slash + 1));
            // The GameObject constructor has already made the object a root, and SetParent takes
            // it back out of the roots.
            if (slash >= 0) go.transform.SetParent(objects[path.Substring(0, slash)].transform, false);
            foreach (string type in parts.Length > 1 ? parts[1].Split(',') : new string[0])
            {
                // Any type other than ImageLoad and EventTrigger is looked up by name in the
                // UnityEngine.UI namespace of Text's assembly. A name that is not there gives a
                // null type.
                go.AddComponent(type == "ImageLoad" ? typeof(ImageLoad) : type == "EventTrigger" ? typeof(EventTrigger) : typeof(Text).Assembly.GetType("UnityEngine.UI." + type));
            }
            // Only roots have paths ending in "Prefab". A child of a prefab stays active itself
            // but is inactive in the hierarchy through its root, whereas Selected and Selection
            // objects are inactive wherever they sit.
            go.SetActive(!path.EndsWith("Prefab") && !Windows.Contains(go.name) && go.name != "Selected" && go.name != "Selection");
            // Keyed by full path, so that objects sharing a name, such as TextButton under two
            // prefabs, do not collide.
            objects[path] = go;
        }
        // Created after the scene, so it is the last root, and EngineLoop updates the scene's
        // behaviours before PatchScript.
        GameObject patcher = new GameObject("Patcher");
        script = patcher.AddComponent<PatchScript>();
        foreach (FieldInfo f in typeof(PatchScript).GetFields().Where(f => f.FieldType == typeof(GameObject)))
        {
            // Only public GameObject fields are filled. A field with no object of its name gets
            // null, and for a name used twice, FirstOrDefault takes whichever object it reaches
            // first.
            f.SetValue(script, objects.Values.FirstOrDefault(o => o.name == f.Name));
        }
        // Set by hand, because the loop above fills only fields of type GameObject.
        script.asset_ServerTitleText = objects["MainCanvas/asset_ServerTitle/ServerTitleText"].GetComponent<Text>();
        // These sprites carry nothing but a name.
        script.playButtonTexture = new Sprite { name = "play" };
        script.launchButtonTexture = new Sprite { name = "launch" };
        script.exitButtonTexture = new Sprite { name = "exit" };
        script.cancelButtonTexture = new Sprite { name = "cancel" };
        script.updateurl = updateurl;
        script.patchurl = patchurl;
        script.MainWinePath = "/wine/bin/wine";
        UnityEngine.Debug.logged = output.Add;
    }

    // One frame of the player loop; prints what changed on screen.
    public void Frame(double seconds)
    {
        EngineLoop.Frame(seconds);
        string now = Show();
        // Only lines that were absent from the previous snapshot are printed. When the status
        // changes, just the new status line appears, and a line that disappears prints nothing.
        // Except also drops repeats, so two identical lines print once.
        foreach (string line in now.Split('\n').Except(shown.Split('\n')).Where(l => l != "")) Print(line);
        shown = now;
    }

    void Print(string line)
    {
        Console.WriteLine("| " + line);
        output.Add(line);
    }

    // An object of the scene by path, such as GameScrollContent/1/TextButton: the first name is any object's.
    public GameObject Find(string path)
    {
        // Splits at the first slash only: "GameScrollContent/1/TextButton" gives
        // "GameScrollContent" and "1/TextButton".
        string[] parts = path.Split(new[] { '/' }, 2);
        // Looks for the first name anywhere in the tree. Objects active in the hierarchy sort
        // first, and the stable sort keeps tree order among equals, so an active scene object wins
        // over a same-named child of a prefab.
        GameObject first = EngineLoop.All().Where(g => g.name == parts[0]).OrderBy(g => !g.activeInHierarchy).FirstOrDefault();
        Transform t = parts.Length == 1 || first == null ? first?.transform : first.transform.Find(parts[1]);
        // Main catches this exception and prints its message.
        if (t == null) throw new ArgumentException("no object " + path);
        return t.gameObject;
    }

    public string Command(string line)
    {
        // Splits into at most three parts, so in "type CommandLineInput two words" the argument
        // keeps its space.
        string[] words = line.Trim().Split(new[] { ' ' }, 3);
        string arg = words.Length > 2 ? words[2] : "";
        switch (words[0])
        {
            case "call":
                // Finds public methods only. A method with no parameters gets no argument; any
                // other gets the argument as one string. An exception thrown inside the method
                // arrives wrapped, and Main unwraps it.
                MethodInfo m = typeof(PatchScript).GetMethod(words[1]);
                if (m == null) return "no method " + words[1];
                m.Invoke(script, m.GetParameters().Length == 0 ? null : new object[] { arg });
                return "";
            case "click":
                // Runs the onClick listeners directly, whether or not the button is active.
                Find(words[1]).GetComponent<Button>().onClick.Invoke();
                return "";
            case "enter":
            case "exit":
                EventTriggerType kind = words[0] == "enter" ? EventTriggerType.PointerEnter : EventTriggerType.PointerExit;
                // The matching entries are copied before the callbacks run, so a callback that
                // edits the trigger list does not break the loop.
                foreach (EventTrigger.Entry e in Find(words[1]).GetComponent<EventTrigger>().triggers.Where(e => e.eventID == kind).ToList()) e.callback.Invoke(new BaseEventData());
                return "";
            case "type":
                Find(words[1]).GetComponent<InputField>().text = arg;
                return "";
            case "toggle":
                Toggle toggle = Find(words[1]).GetComponent<Toggle>();
                // Flips the current state; the answer gives the new one.
                toggle.isOn = !toggle.isOn;
                return "toggle " + words[1] + ": " + (toggle.isOn ? "on" : "off");
            case "show":
                return Show();
            case "quit":
                // Only sets a flag: the commands typed in the same batch still run, and the loop
                // ends at its next check.
                Application.Quit();
                return "";
        }
        // Any other word, including an empty line, gets this help text.
        return "commands: call METHOD [ARG], click PATH, enter PATH, exit PATH, type PATH TEXT, toggle PATH, show, quit";
    }

    public string Text(string path) => Find(path).GetComponent<Text>().text;

    // The visible texts: status, server title, list items and open windows.
    public string Show()
    {
        List<string> lines = new List<string> { "status: " + Text("asset_MainStatus") + " | " + Text("asset_SubStatus") };
        // The title is shown only when its object is active in the hierarchy and its text is not
        // empty.
        if (Find("asset_ServerTitle").activeInHierarchy && Text("ServerTitleText") != "") lines.Add("server: " + Text("ServerTitleText"));
        Transform content = Find("GameScrollContent").transform;
        // Every child of GameScrollContent is a list entry and has to have ServerImage, TextButton
        // and Selected children, since none of these lookups is checked.
        for (int i = 0; i < content.childCount; i++)
        {
            Transform item = content.GetChild(i);
            Sprite icon = item.Find("ServerImage").GetComponent<Image>().sprite;
            // The icon size is the one that Texture2D.LoadImage read from the downloaded bytes,
            // such as "[icon 64x64]".
            lines.Add("list " + item.gameObject.name + ": " + item.Find("TextButton").GetComponent<Text>().text +
                (item.Find("Selected").gameObject.activeSelf ? " [selected]" : "") + (icon != null ? " [icon " + icon.texture.width + "x" + icon.texture.height + "]" : ""));
        }
        foreach (GameObject w in EngineLoop.All().Where(g => Windows.Contains(g.name) && g.activeInHierarchy).ToList())
        {
            // Gives one entry for each active object below the window that Describe reports, for
            // example "window OptionsWindow: OptionsWindowDevMode off, OptionsWindowWinePath
            // [/wine/bin/wine]".
            lines.Add("window " + w.name + ": " + string.Join(", ", Below(w.transform).Select(Describe).Where(d => d != null)));
        }
        return string.Join("\n", lines);
    }

    // The active objects below t, parents before children.
    static IEnumerable<GameObject> Below(Transform t)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            GameObject g = t.GetChild(i).gameObject;
            // An inactive child is skipped together with everything below it.
            if (!g.activeSelf) continue;
            yield return g;
            foreach (GameObject c in Below(g.transform)) yield return c;
        }
    }

    static string Describe(GameObject g)
    {
        // The first rule that matches wins. A Text whose text is empty falls through, so a bare
        // TextButton with no text gives null and is left out.
        if (g.GetComponent<Text>() != null && g.GetComponent<Text>().text != "") return g.name + " \"" + g.GetComponent<Text>().text + "\"";
        if (g.GetComponent<InputField>() != null) return g.name + " [" + g.GetComponent<InputField>().text + "]";
        if (g.GetComponent<Toggle>() != null) return g.name + (g.GetComponent<Toggle>().isOn ? " on" : " off");
        // Reports the parent, because the marker object itself has no text.
        if (g.name == "Selected" || g.name == "Selection") return g.transform.parent.gameObject.name + " selected";
        return null;
    }

    // Player UPDATEURL PATCHURL [--mac "OS text"]: runs until the launcher quits or `quit` is typed.
    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: Player UPDATEURL PATCHURL [--mac \"Mac OS X 10.15.7\"]");
            return 2;
        }
        // "--mac" counts only when its value follows it; with exactly three arguments, the flag is
        // ignored.
        Player player = new Player(args[0], args[1], args.Length > 3 && args[2] == "--mac" ? args[3] : null);
        ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
        // ReadLine blocks, so it runs on its own thread and frames keep going while nothing is
        // typed. Being a background thread, it does not keep the process alive after Main returns.
        new Thread(() => { for (string l; (l = Console.ReadLine()) != null;) typed.Enqueue(l); }) { IsBackground = true }.Start();
        Stopwatch watch = Stopwatch.StartNew();
        double last = 0;
        while (!EngineLoop.quitRequested)
        {
            double now = watch.Elapsed.TotalSeconds;
            player.Frame(now - last);
            last = now;
            // Every line typed since the previous frame is handled after that frame has run.
            while (typed.TryDequeue(out string line))
            {
                try
                {
                    string answer = player.Command(line);
                    if (answer != "") Console.WriteLine(answer);
                }
                catch (Exception e)
                {
                    // Unwraps the reflection wrapper from "call", so the method's own message is
                    // shown.
                    Console.WriteLine("command failed: " + (e.InnerException ?? e).Message);
                }
            }
            // Sleeps for whatever is left of the frame. At 60 frames a second that is 16 ms minus
            // the work done. The stub's default of -1 is raised to 1, giving about one frame a
            // second, and work that runs over budget gives no sleep at all.
            Thread.Sleep(Math.Max(0, (int)(1000.0 / Math.Max(1, Application.targetFrameRate) - (watch.Elapsed.TotalSeconds - now) * 1000)));
        }
        // Preferences are written only when the loop ends through a quit request.
        PlayerPrefs.Save();
        return 0;
    }
}
