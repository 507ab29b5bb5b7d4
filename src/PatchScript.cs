/*
 * Runs a Unity game launcher as a per-frame state machine. Update reads process_phase and
 * download_status on every frame and calls the handler for the current phase, while coroutines
 * start UnityWebRequest downloads that those handlers poll on later frames. One pass of the cycle
 * goes through these steps in order: detect the game folder (DetectGameClient), fetch the update
 * XML (which can trigger a self-update and supplies the allowed manifest hosts), download and
 * parse the selected game manifest, build the launcher rows, hash local files against the manifest
 * MD5s with help from an on-disk hash cache, then download each mismatched file from one of its
 * mirrors. Settings live in PlayerPrefs and in XML files under Application.persistentDataPath, and
 * the hash cache and manifest copy use separate keys and files when betaFlag is set. Launching a
 * game writes a shell script, edits a plist or starts the executable directly, depending on the
 * platform and the detected client type.
 */
using Ionic.Zip;

using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Xml;
using System.Text.RegularExpressions;
using System.Threading;
using System.Text;
using System;
using UnityEngine.EventSystems;

public class PatchScript : MonoBehaviour {

	/// <summary>
	/// Hasher reused by Md5Sum for every downloaded buffer. ProcessManifest and CalculateMD5 create
	/// their own local MD5 instances instead of using this one.
	/// </summary>
	MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

    /// <summary>
    /// MD5 of the current manifest as last processed. ManifestProcess compares it with the hash of
    /// the fresh download to decide whether files must be rescanned. SetCache writes it for
    /// manifest_default and GetCache reads it back. Setting it to an empty string, as the rescan
    /// paths do, forces the next pass to scan every file.
    /// </summary>
    private string manifest_md5 = "";
    string currentAppNameNew = "";

    /// <summary>
    /// Base names of the launcher build. Start appends .exe or .app per platform and uses
    /// betaAppName when betaFlag is set. SelfUpdateComplete moves files with these names, and on
    /// Linux also the matching _Data folder.
    /// </summary>
    public string appName = "Island Rum";
    public string betaAppName = "Island Rum Beta";
    public GameObject FileBrowserPrefab;
	Vector2 scrollPosition = Vector2.zero;
	Vector2 manifest_scrollPosition = Vector2.zero;
	/// <summary>
	/// Fallback manifest URL and title. They are used whenever no default manifest is stored, and
	/// ManifestLoad also adds them to the saved list in that case. SelfUpdateManifest shows no
	/// error dialog while the current manifest is still this fallback.
	/// </summary>
	public string patchurl = "https://patch.savecoh.com/manifest.xml";
    public string patchname = "City of Heroes Homecoming";
	/// <summary>
	/// Update XML fetched by UpdateLoad in phase 1. It describes launcher builds per platform, the
	/// list of allowed manifest hosts and, on macOS, the client package.
	/// </summary>
	public string updateurl = "https://updates.example/update.xml";
    public string current_download_url = "https://updates.example/";
    /// <summary>
    /// Filled from the first &lt;forum&gt; element of the manifest. The "forum" menu entry opens it
    /// only when it is non-empty.
    /// </summary>
    private string forums_url = "";
    /// <summary>
    /// Status lines that Update copies to the main and sub status labels on every frame. smallText
    /// is shown only while showSmallText is 1, and a percentage is appended to it while
    /// download_status is 1.
    /// </summary>
    private string bigText = "Island Rum";
    private string smallText = "";
    /// <summary>
    /// Id of the &lt;launcher&gt; element to read from the update XML. Update_Process chooses it
    /// from the platform, the macOS version band and betaFlag.
    /// </summary>
    private string selfupdatetype = "";
    /// <summary>
    /// File-name part of the URL currently being downloaded. The install and self-update handlers
    /// use it to name the zip they save.
    /// </summary>
    private string downloadName = "";

    public GameObject MainCanvas = null;

    public GameObject MainBar;
    public GameObject SplitBar;

    /// <summary>
    /// Update shows the single bar outside patch mode. During patch downloads it shows the two bars
    /// instead: the first tracks the current file and the second tracks how many queued files have
    /// been reached.
    /// </summary>
    public GameObject ProgressBarSingle = null;
    public GameObject ProgressBarDouble1 = null;
    public GameObject ProgressBarDouble2 = null;

    public string movie_display_url = "";
    public string movie_click_url = "";
    public GameObject movie_clickable = null;

    private string infoPlistPath = "";

    /// <summary>
    /// Expected hashes for the download in flight: currentMD5 for the patch file (set by
    /// PatchRunPhase before each request), currentMD5_self for the launcher build and
    /// currentMD5_mac for the macOS client package. A download is accepted only when its Md5Sum
    /// equals the matching value and neither string is empty.
    /// </summary>
    private string currentMD5 = "";
    private string currentMD5_self = "";
    private string currentMD5_mac = "";
    private string currentMD5_opt = "";
    /// <summary>
    /// Manifest-relative name of the patch file being fetched. PatchDownloadPhase joins it to
    /// cohPath when saving.
    /// </summary>
    private string currentSaveName = "";
    /// <summary>
    /// Icon loaders for launcher rows, added by ManifestProcess. Update calls Update() on each
    /// loader whose complete flag is not yet set.
    /// </summary>
    public List<ImageLoad> image_load = new List<ImageLoad>();

    /// <summary>
    /// Scratch paths used by SelfUpdateComplete when it moves the running app, and on Linux its
    /// data folder, into the "old" holding folder.
    /// </summary>
    private string moveTo = "";
    private string moveDataTo = "";
    private string moveDataFrom = "";
    private string junkpath = "";
    private string thisMD5 = "";
    private string extractPath = "";
    private string originalTemp = "";
    private string newOriginalPath = "";
    private string newCohPath = "";
    private string oldCohPath = "";
    private string temp = "";
    private string saveFileName;
    private string newMacClientName = "";
    private string manifestURLResult = "";
    public string manifest_name = "";
    private string manifestURLResult_old = "";
    /// <summary>
    /// Params taken from &lt;optional_config&gt;. They are appended to launch and demo command
    /// lines when the optional content preference is "yes".
    /// </summary>
    private string optionalStartupString = "";
    FileStream stream;
    private string extractDir = "";
    private string zipFileName = "";
    /// <summary>
    /// Result flag shared by the install and self-update handlers for their save-and-extract step.
    /// Each handler resets it before it extracts.
    /// </summary>
    private bool success = false;
    private string save_movie = "";
    private string save_music = "";

    private float button_alpha = 1f;
    private int drawDepth = -1000;
    private int fadeDir = -1;
    private float fadeSpeed = 0.3f;
    private float old_alpha = 1f;

    /// <summary>
    /// Switches the build to its beta identity: the beta app name, the beta PlayerPrefs keys and
    /// cache file, the beta launcher id in the update XML and the "_beta" User-Agent suffix.
    /// </summary>
    public bool betaFlag = false;
    /// <summary>
    /// When set, Update_Process skips the self-update version comparison and moves straight to
    /// phase 2.
    /// </summary>
    public bool NoPatch = false;
    /// <summary>
    /// Location of the Wine executable relative to originalPath. If the winePath preference names
    /// an existing file, it is used instead.
    /// </summary>
    public string MainWinePath = "";

    private bool showFileSelect;
    public GameObject DefaultBrowserImage;
    public Texture2D menuArrowTexture;
    public Texture2D backgroundTexture;

    /// <summary>
    /// Download queue built by ProcessManifest. All three tables are keyed 0..n-1 in the same order
    /// and hold the relative file name, that file's Hashtable of mirror URLs, and the expected MD5.
    /// patchurls is the working copy of one file's mirrors, which Patch_Download consumes.
    /// </summary>
    System.Collections.Hashtable patch_name;
    System.Collections.Hashtable patch_url;
    System.Collections.Hashtable patch_md5;
    System.Collections.Hashtable patchurls;

    /// <summary>
    /// patch_download_mode is true from the end of ProcessManifest until patching finishes; it
    /// selects the split progress bars and gates PatchRunPhase. patch_download_number indexes the
    /// queue. total_downloaded counts files actually written, and PatchRunPhase compares it with
    /// the queue size at the end.
    /// </summary>
    bool patch_download_mode = false;
    int patch_download_number = 0;
    int total_downloaded = 0;

    /// <summary>
    /// Set when phase 3 starts a manifest load and cleared when processing ends or stops. Phase 3
    /// starts a new load only while it is false, and the timed rescan and the menu rescan do
    /// nothing while it is true.
    /// </summary>
    bool process_in_progress = false;
    /// <summary>
    /// Name attribute of the matching &lt;launcher&gt; element. SelfUpdateComplete treats it as the
    /// name of the extracted app that it moves into place and relaunches.
    /// </summary>
    string downloadFilename;

    public string currentAppName_Win;
    public string currentAppName_Mac;
    public string currentAppName_Lin;
    public string currentAppName;

    /// <summary>
    /// Request for the update XML. SelfUpdateManifest polls it in phase 1, and UpdateLoadCancel
    /// sets it to null when the 15-second timeout fires.
    /// </summary>
    UnityWebRequest update_load;

    public GameObject OptionsWindow;
	public GameObject OptionsWindowClose;
	public GameObject OptionsWindowDevMode;
	public GameObject OptionsWindowCloseAfter;
	public GameObject OptionsWindowOptional;
	public GameObject OptionsWindowWinePath;
	public GameObject OptionsWindowLogLaunchError;
	public GameObject OptionsWindowInstallPath;
	public GameObject OptionsWindowDefaultPath;

	public GameObject ErrorWindow;
	public GameObject ErrorWindowText;
	public GameObject ErrorWindowOK;

	public GameObject GameClientErrorWindow;
    public GameObject GameClientErrorText;
    public GameObject GameClientErrorDownload;
    public GameObject GameClientErrorCancel;

    public GameObject CommandLineWindow;
	public GameObject CommandLineTitle;
	public GameObject CommandLineSave;
	public GameObject CommandLineClose;
	public GameObject CommandLineInput;

    public GameObject GameMenu;
    public GameObject GameMenuButton;
	public GameObject GameMenuScroll;
	public GameObject GameMenuContent;
	public GameObject GameMenuPrefab;

	public GameObject ManifestMenu;
	public GameObject ManifestMenuButton;
	public GameObject ManifestMenuScroll;
	public GameObject ManifestMenuContent;
	public GameObject ManifestMenuPrefab;

	public GameObject ManifestWindow;
	public GameObject ManifestWindowPrefab;
	public GameObject ManifestWindowContent;
	public GameObject ManifestWindowName;
	public GameObject ManifestWindowURL;
	public GameObject ManifestWindowClose;
	public GameObject ManifestWindowAdd;

	public GameObject GameScroll;
	public GameObject GameScrollBar;
	public GameObject GameScrollContent;
	public GameObject GameScrollPrefab;
	public GameObject GameScrollScanning;

    public GameObject asset_MainMenuButton;
    public GameObject asset_ManifestMenuButton; 
    public GameObject asset_PlayButton;
	public GameObject asset_BuildBumber;
	public GameObject asset_MainStatus;
	public GameObject asset_SubStatus;
	public GameObject asset_ServerTitle;
	public Text asset_ServerTitleText;
	
	public Sprite playButtonTexture;
	public Sprite launchButtonTexture;
	public Sprite exitButtonTexture;
    public Sprite cancelButtonTexture;
    /// <summary>
    /// Play button mode: 0 launches the selected row, 1 cancels the running process, 2 quits, and 3
    /// is the launching state that ResetPlay clears after 10 seconds. Update maps each mode to a
    /// sprite, and PlayClicked branches on the same values.
    /// </summary>
    public int playButtonType = 0;
    public Sprite currentPlayButton;

    public Texture progressBarEmpty;
	public Texture progressBarIdle;
	public Texture progressBarFull;
	public Texture menuButtonTexture;
    public Texture manifestButtonTexture;
    public Texture trashTexture;

	public GUIStyle menuButtonStyle;
	public GUIStyle menuButtonStyle_nobg;
	public GUIStyle bigButtonStyle;
	public GUIStyle patcherBigTextStyle;
	public GUIStyle patcherMediumTextStyle;
	public GUIStyle patcherScrollviewTextStyle;
	public GUIStyle patcherScrollviewSelectedTextStyle;
	public GUIStyle patcherSmallTextStyle;
	public GUIStyle patcherButtonTextStyle;
	public GUIStyle errorDialogStyle;
	public GUIStyle windowGUIStyle;
	public GUIStyle manifestButtonStyle;
	public GUIStyle manifestSelectedButtonStyle;
    public GUIStyle fileSelectorTextStyle;
    public GUIStyle fileSelectorTextSelected;
    

    /// <summary>
    /// originalPath is the game folder kept in PlayerPrefs. cohPath is the folder that manifest
    /// file names resolve against. DetectGameClient leaves both equal and ending in a slash. The
    /// "wineskin" and "cider" launch branches then point cohPath inside the app bundle.
    /// </summary>
    private string originalPath = "";
	private string cohPath = "";

	/// <summary>
	/// Attributes of the matching &lt;launcher&gt; element plus its mirror table, filled by
	/// Update_Process.
	/// </summary>
	private Hashtable selfupdate;

    /// <summary>
    /// Hosts from which saved manifests may be loaded. Update_Process fills it from the update XML
    /// and stores a newline-joined copy in PlayerPrefs, and Update_Fail_Process rebuilds it from
    /// that copy. GetManifestHistory reads it without a null check, so one of those two methods
    /// must run first.
    /// </summary>
    List<string> manifest_verification;

    /// <summary>
    /// Files to check, keyed from 0. Each entry is a Hashtable with name, md5 and urls.
    /// ManifestProcess builds the table and ProcessManifest walks it; fileupdate is the entry
    /// currently being built or scanned.
    /// </summary>
    Hashtable  update_files;
	private Hashtable fileupdate;
	/// <summary>
	/// True when the manifest request failed and the XML previously saved with SetXMLCache is
	/// parsed instead.
	/// </summary>
	private bool cached_manifest = false;
	/// <summary>
	/// Fraction from 0 to 1 for the main bar or the per-file bar. Update snaps values above 0.99 to
	/// 1. process_progress is the share of queued files reached, counting the file in progress.
	/// </summary>
	private float progress = 0f;
	private float process_progress = 0f;
	private int showSmallText = 0;
	private int GUIcomplete = 0;
    private string backdrop_movie_url = "";
    private string backdrop_music_url = "";

    UnityWebRequest manifest_load;
	protected string m_textPath;
	protected Texture2D m_directoryImage, m_fileImage;
	private int fileBrowserOpen = 0;
	private int fileSelectStyle = 0;

    /// <summary>
    /// Single request shared by patch, self-update and client downloads. Each polling handler is
    /// gated on a different process_phase, so only the handler for the active phase reads it.
    /// </summary>
    UnityWebRequest downloading_file;
	/// <summary>
	/// Set to 1 by a download coroutine before it yields and back to 0 when a download ends or
	/// fails. Update combines it with process_phase to choose between starting work (0) and polling
	/// the request (1).
	/// </summary>
	int download_done = 0;
	int download_status = 0;
    /// <summary>
    /// Main state read by Update. 0 detects the client and starts the update check; 1 waits for the
    /// update XML and any self-update; 2 detects the client again and moves to 3; 3 loads and
    /// processes the manifest; 4 downloads and installs the macOS client; 5 walks the patch queue;
    /// 6 is idle, ready or stopped. A reset to 3 reruns only the manifest step, while a reset to 0
    /// repeats the whole cycle.
    /// </summary>
    int process_phase = 0;
    bool mac_install = false;
    bool new_install = false;
    public GUIStyle scrollstyle;

    private int launch_order = 0;
    
    /// <summary>
    /// Per-row launcher data from &lt;launch&gt; elements, keyed by display slot after the order
    /// attribute is applied. The dev_ tables hold &lt;devlaunch&gt; rows, which are shown after the
    /// regular rows, so a row index at or above launch_name.Count means dev slot (index -
    /// launch_name.Count).
    /// </summary>
    Hashtable launch_items;
	Hashtable launch_exec;
	Hashtable launch_arch;
	Hashtable launch_params;
	Hashtable launch_name;
	Hashtable launch_icon;
	Hashtable launch_website;
	Hashtable launch_motd;

    Hashtable dev_launch_items;
	Hashtable dev_launch_exec;
	Hashtable dev_launch_arch;
	Hashtable dev_launch_params;
	Hashtable dev_launch_name;
	Hashtable dev_launch_icon;
	Hashtable dev_launch_website;
	Hashtable dev_launch_motd;
    
    /// <summary>
    /// Index of the selected row in the combined regular-then-dev list. PlayClicked,
    /// PlayClickedInterrupt and LoadDemoFile read it.
    /// </summary>
    int scrollSelected = 0;
	string scrollNameSelected = "";
    string commandNameSelected = "";

	bool commandlineMenuVisible;
	Vector2 commandlineMenuStart;
	string commandLineResult;
	Rect currentCommandlineMenu;

	/// <summary>
	/// When true, closing the error window quits the application. This applies to the OK button and
	/// to the automatic close 10 seconds after ErrorWindowOpen.
	/// </summary>
	bool errorDialogFail = false;

	Rect installDialogRect;

	Rect mainMenuRect;
	Rect manifestMenuRect;

	string manifestNameResult = "";
	bool manifestWindowVisible = false;
	Rect manifestWindowRect;
	bool commandLineFetched = false;

	bool demoFileSelect = false;

	Rect optionsWindowRect;

	/// <summary>
	/// Hash cache keyed by manifest URL. Each value maps a relative file name to a Hashtable with
	/// name and md5. manifest_cache_md5 holds the manifest MD5 recorded for each URL.
	/// </summary>
	Hashtable manifest_cache;
    Hashtable manifest_cache_md5;

    /// <summary>
    /// Saved manifests keyed 0..n-1 in display order, each a Hashtable with id, name and url.
    /// manifest_selected is the position of the default entry.
    /// </summary>
    Hashtable manifest_list;
    public int manifest_selected = 0;

	public GUISkin MainUISkin;
	public GUIStyle manifestTextStyle;

    Rect messageRect;
	public GUIStyle message_style;
	Thread MD5_thread;
    public AudioClip click_fx;

    public Texture2D upArrow;
    public Texture2D downArrow;

    /// <summary>
    /// Set by edits in the manifest window. ManifestClose then restarts the manifest step so the
    /// change takes effect.
    /// </summary>
    bool manifestListChanged = false;
    
    /// <summary>
    /// URL of the manifest in use. The hash cache, the saved default and the highlighted manifest
    /// row all key on this value.
    /// </summary>
    public string manifest_default = "";
    public string manifest_default_name = "";
    string hashString = "";
    /// <summary>
    /// Empty when no client was detected; otherwise "wine", "wineskin" or "cider" on macOS. It
    /// selects the launch method and the architecture filter for launcher rows.
    /// </summary>
    string game_client_type = "";
    string displaySmallText = "";

    /// <summary>
    /// Cleared on macOS above 10.14. Together with arch_supported it greys out launcher rows and
    /// makes PlayClickedInterrupt refuse them.
    /// </summary>
    private bool arch_allowed = true;
    private bool dev_arch_allowed = true;
    BinaryWriter writer = null;
    bool exceptionOccurred = false;

    Vector2 manifest_size = Vector2.zero;

    public GameObject BGPlane;

    bool path_correction = false;
    bool ManifestAddOn = false;
    bool update_in_progress = false;
    bool InstallComplete = false;
    int InstallAttempts = 0;

    public GameObject Window64Bit;
    /// <summary>
    /// Becomes true once any &lt;launch&gt; element carries an architecture attribute.
    /// dev_arch_supported starts from that value and also turns true for &lt;devlaunch&gt;
    /// elements.
    /// </summary>
    bool arch_supported = false;
    bool dev_arch_supported = false;

    /// <summary>
    /// Mirror tables keyed by number: macurls for the client package, selfurls for the launcher
    /// build and fileurls for the file entry being built or scanned.
    /// </summary>
    Hashtable macupdate;
    Hashtable macurls;
    Hashtable selfurls;
    Hashtable fileurls;

    /// <summary>
    /// Set to "wine" by Update_Process on macOS. Update uses it in phase 4 to choose
    /// WineInstallProcess over WineskinInstallProcess.
    /// </summary>
    string client_download_type;

    /// <summary>
    /// Reads the macOS version from SystemInfo.operatingSystem by keeping only digits and dots and
    /// parsing the first two dot-separated parts. For example, "Mac OS X 10.15.7" becomes "10.15.7"
    /// and then 10.15f. Returns 0 on every other platform.
    /// </summary>
    public float mac_version()
    {
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            string v = SystemInfo.operatingSystem;
            string vtext = "";

            char[] c = v.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                if (Char.IsDigit(c[i]) || c[i] == '.')
                {
                    vtext = vtext + c[i].ToString();
                }
            }

            string[] parts = vtext.Split(".".ToCharArray());
            float vers = 0;

            float.TryParse(parts[0] + "." + parts[1], out vers);
            return vers;
        }
        else
        {
            return 0; 
        }
    }
        
    public void MovieClickURLClick()
    {
        Application.OpenURL(movie_click_url);
    }

    /// <summary>
    /// Rebuilds manifest_list with consecutive keys and leaves out position item, so later entries
    /// shift down by one. Deleting 1 from keys 0,1,2 leaves the old 0 and 2 under keys 0 and 1.
    /// SetManifestHistory then saves and re-reads the list.
    /// </summary>
    private void DeleteManifest(int item)
    {
        Hashtable newlist = manifest_list;
        manifest_list = new Hashtable();
        int x = 0;
        for (int i = 0; i < newlist.Count; i++)
        {
            Hashtable h = new Hashtable();
            h = newlist[i] as Hashtable;
            if (i != item)
            {
                manifest_list.Add(x, h);
                x++;
            }
        }

        manifestListChanged = true;

        SetManifestHistory();
    }

    /// <summary>
    /// Swaps the entries at two positions. Callers pass item-1 or item+1, and ManifestOpen shows an
    /// arrow only when that neighbour exists.
    /// </summary>
    private void MoveManifest(int item, int newloc)
    {
        Hashtable h = manifest_list[item] as Hashtable;
        Hashtable x = manifest_list[newloc] as Hashtable;

        manifest_list[item] = x;
        manifest_list[newloc] = h;
        manifestListChanged = true;
        SetManifestHistory();
    }

    /// <summary>
    /// Appends a manifest at the end after dropping any entry with the same URL (compared
    /// case-insensitively). When title is empty, the dropped entry's name is reused. Example: with
    /// [A, B], re-adding B's URL with title "" gives [A, B'], where B' keeps B's old name. The new
    /// id equals its position, and the list is saved and reloaded.
    /// </summary>
    private void AddManifest(string title, string url)
    {
        Hashtable newlist = manifest_list;
        string cachedTitle = "";
        manifest_list = new Hashtable();

        int x = 0;
        
        for (int i = 0; i < newlist.Count; i++)
        {
            Hashtable h = new Hashtable();
            h = newlist[i] as Hashtable;

            if (h["url"].ToString().ToLower() != url.ToString().ToLower())
            {
                manifestListChanged = true;
                manifest_list.Add(x, h);
                x++;
            }
            else
            {
                cachedTitle = h["name"].ToString();
            }
        }

        Hashtable n = new Hashtable();

        UnityEngine.Debug.Log("Adding Manifest Item");
        n.Add("id", x);

        if (title == "")
        {
            n.Add("name", cachedTitle);
        }
        else
        {
            n.Add("name", title);
        }

        n.Add("url", url);
        manifest_list.Add(x, n);

        SetManifestHistory();
    }

    /// <summary>
    /// Loads manifest_list from the manifests XML under persistentDataPath, after moving any legacy
    /// copy from the "manifests" PlayerPrefs key into that file. Entries whose lowercased URL host
    /// is not in manifest_verification are left out. manifest_default and its name come from the
    /// entry at the saved default position, with patchurl as the fallback.
    /// </summary>
    private void GetManifestHistory()
    {
        manifest_list = new Hashtable();

        string xml = "";

        string manifestsa = UnityEngine.Application.persistentDataPath;
        string manifestsb = System.IO.Path.DirectorySeparatorChar.ToString();
        string manifests = manifestsa +manifestsb +"islandrum_manifests.xml";

        xml = PlayerPrefs.GetString("manifests");
        // A non-empty legacy value overwrites the file. The key is deleted only after the write
        // succeeds, so a failed write is tried again on the next call.
        if (xml.Length > 0)
        {
            try
            {
                StreamWriter writerx = new StreamWriter(manifests);
                writerx.Write(xml);
                writerx.Close();
                PlayerPrefs.DeleteKey("manifests");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("Error Writing Manifest List");
                ErrorWindowOpen("Error Writing Manifest List");
            }
        }
        if (File.Exists(manifests))
        {
            StreamReader reader = new StreamReader(manifests);
            xml = reader.ReadToEnd();
            reader.Close();
            reader = null;
        }
        manifests = null;
        // With no file and no legacy value, the list stays empty and manifest_default keeps
        // whatever value it already had.
        if (xml != "")
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);

            // Assumes a <default> element. Its text is the position of the default manifest among
            // the <manifest> elements in the file.
            XmlNodeList rootNode = xmlDoc.GetElementsByTagName("default");
            manifest_selected = int.Parse(rootNode[0].InnerText.ToString());

            rootNode = xmlDoc.GetElementsByTagName("manifest");

            for (int i = 0; i < rootNode.Count; i++)
            {
                Hashtable m = new Hashtable();
                string manifest_name = rootNode[i].Attributes["name"].Value;
                m.Add("id", rootNode[i].Attributes["id"].Value);
                m.Add("name", rootNode[i].Attributes["name"].Value);
                string manifest_url = rootNode[i].Attributes["url"].Value;

                bool validmanifest = true;

                m.Add("url", manifest_url);

                // Only Uri.Host of the lowercased URL is compared, so a verification entry matches
                // only when it equals that bare host name exactly.
                Uri manifestUri = new Uri(manifest_url.ToLower());

                string manifestHost = manifestUri.Host;
                if (!manifest_verification.Contains(manifestHost))
                {
                    validmanifest = false;
                }
                manifestHost = null;
                manifest_url = null;
                if (validmanifest)
                {
                    manifest_list.Add(manifest_list.Count, m);
                }

                // Tracks the widest manifest name at 10 units per character, with a height of 50
                // per entry, and keeps only the largest width seen.
                Vector2 this_size = Vector2.zero;
                this_size.x = (manifest_name.Length) * 10;
                this_size.y = 50 * rootNode.Count;
                if (this_size.x > manifest_size.x)
                {
                    manifest_size = this_size;
                }

                if (manifest_selected == i)
                {
                    manifest_default = rootNode[i].Attributes["url"].Value;
                    manifest_default_name = rootNode[i].Attributes["name"].Value;
                }
            }
            if (manifest_default == "" || manifest_default == null)
            {
                manifest_default = patchurl;
                manifest_default_name = patchname;
            }
        }
    }

    /// <summary>
    /// Writes manifest_list back as XML, with escaped name and url attributes and each id equal to
    /// its position. The position whose URL equals manifest_default is recorded as the default. It
    /// then re-reads the file through GetManifestHistory so manifest_list and the default go
    /// through the host filter again.
    /// </summary>
    private void SetManifestHistory()
    {
        string xml = "";


        string manifests = "";

        string manifestsa = UnityEngine.Application.persistentDataPath;
        string manifestsb = System.IO.Path.DirectorySeparatorChar.ToString();
        manifests = manifestsa +manifestsb +"islandrum_manifests.xml";

        // Same legacy move as in GetManifestHistory, so a value still held in PlayerPrefs reaches
        // the file before it is overwritten below.
        xml = PlayerPrefs.GetString("manifests");
        if (xml.Length > 0)
        {
            try
            {
                StreamWriter writerx = new StreamWriter(manifests);
                writerx.Write(xml);
                writerx.Close();
                PlayerPrefs.DeleteKey("manifests");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("Error Writing Manifest List");
                ErrorWindowOpen("Error Writing Manifest List");
            }
        }

        xml = "<?xml version=\"1.0\" ?>\n";
        xml = xml + "<manifest_list>\n";

        for (int i = 0; i < manifest_list.Count; i++)
        {
            Hashtable h = new Hashtable();
            h = manifest_list[i] as Hashtable;
            xml = xml + "\t<manifest id=\"" + i.ToString() + "\" name=\"" + System.Security.SecurityElement.Escape(h["name"].ToString()) + "\" url=\"" + System.Security.SecurityElement.Escape(h["url"].ToString()) + "\"></manifest>\n";
            // Finding the current manifest also deletes last_selected_launcher, so ManifestProcess
            // falls back to the first row the next time it builds the list.
            if (h["url"].ToString() == manifest_default)
            {
                manifest_selected = i;
                PlayerPrefs.DeleteKey("last_selected_launcher");
            }
        }

        xml = xml + "\t<default>" + manifest_selected.ToString() + "</default>\n";
        xml = xml + "</manifest_list>\n";

        try
        {
            StreamWriter writerx = new StreamWriter(manifests);
            writerx.Write(xml);
            writerx.Close();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Error Writing Manifest List");
            ErrorWindowOpen("Error Writing Manifest List");
        }
        manifests = null;
        GetManifestHistory();
    }

    /// <summary>
    /// Returns the saved extra command line for a launcher title, or "" when there is none. A
    /// legacy islandrum_commandline.xml in cohPath is first moved into persistentDataPath and then
    /// deleted. When several &lt;commandline&gt; elements share a title, the last one wins; an
    /// element without a title reuses the previous element's title.
    /// </summary>
    private string GetCommandLine(string item)
    {
        string commandlines = cohPath +"/islandrum_commandline.xml";

        string commandlinesdata = "";
        string commandlinesdataplace = UnityEngine.Application.persistentDataPath;
        string commandlinesdatasep = System.IO.Path.DirectorySeparatorChar.ToString();
        commandlinesdata = commandlinesdataplace +commandlinesdatasep +"islandrum_commandline.xml";

        if (File.Exists(commandlines))
        {
            StreamReader reader = new StreamReader(commandlines);
            string xmltext = reader.ReadToEnd();
            reader.Close();

            if (xmltext.Length > 0)
            {
                try
                {
                    StreamWriter writerx = new StreamWriter(commandlinesdata);
                    writerx.Write(xmltext);
                    writerx.Close();
                    File.Delete(commandlines);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.Log("Error Writing Commandline List");
                    ErrorWindowOpen("Error Writing Commandline List");
                }
            }
        }
        string cached = "";

        if (File.Exists(commandlinesdata))
        {
            StreamReader reader = new StreamReader(commandlinesdata);
            string xmltext = reader.ReadToEnd();
            reader.Close();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmltext);
            XmlNodeList rootNode = xmlDoc.GetElementsByTagName("commandline");

            string scommand = "";
            for (int i = 0; i < rootNode.Count; i++)
            {
                if (rootNode[i].Attributes["title"] != null)
                {
                    scommand = rootNode[i].Attributes["title"].Value;
                }
                UnityEngine.Debug.Log("Item ID: " + scommand);
                UnityEngine.Debug.Log("Item: " + item);
                if (scommand == item)
                {
                    cached = rootNode[i].Attributes["command"].Value;
                    UnityEngine.Debug.Log("Cmd: " + cached);
                }
            }
        }
        commandlinesdata = null;
        return cached;
    }

    /// <summary>
    /// Rewrites the command-line XML: command replaces the stored value for item, other entries are
    /// kept, and item is appended when it was not present. An entry is written only when item and
    /// its command are both non-empty, so saving "" for a title removes that title's line and
    /// leaves the others.
    /// </summary>
    private void SetCommandLine(string item, string command)
    {
        string commandlines = cohPath + "/islandrum_commandline.xml";
        string commandlinesa = UnityEngine.Application.persistentDataPath;
        string commandlinesb = System.IO.Path.DirectorySeparatorChar.ToString();
        string commandlinesdata = commandlinesa +commandlinesb +"islandrum_commandline.xml";

        if (File.Exists(commandlines))
        {
            StreamReader reader = new StreamReader(commandlines);
            string xmltext = reader.ReadToEnd();
            reader.Close();

            if (xmltext.Length > 0)
            {
                try
                {
                    StreamWriter writerx = new StreamWriter(commandlinesdata);
                    writerx.Write(xmltext);
                    writerx.Close();
                    File.Delete(commandlines);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.Log("Error Writing Commandline List");
                    ErrorWindowOpen("Error Writing Commandline List");
                }
            }
        }
        bool found = false;
        string xml = "<?xml version=\"1.0\" ?>\n";
        xml = xml + "<commandline_list>\n";

        // With no existing file, the list starts fresh and holds only this item, provided both
        // strings are non-empty.
        if (File.Exists(commandlinesdata))
        {
            StreamReader reader = new StreamReader(commandlinesdata);
            string xmltext = reader.ReadToEnd();
            reader.Close();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmltext);

            XmlNodeList rootNode = xmlDoc.GetElementsByTagName("commandline");

            string scommand = "";
            string photocommand = "";
            for (int i = 0; i < rootNode.Count; i++)
            {
                if (rootNode[i].Attributes["title"] != null)
                {
                    scommand = rootNode[i].Attributes["title"].Value;
                }
                if (scommand == item)
                {
                    found = true;
                    photocommand = command;
                }
                else
                {
                    photocommand = rootNode[i].Attributes["command"].Value;
                }

                if (item != "" && photocommand != "")
                {
                    xml = xml + "\t<commandline title=\"" + System.Security.SecurityElement.Escape(scommand) + "\" command=\"" + System.Security.SecurityElement.Escape(photocommand) + "\"></commandline>\n";
                }
            }

            if ((!found) && (item != "" && command != ""))
            {
                xml = xml + "\t<commandline title=\"" + System.Security.SecurityElement.Escape(item) + "\" command=\"" + System.Security.SecurityElement.Escape(command) + "\"></commandline>\n";
            }
        }
        else
        {
            if (item != "" && command != "")
            {
                xml = xml + "\t<commandline title=\"" + System.Security.SecurityElement.Escape(item) + "\" command=\"" + System.Security.SecurityElement.Escape(command) + "\"></commandline>\n";
            }
        }
        xml = xml + "</commandline_list>\n";

        try
        {
            StreamWriter writerx = new StreamWriter(commandlinesdata);
            writerx.Write(xml);
            writerx.Close();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Error Writing Commandline Cache");
            ErrorWindowOpen("Error Writing Commandline Cache");
        }
    }

    /// <summary>
    /// Selects a row. Indexes below launch_name.Count are regular launchers; higher ones are dev
    /// launchers offset by that count. Rows are named by their index, so the loop shows the
    /// "Selected" child only on the matching row. The index is stored in PlayerPrefs for
    /// ManifestProcess to restore later.
    /// </summary>
    private void LauncherClick(string type, int item)
	{
		scrollSelected = item;
		if (item < launch_name.Count)
		{
			scrollNameSelected = launch_name[scrollSelected].ToString();
        }
		else
		{
			scrollNameSelected = dev_launch_name[scrollSelected - launch_name.Count].ToString();
        }

		for (int i = 0; i < GameScrollContent.transform.childCount; i++)
		{
			if (GameScrollContent.transform.GetChild(i).gameObject.name == item.ToString())
			{
				GameScrollContent.transform.GetChild(i).Find("Selected").gameObject.SetActive(true);
			}
			else
			{
				GameScrollContent.transform.GetChild(i).Find("Selected").gameObject.SetActive(false);
            }
        }
		PlayerPrefs.SetString("last_selected_launcher", item.ToString());
	}

	/// <summary>
	/// Opens the command-line editor filled from GetCommandLine. commandNameSelected keeps the
	/// label so that CommandLineSaveWindow saves under the same title.
	/// </summary>
	private void CommandClick(string type, string label, int item)
	{
        UnityEngine.Debug.Log("CommandClick: " + type + " " + label + " " + item.ToString());
        scrollSelected = item;
		commandNameSelected = label;
		CommandLineInput.GetComponent<InputField>().text = GetCommandLine(label);
		CommandLineWindow.SetActive(true);
	}

	public void CommandLineSaveWindow()
	{
		SetCommandLine(commandNameSelected, CommandLineInput.GetComponent<InputField>().text);
		CommandLineWindow.SetActive(false);
	}

	public void CommandLineCloseWindow()
	{
		CommandLineWindow.SetActive(false);
	}


    /// <summary>
    /// Returns one file's cache entry under one manifest URL. When the manifest or the file is
    /// missing it returns an empty Hashtable, not null, so callers test entry["name"].
    /// </summary>
    Hashtable GetCacheItem(string filename, string manifest)
    {
        Hashtable cached = new Hashtable();

        cached = manifest_cache[manifest] as Hashtable;

        Hashtable retfo = new Hashtable();

        if (cached != null && cached[filename] != null)
        {
            retfo = cached[filename] as Hashtable;
        }

        return retfo;
    }

    /// <summary>
    /// Stores or replaces a file's hash under a manifest URL in memory only; SetCache must run to
    /// write it to disk. The per-manifest table is created the first time it is needed.
    /// </summary>
    void SetCacheItem(string filename, string filemd5, string manifest)
    {
        Hashtable existing = GetCacheItem(filename, manifest);

        Hashtable cacheManifest = new Hashtable();

        if (manifest_cache[manifest] != null)
        {
            cacheManifest = manifest_cache[manifest] as Hashtable;
        }

        Hashtable cachedfo = new Hashtable();
        cachedfo.Add("name", filename);
        cachedfo.Add("md5", filemd5);

        if (existing != null && existing["name"] != null && existing["name"].ToString() == filename)
        {
            cacheManifest.Remove(filename);
        }

        cacheManifest.Add(filename, cachedfo);
        manifest_cache[manifest] = cacheManifest;
    }

    /// <summary>
    /// Drops the cached file hashes and the manifest MD5 for the current manifest only, then
    /// rewrites the cache file. Remove on a missing key does nothing; the catch covers tables that
    /// are null.
    /// </summary>
    void DeleteCache()
    {
        try
        {
            manifest_cache.Remove(manifest_default);
            manifest_cache_md5.Remove(manifest_default);
        }
        catch
        {

        }
        SetCache();
    }

    /// <summary>
    /// Forgets the hashes for every manifest, clears manifest_md5, and deletes both the legacy
    /// PlayerPrefs key and the cache file for the current build type, so the next pass rehashes
    /// every file. LoadFileUsingPath and the reset-path actions call it when the game folder
    /// changes.
    /// </summary>
    void DeleteCacheAll()
    {        
        manifest_md5 = "";
        manifest_cache = null;
        manifest_cache = new Hashtable();

        manifest_cache_md5 = null;
        manifest_cache_md5 = new Hashtable();

        string cachefile = "";

        if (betaFlag)
        {
            PlayerPrefs.DeleteKey("beta-cache");
            string cachepath = UnityEngine.Application.persistentDataPath;
            char cachesep = System.IO.Path.DirectorySeparatorChar;
            cachefile = cachepath +cachesep.ToString() +"islandrum_beta_cache.xml";
        }
        else
        {
            PlayerPrefs.DeleteKey("cache");
            string cachepath = UnityEngine.Application.persistentDataPath;
            char cachesep = System.IO.Path.DirectorySeparatorChar;
            cachefile = cachepath +cachesep.ToString() +"islandrum_cache.xml";
        }

        if (File.Exists(cachefile))
        {
            File.Delete(cachefile);
        }
    }

    /// <summary>
    /// Rebuilds manifest_cache and manifest_cache_md5 from the beta or regular cache XML, after
    /// moving any legacy PlayerPrefs copy into the file. Hashes are stored in lowercase. The MD5
    /// recorded for manifest_default is copied into manifest_md5, so GetManifestHistory has to set
    /// manifest_default before this runs.
    /// </summary>
    void GetCache()
    {
        manifest_cache  = null;
        manifest_cache_md5  = null; 
        manifest_cache = new Hashtable();
        manifest_cache_md5 = new Hashtable();
        string cache = "";
        string cachefile = "";

        if (betaFlag)
        {
            cache = PlayerPrefs.GetString("beta-cache");

            string cachepath = UnityEngine.Application.persistentDataPath;
            char cachesep = System.IO.Path.DirectorySeparatorChar;
            cachefile = cachepath +cachesep.ToString() +"islandrum_beta_cache.xml";
        }
        else
        {
            cache = PlayerPrefs.GetString("cache");

            string cachepath = UnityEngine.Application.persistentDataPath;
            char cachesep = System.IO.Path.DirectorySeparatorChar;
            cachefile = cachepath +cachesep.ToString() +"islandrum_cache.xml";
        }
        if (cache.Length > 0)
        {
            try
            {
                StreamWriter writerx = new StreamWriter(cachefile);
                writerx.Write(cache);
                writerx.Close();
                if (betaFlag)
                {
                    PlayerPrefs.DeleteKey("beta-cache");
                }
                else
                {
                    PlayerPrefs.DeleteKey("cache");
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.Log("Error Writing Manifest Cache");
                ErrorWindowOpen("Error Writing Manifest Cache");
            }
        }
        if (File.Exists(cachefile))
        {
            StreamReader reader = new StreamReader(cachefile);
            cache = reader.ReadToEnd();
            reader.Close();
            reader = null;
        }


        string manifest = "";
        string manifestmd5 = "";

        if (cache != "")
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.LoadXml(cache);
                XmlNodeList rootNode = xmlDoc.GetElementsByTagName("manifest");

                for (int i = 0; i < rootNode.Count; i++)
                {
                    manifest = rootNode[i].Attributes["url"].Value;
                    manifestmd5 = rootNode[i].Attributes["md5"].Value.ToLower();
                    if (manifest == manifest_default) { manifest_md5 = rootNode[i].Attributes["md5"].Value.ToLower(); }
                    Hashtable files = new Hashtable();
                    for (int j = 0; j < rootNode[i].ChildNodes.Count; j++)
                    {
                        if (rootNode[i].ChildNodes[j].Name == "file")
                        {
                            Hashtable cachedfo = new Hashtable();
                            cachedfo.Add("name", rootNode[i].ChildNodes[j].Attributes["name"].Value);
                            cachedfo.Add("md5", rootNode[i].ChildNodes[j].Attributes["md5"].Value.ToLower());
                            files.Add(rootNode[i].ChildNodes[j].Attributes["name"].Value, cachedfo);
                        }
                    }
                    manifest_cache.Add(manifest, files);
                    manifest_cache_md5.Add(manifest, manifestmd5);
                }
            }
            catch
            {
                DeleteCache();
            }
        }
    }

    /// <summary>
    /// Serialises the whole in-memory cache into the cache XML. The entry for manifest_default
    /// takes its MD5 from manifest_md5; every other entry takes it from manifest_cache_md5. A write
    /// error opens the error window and leaves the in-memory cache unchanged.
    /// </summary>
    void SetCache()
    {
        string manifestmd5 = "";
        string xml = "<?xml version=\"1.0\" ?>\n<cache>\n";
        Hashtable manifest;
        Hashtable cacheManifest = new Hashtable();
        if (manifest_cache != null)
        {
            foreach (DictionaryEntry de in manifest_cache)
            {
                cacheManifest = de.Value as Hashtable;
                if (de.Key.ToString() == manifest_default)
                {
                    manifestmd5 = manifest_md5;
                }
                else
                {
                    // Every URL other than the default needs an entry in manifest_cache_md5 here.
                    // GetCache adds the two tables together, and SetCacheItem is only ever called
                    // with manifest_default.
                    manifestmd5 = manifest_cache_md5[de.Key].ToString();
                }
                xml = xml + "\t<manifest url=\"" + de.Key + "\" md5=\"" + manifestmd5 + "\">\n";

                foreach (DictionaryEntry cf in cacheManifest)
                {
                    manifest = new Hashtable();
                    manifest = cf.Value as Hashtable;
                    xml = xml + "\t\t<file name=\"" + manifest["name"] + "\" md5=\"" + manifest["md5"] + "\"></file>\n";
                }
                xml = xml + "\t</manifest>\n";
            }
        }
        xml = xml + "</cache>\n";

        string cachepath = "";

        if (betaFlag)
        {
            string cachepatha = UnityEngine.Application.persistentDataPath;
            char cachepathb = System.IO.Path.DirectorySeparatorChar;
            cachepath = cachepatha +cachepathb.ToString() +"islandrum_beta_cache.xml";
        }
        else
        {
            string cachepatha = UnityEngine.Application.persistentDataPath;
            char cachepathb = System.IO.Path.DirectorySeparatorChar;
            cachepath = cachepatha +cachepathb.ToString() +"islandrum_cache.xml";
        }

        try
        {
            StreamWriter writerx = new StreamWriter(cachepath);
            writerx.Write(xml);
            writerx.Close();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Error Writing Manifest Cache");
            ErrorWindowOpen("Error Writing Manifest Cache");
        }
        cachepath = null;
        xml = null;
    }

    IEnumerator Patchfile_Download()
    {
        if (fileurls != null)
        {
            if (fileurls.Count > 0)
            {
                download_status = 1;
                int newint = UnityEngine.Random.Range(0, fileurls.Count - 1);

                string newurl = fileurls[newint].ToString();
                downloadName = Path.GetFileName(newurl);
                fileurls.Remove(newint);

                playButtonType = 1;
                smallText = "Downloading File " + downloadName;
                UnityEngine.Debug.Log("Downloading File " + downloadName);

                downloading_file = UnityWebRequest.Get(newurl);
                downloading_file.SetRequestHeader("User-Agent", VersionHeader());

                yield return downloading_file.SendWebRequest();
            }
            else
            {
                download_status = 0;
                yield return "";
            }
        }            
        else
        {
            UnityEngine.Debug.Log("Patch URL's Are Empty");
            download_status = 0;
            yield return "";
        }
 
    }

    /// <summary>
    /// Starts the client package download from a random key of macurls. It sets process_phase 4 and
    /// download_status 1 before yielding, so Update routes the following frames to the install
    /// handler. The chosen slot is overwritten with the value under key Count-1, which is then
    /// removed. When the table is empty, nothing is requested.
    /// </summary>
    IEnumerator Mac_Download()
    {
        UnityEngine.Debug.Log("Downloading Mac Client");
        if (macurls != null)
        {
            if (macurls.Count > 0)
            {
                process_phase = 4;
                download_status = 1;
                int newint = UnityEngine.Random.Range(0, macurls.Count - 1);

                string newurl = macurls[newint].ToString();
                downloadName = Path.GetFileName(newurl);
                macurls[newint] = macurls[macurls.Count - 1];
                macurls.Remove(macurls.Count - 1);

                playButtonType = 1;
                smallText = "Downloading File " + downloadName;
                UnityEngine.Debug.Log("Downloading File " + newurl);

                downloading_file = UnityWebRequest.Get(newurl);
                downloading_file.SetRequestHeader("User-Agent", VersionHeader());

                yield return downloading_file.SendWebRequest();
            }
        }
        else
        {
            UnityEngine.Debug.Log("Mac URL's Are Empty");
            download_status = 0;
            yield return "";
        }

    }

    /// <summary>
    /// Starts the self-update download from a random key of selfurls, replacing that slot with the
    /// entry at the last key and removing the last key. It sets download_status 1 so Update calls
    /// SelfUpdateComplete while process_phase is 1. With no mirrors left, download_status drops to
    /// 0 and nothing is requested.
    /// </summary>
    IEnumerator File_Download()
    {
        if (selfurls != null)
        {
            if (selfurls.Count > 0)
            {
                download_status = 1;
                int newint = UnityEngine.Random.Range(0, selfurls.Count - 1);

                string newurl = selfurls[newint].ToString();
                downloadName = Path.GetFileName(newurl);
                selfurls[newint] = selfurls[selfurls.Count - 1];
                selfurls.Remove(selfurls.Count - 1);

                playButtonType = 1;
                smallText = "Downloading File " + downloadName;
                UnityEngine.Debug.Log("Downloading URL: " + newurl);

                downloading_file = UnityWebRequest.Get(newurl);
                downloading_file.SetRequestHeader("User-Agent", VersionHeader());

                yield return downloading_file.SendWebRequest();
            }
            else
            {
                download_status = 0;
                yield return "";
            }
        }            
        else
        {
            UnityEngine.Debug.Log("Self Update URL's Are Empty");
            download_status = 0;
            yield return "";
        }
    }

    /// <summary>
    /// Builds the User-Agent sent with every request: a fixed prefix, a platform word, "_",
    /// Application.version and, for beta builds, "_beta". macOS gets one of three words, split at
    /// 10.11 and 10.15. Example: Windows build 1.2 in beta sends the prefix followed by
    /// "Windows_1.2_beta".
    /// </summary>
    private string VersionHeader()
    {
        string testurl = current_download_url;
        string myhead = "IslandRum/";
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (mac_version() >= 10.15f)
            {
                myhead = myhead + "macOS";
            }
            else if (mac_version() < 10.11f)
            {
                myhead = myhead + "LegacyMacOS";
            }
            else
            {
                myhead = myhead + "MacOS";
            }
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            myhead = myhead + "Windows";
        }
        else if  (Application.platform == RuntimePlatform.LinuxPlayer)
        {
            myhead = myhead + "Linux";
        }
        myhead = myhead + "_" + Application.version;
        if (betaFlag)
        {
            myhead = myhead + "_beta";
        }

        return  myhead;
    }

    /// <summary>
    /// Starts the update XML request and schedules UpdateLoadCancel for 15 seconds later.
    /// SelfUpdateManifest cancels that Invoke as soon as the request finishes, so the timeout only
    /// fires for a request that never completes.
    /// </summary>
    IEnumerator UpdateLoad()
    {
        playButtonType = 1;
        bigText = "Checking For Update";
        Invoke("UpdateLoadCancel", 15f);
        update_load = UnityWebRequest.Get(updateurl);
        update_load.SetRequestHeader("User-Agent", VersionHeader());
        yield return update_load.SendWebRequest();
    }

    /// <summary>
    /// Timeout path. It restores the host list from the stored copy, drops the request so nothing
    /// polls it, and jumps to the manifest step without a self-update check.
    /// </summary>
    void UpdateLoadCancel()
    {
        Update_Fail_Process();
        update_load = null;
        process_phase = 3;
    }

    /// <summary>
    /// Restores manifest_verification from the newline-joined "verify_history" preference written
    /// by Update_Process. With nothing stored, the list holds one empty string, which matches no
    /// host.
    /// </summary>
    void Update_Fail_Process()
    {
        UnityEngine.Debug.Log("UpdateFailProcess");
        string[] lines = PlayerPrefs.GetString("verify_history").Split("\n"[0]);
        manifest_verification = new List<string>();

        for (var i = 0; i < lines.Length; i++)
        {
            manifest_verification.Add(lines[i]);
        }
    }


    /// <summary>
    /// Parses the update XML fetched by UpdateLoad. It takes the &lt;launcher&gt; whose id matches
    /// this platform, macOS version band and beta flag, and records its md5, version, name and
    /// &lt;url&gt; mirrors. It refreshes the allowed hosts when &lt;manifests enabled="1"&gt; is
    /// present and, on macOS, reads the client package entry. A version different from
    /// Application.version starts File_Download; otherwise, or with NoPatch, it moves to phase 2.
    /// </summary>
    void Update_Process()
    {
        update_in_progress = true;
        UnityEngine.Debug.Log("Update Process");
        string currentVersion = "";

        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            if (mac_version() >= 10.15f)
            {
                if (betaFlag)
                {
                    selfupdatetype = "dscatbeta";
                }
                else
                {
                    selfupdatetype = "dscat";
                }
            }
            else if (mac_version() < 10.11f)
            {
                if (betaFlag)
                {
                    selfupdatetype = "dslowbeta";
                }
                else
                {
                    selfupdatetype = "dslow";
                }
            }
            else
            {
                if (betaFlag)
                {
                    selfupdatetype = "dsmacbeta";
                }
                else
                {
                    selfupdatetype = "dsmac";
                }
            }
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (betaFlag)
            {
                selfupdatetype = "dswindowsbeta";
            }
            else
            {
                selfupdatetype = "dswindows";
            }
        }
        else if  (Application.platform == RuntimePlatform.LinuxPlayer)
        {
            if (betaFlag)
            {
                selfupdatetype = "dslinuxbeta";
            }
            else
            {
                selfupdatetype = "dslinux";
            }
        }

        smallText = "Checking For Self Update";
        XmlDocument xmlDoc = new XmlDocument();
        // Disables resolution of external resources such as DTDs while parsing the downloaded XML.
        xmlDoc.XmlResolver = null;
        selfurls = new Hashtable();
        

        xmlDoc.LoadXml(update_load.downloadHandler.text);

        XmlNodeList rootNode = xmlDoc.GetElementsByTagName("launcher");
        selfupdate = new Hashtable();
        for (int i = 0; i < rootNode.Count; i++)
        {
            if (rootNode[i].Attributes["id"].Value == selfupdatetype)
            {
                selfupdate.Add("id", rootNode[i].Attributes["id"].Value);
                selfupdate.Add("name", rootNode[i].Attributes["name"].Value);
                downloadFilename = rootNode[i].Attributes["name"].Value;
                selfupdate.Add("md5", rootNode[i].Attributes["md5"].Value.ToLower());
                currentMD5_self = rootNode[i].Attributes["md5"].Value;
                selfupdate.Add("version", rootNode[i].Attributes["version"].Value);
                currentVersion = rootNode[i].Attributes["version"].Value;
                int this_count = 0;
                for (int s = 0; s < rootNode[i].ChildNodes.Count; s++)
                {
                    if (rootNode[i].ChildNodes[s].Name == "url")
                    {
                        selfurls.Add(this_count, rootNode[i].ChildNodes[s].InnerText);
                        this_count++;
                    }
                }
                selfupdate.Add("urls", selfurls);
            }
        }

        XmlNodeList verifications = xmlDoc.GetElementsByTagName("manifests");

        if (verifications[0] != null)
        {
            if (verifications[0].Attributes["enabled"].Value == "1")
            {
                // GetElementsByTagName searches the whole document, so every <manifest> element is
                // read here, not only children of <manifests>.
                XmlNodeList perpetratorList = xmlDoc.GetElementsByTagName("manifest");

                manifest_verification = new List<string>();
                string cacheverification = "";
                for (int i = 0; i < perpetratorList.Count; i++)
                {
                    manifest_verification.Add(perpetratorList[i].Attributes["url"].Value);
                    if (i != 0)
                    {
                        cacheverification = cacheverification +"\n";
                    }
                    cacheverification = cacheverification + perpetratorList[i].Attributes["url"].Value;
                }
                // Saved so that Update_Fail_Process can rebuild the list when the update XML
                // cannot be fetched.
                PlayerPrefs.SetString("verify_history", cacheverification);
                PlayerPrefs.Save();
                cacheverification = null;
            }
            UnityEngine.Debug.Log("Manifests Allowed");
        }

        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            // Expects a "mac6" element. Its md5 is the hash WineInstallProcess checks, and its
            // <url> children are keyed by their child position.
            string clienttype = "mac6";

            client_download_type = "wine";

            macurls = new Hashtable();

            macupdate = new Hashtable();

            XmlNodeList macnode = xmlDoc.GetElementsByTagName(clienttype);
            macupdate.Add("name", macnode[0].Attributes["name"].Value);
            macupdate.Add("md5", macnode[0].Attributes["md5"].Value.ToLower());
            currentMD5_mac = macnode[0].Attributes["md5"].Value.ToLower();

            for (int m = 0; m < macnode[0].ChildNodes.Count; m++)
            {
                if (macnode[0].ChildNodes[m].Name == "url")
                {
                    macurls.Add(m, macnode[0].ChildNodes[m].InnerText);
                }
            }

            macupdate.Add("urls", macurls);

        }

        if (!NoPatch)
        {
            if (betaFlag)
            {
                UnityEngine.Debug.Log("This Beta Verison: " + Application.version);
                UnityEngine.Debug.Log("Current Beta Verison: " + currentVersion);
                // An empty or equal version means no self-update. Any other string, older or
                // newer, starts a download: for example, "2.0" against a local "2.1" still
                // downloads.
                if (currentVersion != "" && currentVersion != Application.version)
                {
                    bigText = "Updating";
                    smallText = "Downloading Update";

                    StartCoroutine(File_Download());
                }
                else
                {
                    bigText = "Update Check Complete";
                    smallText = "";
                    process_phase = 2;
                }
            }
            else
            {
                UnityEngine.Debug.Log("This Verison: " + Application.version);
                UnityEngine.Debug.Log("Current Verison: " + currentVersion);
                if (currentVersion != "" && currentVersion != Application.version)
                {
                    bigText = "Updating";
                    smallText = "Downloading Update";

                    StartCoroutine(File_Download());
                }
                else
                {
                    bigText = "Update Check Complete";
                    smallText = "";
                    process_phase = 2;
                }
            }
        }
        else
        {
            process_phase = 2;
        }
        update_in_progress = false;
    }

    /// <summary>
    /// Hex-encodes the MD5 of a byte array with two lowercase digits per byte, giving 32
    /// characters; a byte 0x0A becomes "0a". The result is also left in the hashString field.
    /// Callers compare it with hashes that were lowercased when read from XML.
    /// </summary>
    public string Md5Sum(byte[] bytes)
	{
		byte[] hash = null;

		hash = md5.ComputeHash(bytes);

		hashString = "";

		for (int i = 0; i < hash.Length; i++)
		{
			hashString += System.Convert.ToString(hash[i], 16).PadLeft(2, '0');
		}
		hash = null;
        return hashString.PadLeft(32, '0').ToLower();
	}

    /// <summary>
    /// Resolves basePath + "/" + relativeName with Path.GetFullPath and accepts it only if it
    /// starts with the resolved base plus a separator, using a case-sensitive ordinal comparison.
    /// With base "/games/coh", "data/a" resolves to "/games/coh/data/a" and passes; "../x" resolves
    /// to "/games/x" and fails. An empty base counts as "/". Any exception returns false.
    /// </summary>
    private static bool IsInsideFolder(string basePath, string relativeName)
    {
        try
        {
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "/" : basePath).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            string targetFull = Path.GetFullPath(basePath + "/" + relativeName);
            return targetFull.StartsWith(baseFull, StringComparison.Ordinal);
        }
        catch
        {
            return false;
        }
    }

    private static string CalculateMD5(string filename)
    {
        using (var md5 = MD5.Create())
        {
            using (var stream = File.OpenRead(filename))
            {
                var hash = md5.ComputeHash(stream);
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }
    }

	/// <summary>
	/// Starts the download of the current patch file from one of its remaining mirrors. A random
	/// key is mapped to a position by walking the table; that entry is removed and the rest are
	/// renumbered 0..n-1, so a retry after a failure uses a mirror not yet tried. With no table or
	/// no mirrors left, the error window opens and patch_download_number advances, which skips the
	/// file without counting it in total_downloaded.
	/// </summary>
	IEnumerator Patch_Download()
	{
        if (patchurls != null)
        {
            if (patchurls.Count > 0)
            {
                download_status = 1;
                int newint = UnityEngine.Random.Range(0, patchurls.Count-1);
                UnityEngine.Debug.Log("Random Download Number: " + newint.ToString());

                UnityEngine.Debug.Log("PatchURL Collection:");
                int item = 0;
                int count = 0;
                foreach (DictionaryEntry de in patchurls)
                {
                    UnityEngine.Debug.Log(de.Key.ToString() + ": " + de.Value.ToString());
                    if (de.Key.ToString() == newint.ToString())
                    {
                        item = count;
                    }
                    count++;
                }
                newint = item;
                
                UnityEngine.Debug.Log("PatchURL Number: " + newint.ToString());

                if (patchurls[newint] != null)
                {
                    UnityEngine.Debug.Log("PatchURL: " + patchurls[newint].ToString());
                    string newurl = patchurls[newint].ToString();

                    if (newurl != "")
                    {
                        downloadName = Path.GetFileName(newurl);
                        patchurls.Remove(newint);
                        int new_item = 0;
                        Hashtable new_urls = new Hashtable();
                        foreach (DictionaryEntry de in patchurls)
                        {
                            new_urls.Add(new_item, de.Value);
                            new_item++;
                        }
                        patchurls = new_urls;
                        new_urls = null;
                        playButtonType = 1;
                        smallText = "Downloading File " + downloadName;
                        UnityEngine.Debug.Log("Downloading File " + downloadName);

                        download_status = 1;
                        UnityEngine.Debug.Log("Setting URL: [" + newurl + "]");
                        // The request URL is rebuilt from the parsed Uri's scheme, host,
                        // non-default port and path-and-query, so any user info or fragment in the
                        // manifest URL is left out.
                        Uri urixx = new Uri(newurl);
                        
                        UnityEngine.Debug.Log("Setting URI: [" + urixx.AbsoluteUri + "]");
                        downloading_file = UnityWebRequest.Get(urixx.Scheme + "://" + urixx.Host + (urixx.IsDefaultPort ? "" : ":" + urixx.Port) + urixx.PathAndQuery);
                        UnityEngine.Debug.Log("Actual URL: " + downloading_file.url);
                        downloading_file.SetRequestHeader("User-Agent", VersionHeader());
                        yield return downloading_file.SendWebRequest();
                    }
                    else
                    {
                        download_status = 0;
                        yield return "";
                    }
                }
                else
                {
                    // A missing key also skips the file, leaving download_status 0 so
                    // PatchRunPhase moves on next frame.
                    patch_download_number++;
                    download_status = 0;
                    yield return "";
                }
            }
            else
            {
                UnityEngine.Debug.Log("No Patch URL's Available!");
                ErrorWindowOpen("One or more files failed to download!");
                patch_download_number++;
                download_status = 0;
                yield return "";
            }
        }            
        else
        {
            UnityEngine.Debug.Log("Patch Download URL's Are Empty");
            ErrorWindowOpen("Download URL's missing for a file!");
            patch_download_number++;
            download_status = 0;
            yield return "";
        }
        
    }
 
	/// <summary>
	/// Returns the last manifest XML saved by SetXMLCache, kept in PlayerPrefs under a beta or
	/// regular key. ManifestDownloadPhase falls back to it when the manifest request fails.
	/// </summary>
	string GetXMLCache()
	{
		string xml = "";
		if( betaFlag == true )
		{
			xml = PlayerPrefs.GetString ("beta-CachedXML");
		}
		else
		{
			xml = PlayerPrefs.GetString ("CachedXML");
		}
		return xml;
	}

	void SetXMLCache(string xml)
	{
		if( betaFlag == true )
		{
			PlayerPrefs.SetString ("beta-CachedXML", xml);
		}
		else
		{
			PlayerPrefs.SetString ("CachedXML", xml);
		}
	}

    /// <summary>
    /// Coroutine that queues every file in update_files whose hash differs from the manifest MD5,
    /// filling patch_name, patch_url and patch_md5. A hash already cached for the file under
    /// manifest_default is trusted without reading the file; otherwise the file on disk is hashed
    /// and the result cached. Missing files have no hash and are always queued. It yields each
    /// frame so the UI stays live, then saves the cache and enters phase 5 with patch mode on.
    /// </summary>
    public IEnumerator ProcessManifest()
    {
        // The completion flag is cleared first. If patching is interrupted, ManifestProcess later
        // sees it is not "yes" and runs this scan again even when the manifest itself is
        // unchanged.
        if (betaFlag)
        {
            PlayerPrefs.SetString("beta-patchingcompleted", "");
        }
        else
        {
            PlayerPrefs.SetString("patchingcompleted", "");
        }

        patch_name = null;
        patch_url = null;
        patch_md5 = null;
        patch_name = new Hashtable();
        patch_url = new Hashtable();
        patch_md5 = new Hashtable();
        bigText = "Processing Files";
        progress = 0f;
        showSmallText = 1;

        string cache_md5 = "";
        int patch_count = 0;
        for (int i = 0; i < update_files.Count; i++)
        {
            process_in_progress = true;
            progress = (float)((float)i / (float)update_files.Count);
            fileupdate = null;
            fileupdate = new Hashtable();
            fileupdate = update_files[i] as Hashtable;
            string scanFilename = "";

            if (fileupdate != null)
            {
                scanFilename = cohPath + "/" + fileupdate["name"].ToString();

                smallText = "Checking " + Path.GetFileName(scanFilename);

                fileurls = new Hashtable();
                fileurls = fileupdate["urls"] as Hashtable;

                // Example: the manifest lists "data/a" with md5 "abc". If the cache holds "abc",
                // the file is not read and not queued. If the cache holds nothing and the file
                // hashes to "def", "def" is cached and the file is queued.
                Hashtable cache_opt = GetCacheItem(fileupdate["name"].ToString(), manifest_default);

                cache_md5 = "";
                if (cache_opt != null && cache_opt["name"] != null && cache_opt["name"].ToString() == fileupdate["name"].ToString())
                {
                    cache_md5 = cache_opt["md5"].ToString();
                }
            }
            else
            {
                cache_md5 = "";
            }
            if (cache_md5 == "")
            {
                yield return new WaitForEndOfFrame();

                if (File.Exists(scanFilename))
                {
                    try
                    {
                        var md5 = System.Security.Cryptography.MD5.Create();
                        var stream = File.OpenRead(scanFilename);
                        cache_md5 = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                        stream.Close();
                        stream = null;
                        md5 = null;
                        SetCacheItem(fileupdate["name"].ToString(), cache_md5, manifest_default);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.Log("Exception: " + scanFilename + ": " + e.Message);
                        cache_md5 = "";
                        ErrorWindowOpen("Error Computing MD5");
                    }
                }
                else
                {
                    cache_md5 = "";
                }
                yield return new WaitForEndOfFrame();
            }
            if (cache_md5 != fileupdate["md5"].ToString() || cache_md5 == "")
            {
                patch_name.Add(patch_count, fileupdate["name"].ToString());
                // patch_url keeps a reference to the file's mirror table. PatchRunPhase copies it
                // into a new table before Patch_Download removes entries, so the table stored here
                // is left unchanged.
                patch_url.Add(patch_count, fileurls);
                patch_md5.Add(patch_count, fileupdate["md5"].ToString());
                patch_count++;
            }
            yield return new WaitForEndOfFrame();
        }
        bigText = "Saving Cache";
        smallText = "";
        SetCache();
        download_status = 0;
        // Resetting the queue position and turning on patch mode, together with phase 5, hands
        // control to PatchRunPhase from the next Update on.
        patch_download_number = 0;

        patch_download_mode = true;
        total_downloaded = 0;
        process_phase = 5;
        yield return null;
    }

	/// <summary>
	/// Entry point of phase 3. It loads the manifest list and then the hash cache, in that order,
	/// because GetCache reads manifest_default. It falls back to patchurl when no default is set,
	/// then starts the request with download_status 1 so that ManifestDownloadPhase polls it.
	/// </summary>
	IEnumerator ManifestLoad()
	{
        GetManifestHistory();
		playButtonType = 1;
		download_status = 1;
		bigText = "Loading Manifest";
        if (manifest_default == "" || manifest_default == null )
        {
            manifest_default = patchurl;
            manifest_default_name = patchname;
            AddManifest(patchname, patchurl);
        }
        UnityEngine.Debug.Log("OriginalPath: " + originalPath);
        UnityEngine.Debug.Log("ManifestLoad " + manifest_default);

        string url = manifest_default;

        GetCache();

        // If creating the request throws, processing stops at phase 6 and the manifest window
        // opens so the user can pick another entry.
        try
        {
            manifest_load = UnityWebRequest.Get(url);
        }
        catch
        {
            bigText = "Error Loading Manifest";
            smallText = "";
            ManifestOpen();
            process_in_progress = false;
            UnityEngine.Debug.Log("Error With Manifest: " + url);
            process_phase = 6;
            StopAllCoroutines();
        }
		manifest_load.SetRequestHeader("User-Agent", VersionHeader());
        yield return manifest_load.SendWebRequest();
	}


    IEnumerator ManifestNameCheck(string url)
    {
        string manifestUrl = url;

        UnityEngine.Debug.Log("Testing Manifest: " + manifestUrl);

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("User-Agent", VersionHeader());

        UnityWebRequest mname_load = UnityWebRequest.Get(url);

        mname_load.SetRequestHeader("User-Agent", VersionHeader());
        yield return mname_load.SendWebRequest();

        string xmltext = mname_load.downloadHandler.text;
        UnityEngine.Debug.Log("Fetched Manifest: " + xmltext);

        bool failed = false;

        bool failure = false;

        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        try
        {
            xmlDoc.LoadXml(xmltext);
        }
        catch
        {
            failed = true;
        }

        if (failed)
        {
            // Decoding the UTF-8 preamble yields the single byte-order-mark character. Only that
            // leading character is removed before the second attempt.
            string byteOrderMarkUtf8 = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
            if (xmltext.StartsWith(byteOrderMarkUtf8))
            {
                xmltext = xmltext.Remove(0, byteOrderMarkUtf8.Length);
            }

            try
            {
                xmlDoc.LoadXml(xmltext);
            }
            catch
            {
                UnityEngine.Debug.LogError("Parse Manifest Failure");
                failure = true;
            }
        }

        try
        {
            if (!failure)
            {
                XmlNodeList titlelist = xmlDoc.GetElementsByTagName("label");
                manifestNameResult = titlelist[0].InnerText;

                UnityEngine.Debug.Log("manifestNameResult: " + manifestNameResult);
                if (manifestNameResult == "" || manifestNameResult == null)
                {
                    if (url.Contains("://") == false)
                    {
                        url = "http://" + url;
                    }
                    manifestNameResult = new Uri(url).Host;
                }

                if (manifestNameResult != null)
                {
                    ManifestWindowName.GetComponent<Text>().text = manifestNameResult;
                }
                manifestURLResult_old = manifestURLResult;

                if (ManifestAddOn)
                {
                    ManifestAddOn = false;
                    AddManifest(manifestNameResult, manifestURLResult);
                    manifestListChanged = true;
                    ManifestOpen();
                }
            }
        }
        catch
        {
            ManifestWindowName.GetComponent<Text>().text = "";
            manifestNameResult = "";
            UnityEngine.Debug.LogError("Load Manifest Error");
        }
    }

    /// <summary>
    /// Parses the downloaded or cached manifest and rebuilds everything derived from it: server
    /// name, launcher and dev rows, forum link, deletions, the autolaunch flag and update_files
    /// (including optional files when enabled). It then hashes the manifest bytes and either starts
    /// ProcessManifest or, when the MD5 matches and the last patch run completed, goes straight to
    /// ready. A manifest with a &lt;forward url&gt; switches to that URL and restarts phase 3.
    /// </summary>
    private void ManifestProcess()
    {
        string scrollselected = PlayerPrefs.GetString("last_selected_launcher");
        int lastselected = -1;
        // TryParse sets the out value to 0 on failure, so a missing preference reads as 0, which
        // is treated below as no stored choice.
        int.TryParse(scrollselected, out lastselected);

        patch_download_mode = false;
		bigText = "Processing Manifest";

		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;

		string xml = "";

		// The cached copy is used only when ManifestDownloadPhase flagged a failed request. A
		// fresh download overwrites the cached copy before parsing.
		if (cached_manifest && GetXMLCache() != "")
		{
			UnityEngine.Debug.Log("CACHED Manifest Selected");
			xml = GetXMLCache();
		}
		else
		{
			UnityEngine.Debug.Log("ACTUAL Manifest Selected");
			xml = manifest_load.downloadHandler.text;
			SetXMLCache(xml);
		}

        try
        {
            string processedXml = "";
            processedXml = Regex.Replace(xml, @"<!--.*?-->", "", RegexOptions.Singleline);
            xmlDoc.LoadXml(processedXml);
        }
        catch
        {
            process_in_progress = false;
            bigText = "Error With Manifest XML";
            smallText = "";
            UnityEngine.Debug.Log("Error With Manifest " + manifest_default);
            process_phase = 6;
            StopAllCoroutines();
            return;
        }

        XmlNodeList rootNode= xmlDoc.GetElementsByTagName("label");
        string forward = "";
        XmlNodeList forwarding = xmlDoc.GetElementsByTagName("forward");

        if (forwarding.Count > 0)
        {
            if (forwarding[0].Attributes["url"].Value != "" && forwarding[0].Attributes["url"].Value != null)
            {
                forward = forwarding[0].Attributes["url"].Value;
            }
        }
        
        // A manifest is processed only when it has a <label> and no forward URL. With a forward
        // URL the else branch redirects; with neither, the manifest is rejected.
        if (rootNode.Count > 0 && forward == "")
        {
			smallText = "Getting Manifest Name";

            string url = manifest_default;

            try
            {
                XmlNodeList titlelist = xmlDoc.GetElementsByTagName("label");
                manifest_name = titlelist[0].InnerText;

                if (manifest_name== "" || manifest_name == null)
                {
                    if (url.Contains("://") == false)
                    {
                        url = "http://" + url;
                    }
                    manifest_name = new Uri(url).Host;
                }
            }
            catch
            {
                UnityEngine.Debug.Log("Error Getting Manifest Name");
                if (url.Contains("://") == false)
                {
                    url = "http://" + url;
                }
                manifest_name = new Uri(url).Host;
            }

            smallText = "Fetching Launchers";
			XmlNodeList launchers;

            launchers = xmlDoc.GetElementsByTagName("launch");

            launch_exec = new Hashtable();
            launch_params = new Hashtable();
            launch_name = new Hashtable();
            launch_arch = new Hashtable();
            launch_icon = new Hashtable();
            launch_website = new Hashtable();
            launch_motd = new Hashtable();
            List<int> items_to_find = new List<int>();

            int loc = -1;

            int highest = 0;
            // Builds the slot order. Each launcher is appended, except that an order attribute
            // smaller than its own position inserts it at that slot. Example with three launchers
            // where the third has order="0": the list grows [0], [0,1], then [2,0,1]. The second
            // loop uses IndexOf, so launcher 2 fills slot 0, launcher 0 slot 1 and launcher 1 slot
            // 2.
            for (int i = 0; i < launchers.Count; i++)
            {
                loc = i;
                if (launchers[i].Attributes["order"] != null)
                {
                    loc = int.Parse(launchers[i].Attributes["order"].Value);
                }
                if (loc < i)
                {
                    items_to_find.Insert(loc, i);
                }
                else
                {
                    items_to_find.Add(i);
                }
            }
            
			for (int i = 0; i < launchers.Count; i++)
            {
                launch_order = i;
				loc = i;
                loc = items_to_find.IndexOf(i);

                if (launchers[i].Attributes["exec"] != null)
                {
                    launch_exec[loc] = launchers[i].Attributes["exec"].Value;
                }
                else
                {
                    launch_exec[loc] = "";
                }

                if (launchers[i].Attributes["params"] != null)
                {
                    launch_params[loc] = launchers[i].Attributes["params"].Value;
                }
                else
                {
                    launch_params[loc] = "";
                }

                if (launchers[i].Attributes["architecture"] != null)
                {
                    launch_arch[loc] = launchers[i].Attributes["architecture"].Value;
                    arch_supported = true;
                }
                else
                {
                    launch_arch[loc] = "";
                }

                if (launchers[i].Attributes["icon"] != null)
                {
                    launch_icon[loc] = launchers[i].Attributes["icon"].Value;
                }
                else
                {
                    launch_icon[loc] = "";
                }

                if (launchers[i].Attributes["website"] != null)
                {
                    launch_website[loc] = launchers[i].Attributes["website"].Value;
                }
                else
                {
                    launch_website[loc] = "";
                }

                if (launchers[i].Attributes["motd"] != null)
                {
                    launch_motd[loc] = launchers[i].Attributes["motd"].Value;
                }
                else
                {
                    launch_motd[loc] = "";
                }





                // The result depends only on the macOS version, so every iteration stores the same
                // value, and the rows and PlayClickedInterrupt read it after the loop.
                arch_allowed = true;
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                {
                    if (mac_version() > 10.14f)
                    {
                        arch_allowed = false;
                    }
                }
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                {
                    // On macOS, a non-empty mac attribute is appended to the launcher's params
                    // after a space.
                    if (launchers[i].Attributes["mac"] != null && launchers[i].Attributes["mac"].Value != "")
                    {
                         launch_params[loc] = launch_params[loc].ToString() +" "+ launchers[i].Attributes["mac"].Value;
                    }
                }
                launch_name[loc] = launchers[i].InnerText;
                if (loc > highest)
                {
                    highest = loc;
                }
            }
            dev_arch_supported = arch_supported;



            // Dev launchers are parsed and shown only while the devMode preference is "yes". They
            // use the same ordering and attribute rules as regular launchers.
            if (PlayerPrefs.GetString("devMode") == "yes")
            {
                XmlNodeList launchers_dev;
                launchers_dev = xmlDoc.GetElementsByTagName("devlaunch");

                dev_launch_exec = new Hashtable();
                dev_launch_params = new Hashtable();
                dev_launch_name = new Hashtable();
                dev_launch_arch = new Hashtable();
                dev_launch_icon = new Hashtable();
                dev_launch_website = new Hashtable();
                dev_launch_motd = new Hashtable();

                List<int> dev_items_to_find = new List<int>();

                int dev_loc = -1;

                int dev_highest = 0;
                for (int i = 0; i < launchers_dev.Count; i++)
                {
                    smallText = "Fetching Dev Launchers";
                    dev_loc = i;
                    if (launchers_dev[i].Attributes["order"] != null)
                    {
                        dev_loc = int.Parse(launchers_dev[i].Attributes["order"].Value);
                    }
                    if (dev_loc < i)
                    {
                        dev_items_to_find.Insert(dev_loc, i);
                    }
                    else
                    {
                        dev_items_to_find.Add(i);
                    }
                }

                for (int i = 0; i < launchers_dev.Count; i++)
                {
                    launch_order = i;
                    dev_loc = i;

                    dev_loc = dev_items_to_find.IndexOf(i);

                    if (launchers_dev[i].Attributes["exec"] != null)
                    {
                        dev_launch_exec[dev_loc] = launchers_dev[i].Attributes["exec"].Value;
                    }
                    else
                    {
                        dev_launch_exec[dev_loc] = "";
                    }

                    if (launchers_dev[i].Attributes["params"] != null)
                    {
                        dev_launch_params[dev_loc] = launchers_dev[i].Attributes["params"].Value;
                    }
                    else
                    {
                        dev_launch_params[dev_loc] = "";
                    }

                    if (launchers_dev[i].Attributes["architecture"] != null)
                    {
                        dev_launch_arch[dev_loc] = launchers_dev[i].Attributes["architecture"].Value;
                        dev_arch_supported = true;
                    }
                    else
                    {
                        dev_launch_arch[dev_loc] = "";
                    }

                    if (launchers_dev[i].Attributes["icon"] != null)
                    {
                        dev_launch_icon[dev_loc] = launchers_dev[i].Attributes["icon"].Value;
                    }
                    else
                    {
                        dev_launch_icon[dev_loc] = "";
                    }

                    if (launchers_dev[i].Attributes["website"] != null)
                    {
                        dev_launch_website[dev_loc] = launchers_dev[i].Attributes["website"].Value;
                    }
                    else
                    {
                        dev_launch_website[dev_loc] = "";
                    }

                    if (launchers_dev[i].Attributes["motd"] != null)
                    {
                        dev_launch_motd[dev_loc] = launchers_dev[i].Attributes["motd"].Value;
                    }
                    else
                    {
                        dev_launch_motd[dev_loc] = "";
                    }





                    dev_arch_allowed = true;
                    if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                    {
                        if (mac_version() > 10.14f)
                        {
                            dev_arch_allowed = false;
                        }
                    }

                    if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                    {
                        if (launchers_dev[i].Attributes["mac"] != null && launchers_dev[i].Attributes["mac"].Value != "")
                        {
                            dev_launch_params[dev_loc] = dev_launch_params[dev_loc].ToString() + " " + launchers_dev[i].Attributes["mac"].Value;
                        }
                    }
                    dev_launch_name[dev_loc] = launchers_dev[i].InnerText;
                    if (dev_loc > dev_highest)
                    {
                        dev_highest = dev_loc;
                    }
                }
            }


			// Destroy takes effect at the end of the frame, so the old rows still count as
			// children until then, and the new rows are added after them.
			for (int i = 0; i < GameScrollContent.transform.childCount; i++)
			{
                Destroy(GameScrollContent.transform.GetChild(i).gameObject);
            }
			int count = 0;
			int countd = 0;
			int firstone = -1;
			if (launch_exec != null)
			{
                for (int i = 0; i < launch_exec.Count; i++)
				{
					// The three checks run in order and later ones overwrite earlier results. On
					// macOS above 10.14 with a non-wine client, an "x86" row is first refused,
					// then allowed by the second check, while an "x64" row is greyed. With the
					// wine client, "x86" stays refused, "x64" is allowed and "Legacy-x86" is
					// greyed. Greyed rows remain clickable.
					bool allowed = true;
					if (arch_supported && !arch_allowed)
					{
						if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
						{
							if (launch_arch[i] != null)
							{
                                if (launch_arch[i].ToString() != "x64")
                                {
                                    allowed = false;
                                }
                            }
						}
					}
					if (arch_supported && game_client_type != "wine" )
					{
						if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
						{
							if (launch_arch[i] != null)
							{
								if (launch_arch[i].ToString() != "x64")
								{
									allowed = true;
								}
								else
								{
									allowed = false;
                                }
                            }
							else
							{
								allowed = false;
							}
						}
					}
					if (arch_supported && game_client_type == "wine")
					{
						if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
						{
							if (launch_arch[i] != null)
							{
								if (launch_arch[i].ToString() == "Legacy-x86")
								{
									allowed = false;
								}
							}
						}
					}

                    // Each button closure captures this per-iteration copy. Capturing the loop
                    // variable i directly would give every button the value i holds after the
                    // loop.
                    int currentlaunchstop = i;

					string labelText = launch_name[i].ToString();

					GameObject menuitem = Instantiate(GameScrollPrefab) as GameObject;
					menuitem.transform.SetParent(GameScrollContent.transform, false);
					menuitem.transform.Find("TextButton").gameObject.GetComponent<Text>().text = labelText;

                    string labelIcon = launch_icon[i].ToString();
                    if (labelIcon != null && labelIcon != "")
                    {
                        image_load.Add(menuitem.transform.Find("ServerImage").gameObject.GetComponent<ImageLoad>());

                        // Each icon fetch runs as a coroutine on this behaviour, and the loader is
                        // kept in image_load so that Update can keep calling its Update() method.
                        StartCoroutine(image_load[image_load.Count - 1].fetchImage(labelIcon, VersionHeader()));
                        labelIcon = null;
                    }
                    menuitem.name = count.ToString();
					if (!allowed)
					{
						menuitem.transform.Find("TextButton").gameObject.GetComponent<Text>().color = Color.grey;
					}
					menuitem.transform.Find("TextButton").gameObject.GetComponent<Button>().onClick.AddListener(() => { LauncherClick("L", currentlaunchstop); });
                    string currentlabeltext = labelText;
                    menuitem.transform.Find("CommandButton").gameObject.GetComponent<Button>().onClick.AddListener(() => { CommandClick("L", currentlabeltext, currentlaunchstop); });
					menuitem.SetActive(true);
					if (firstone == -1)
                    {
						firstone = currentlaunchstop;
                    }
					// count ends one past the last regular row's index. Dev rows are numbered from
					// it, and the restore logic below compares against it.
					count = currentlaunchstop+1;
                    countd = count;
				}
			}

			if (dev_launch_exec != null)
			{
				if (PlayerPrefs.GetString ("devMode") == "yes")
				{
					for (int i = 0; i < dev_launch_exec.Count; i++)
					{
						bool allowed = true;
						if (arch_supported && !arch_allowed)
						{
							if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
							{
								if (dev_launch_arch[i] != null)
								{
									if (dev_launch_arch[i].ToString() != "x64")
									{
										allowed = false;
									}
								}
							}
						}

						if (arch_supported &&  game_client_type != "wine")
						{
							if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
							{
								if (dev_launch_arch[i] != null)
								{
									if (dev_launch_arch[i].ToString() != "x64")
									{
										allowed = true;
									}
									else
									{
										allowed = false;
                                    }
                                }
								else
								{
									allowed = false;
								}
							}
						}
						if (arch_supported && game_client_type == "wine")
						{
							if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
							{
								if (dev_launch_arch[i] != null)
								{
									if (dev_launch_arch[i].ToString() == "Legacy-x86")
									{
										allowed = false;
									}
                                }
							}
						}

                        int currentlaunchstop = i;

						if (dev_launch_name[i] != null)
						{
							string labelText = dev_launch_name[i].ToString() + " (dev) ";
							GameObject menuitem = Instantiate(GameScrollPrefab) as GameObject;
							menuitem.transform.SetParent(GameScrollContent.transform, false);
							menuitem.transform.Find("TextButton").gameObject.GetComponent<Text>().text = labelText;

							// Dev rows continue the numbering after the regular rows, which is how
							// LauncherClick and PlayClicked tell them apart by index alone.
							int thisitem = currentlaunchstop + count;
							if (!allowed)
							{
								menuitem.transform.Find("TextButton").gameObject.GetComponent<Text>().color = Color.grey;
							}
							menuitem.name = thisitem.ToString();
                            int currentlaunchname = thisitem;
                            menuitem.transform.Find("TextButton").gameObject.GetComponent<Button>().onClick.AddListener(() => { LauncherClick("D", currentlaunchname); });
                            menuitem.transform.Find("CommandButton").gameObject.GetComponent<Button>().onClick.AddListener(() => { CommandClick("D", labelText, currentlaunchname); });
                            menuitem.SetActive(true);
							if (firstone == -1)
							{
								firstone = currentlaunchstop + count;
							}
							countd = thisitem;
						}
					}
				}
			}

            bool doThis = false;
			// A stored index above 0 and inside the built range is reselected, as a regular or dev
			// row depending on count. Anything else falls back to the first built row, but only
			// when at least one regular row exists.
			if (((lastselected > 0) && (lastselected <= countd-1)))
            {
				if (lastselected <= count-1)
				{
					LauncherClick("L", lastselected);
					doThis = true;
				}
				else
				{
					LauncherClick("D", lastselected);
					doThis = true;
				}
            }
            if (!doThis)
            { 
				if (count > 0)
				{
					LauncherClick("L", firstone);
				}
            }



			smallText = "Fetching Forum URL";
			XmlNodeList forums;
			forums = xmlDoc.GetElementsByTagName("forum");
			if (forums.Count > 0)
			{
				forums_url = forums[0].Attributes["url"].Value;
			}



			smallText = "Checking For Files To Delete";
			XmlNodeList perpetratorList;
			perpetratorList = xmlDoc.GetElementsByTagName("delete");
			for (int i = 0; i < perpetratorList.Count; i++)
			{
				// Each <delete> name has backslashes turned into slashes and is removed only when
				// it resolves inside cohPath and exists. A failed delete is logged and skipped.
				if (IsInsideFolder(cohPath, perpetratorList[i].Attributes["name"].Value.Replace("\\", "/")) && System.IO.File.Exists(cohPath + "/" + perpetratorList[i].Attributes["name"].Value.Replace("\\", "/")))
				{
					try
					{
						smallText = "Deleting " + perpetratorList[i].Attributes["name"].Value.Replace("\\", "/");
						UnityEngine.Debug.Log("Deleting " + cohPath + "/" + perpetratorList[i].Attributes["name"].Value.Replace("\\", "/"));
						System.IO.File.Delete(cohPath + "/" + perpetratorList[i].Attributes["name"].Value.Replace("\\", "/"));
					}
					catch
					{
						UnityEngine.Debug.Log("Unable to delete: " + originalPath + "/" + perpetratorList[i].Attributes["name"].Value.Replace("\\", "/"));
					}
				}
			}

            // Reset on every pass so that only a manifest that currently has <autolaunch
            // value="true"> launches on its own.
            AutoLaunch = false;

            XmlNodeList autolaunch;

            autolaunch = xmlDoc.GetElementsByTagName("autolaunch");

            if (autolaunch.Count > 0)
            {
                if (autolaunch[0].Attributes["value"] != null)
                {
                    if (autolaunch[0].Attributes["value"].Value == "true")
                    {
                        AutoLaunch = true;
                    }
                }
            }

            int newfile = 0;
			smallText = "Parsing File List";
			XmlNodeList fileList;

            
            
            fileList = xmlDoc.GetElementsByTagName("file");

			update_files = new Hashtable();
            int process_file = 0;
			for (int i = 0; i < fileList.Count; i++)
			{
				string manifestFileName = fileList[i].Attributes["name"].Value.Replace("\\", "/");
				// Names that resolve outside cohPath are left out of the scan and download list
				// entirely.
				if (!IsInsideFolder(cohPath, manifestFileName))
				{
					UnityEngine.Debug.Log("Skipping File Outside Game Path: " + manifestFileName);
					continue;
				}
				fileupdate = new Hashtable();

				fileupdate.Add("md5", fileList[i].Attributes["md5"].Value.ToLower());
				currentMD5 = fileList[i].Attributes["md5"].Value.ToLower();
				fileupdate.Add("name", fileList[i].Attributes["name"].Value.Replace("\\", "/"));

				string file_size = fileList[i].Attributes["size"].Value;
                bool noupdate = false;
                bool process_this = true;
                if (fileList[i].Attributes["noupdate"] != null)
                {
                    noupdate = true;
                }
                // A size of "0" marks a file for removal. It is deleted if present and never
                // queued.
                if (file_size == "0")
                {
                    process_this = false;
					if (File.Exists(cohPath + "/" + fileList[i].Attributes["name"].Value.Replace("\\", "/")))
					{
						try
                        {
							smallText = "Deleting " + fileList[i].Attributes["name"].Value.Replace("\\", "/");
							UnityEngine.Debug.Log("Deleting " + cohPath + "/" + fileList[i].Attributes["name"].Value.Replace("\\", "/"));
							File.Delete(cohPath + "/" + fileList[i].Attributes["name"].Value.Replace("\\", "/"));
						}
						catch
						{
							UnityEngine.Debug.Log("Unable to delete: " + originalPath + "/" + fileList[i].Attributes["name"].Value.Replace("\\", "/"));
						}
					}
				}
                else if (noupdate)
                {
                    if (File.Exists(cohPath + "/" + fileList[i].Attributes["name"].Value.Replace("\\", "/")))
                    {
                        process_this = false;
                    }
                }
                  
                if (process_this)
                {
                    fileurls = new Hashtable();
                    
                    int this_count = 0;
                    for (int j = 0; j < fileList[i].ChildNodes.Count; j++)
                    {
                        if (fileList[i].ChildNodes[j].Name == "url")
                        {
                            fileurls.Add(this_count, fileList[i].ChildNodes[j].InnerText);
                            this_count++;
                        }
                    }
                    fileupdate.Add("urls", fileurls);
                    update_files.Add(process_file, fileupdate);
                    newfile = process_file;
                    process_file++;
                }
            }

            // Optional files continue the numbering of update_files from the last regular key.
            // With regular keys 0..4, two optional files get keys 5 and 6.
            if (PlayerPrefs.GetString("optionalContent") == "yes")
            {
                smallText = "Setting Up Optional Content";
                XmlNodeList optnodes = xmlDoc.GetElementsByTagName("optional_config");

                if (optnodes.Count > 0)
                {
                    optionalStartupString = optnodes[0].Attributes["params"].Value;
                    smallText = "Checking Optional Content";
                    XmlNodeList optfiles = xmlDoc.GetElementsByTagName("optional_file");
                    if (optfiles.Count > 0)
                    {
                        int opts = 0;
                        for (int o = 0; o < optfiles.Count; o++)
                        {
                            string optFileName = optfiles[o].Attributes["name"].Value.Replace("\\", "/");
                            if (!IsInsideFolder(cohPath, optFileName))
                            {
                                UnityEngine.Debug.Log("Skipping File Outside Game Path: " + optFileName);
                                continue;
                            }
                            fileupdate = new Hashtable();

                            fileupdate.Add("md5", optfiles[o].Attributes["md5"].Value.ToLower());
                            currentMD5_opt = optfiles[o].Attributes["md5"].Value.ToLower();
                            fileupdate.Add("name", optfiles[o].Attributes["name"].Value.Replace("\\", "/"));

                            fileurls = new Hashtable();

                            int this_count = 0;
                            for (int j = 0; j < optfiles[o].ChildNodes.Count; j++)
                            {
                                if (optfiles[o].ChildNodes[j].Name == "url")
                                {
                                    fileurls.Add(this_count, optfiles[o].ChildNodes[j].InnerText);
                                    this_count++;
                                }
                            }
                            fileupdate.Add("urls", fileurls);

                            update_files.Add(newfile + opts + 1, fileupdate);
                            opts++;
                        }
                    }
                }
            }

            bigText = "Manifest Process Completed";
			progress = 1;
			smallText = "";
            // StopAllCoroutines stops every coroutine on this behaviour, including the icon
            // fetches started above. ProcessManifest is started only after this call.
            StopAllCoroutines();
            smallText = "Testing Manifest MD5";
            string mfilemd5 = Md5Sum(manifest_load.downloadHandler.data);
            string backcheck = "";
            if (betaFlag == true)
            {
                backcheck = "beta-patchingcompleted";
            }
            else
            {
                backcheck = "patchingcompleted";
            }
            // A rescan runs when the manifest bytes hash differently from the recorded
            // manifest_md5, or when the last patch run did not set the completion flag to "yes".
            // Only when both are settled does the launcher go straight to "Ready To Play".
            if ((manifest_md5.ToLower() != mfilemd5) || (PlayerPrefs.GetString(backcheck) != "yes" ))
            {
                smallText = "Computing Manifest MD5";
                manifest_md5 = Md5Sum(manifest_load.downloadHandler.data);

                StartCoroutine(ProcessManifest());
            }
            else
            {
                process_in_progress = false;
                patch_download_mode = false;
                progress = 1;
                bigText = "Ready To Play";
                smallText = "";
                showSmallText = 0;
                playButtonType = 0;
                process_phase = 6;

                if (AutoLaunch)
                {
                    AutoPlay();
                }
            }
        }
        else
        {
            // A forward URL becomes the new default manifest and is saved to the list. Phase 3
            // then loads it, because process_in_progress is false again.
            if (forward != "")
            {
                manifest_default = forward;
                manifest_default_name = "Manifest Forward";
                AddManifest(manifest_default_name, manifest_default);

                StopAllCoroutines();
                process_in_progress = false;
                process_phase = 3;
            }
            else
            {
                process_in_progress = false;
                bigText = "Error Loading Manifest";
                smallText = "";
                ManifestOpen();
                UnityEngine.Debug.Log("Manifest Not Valid!");
                process_phase = 6;
                StopAllCoroutines();
            }
        }
    }

    /// <summary>
    /// Hides the error window. When errorDialogFail is set, it quits the application instead of
    /// letting the user continue.
    /// </summary>
    public void ErrorWindowClose()
    {
        ErrorWindow.SetActive(false);
        if (errorDialogFail)
        {
            Application.Quit();
        }
    }

	/// <summary>
	/// Shows a message and schedules ErrorWindowClose 10 seconds later, so a fatal error with
	/// errorDialogFail set quits on its own even when nobody clicks.
	/// </summary>
	void ErrorWindowOpen(string text)
	{
		ErrorWindowText.GetComponent<Text>().text = text;
		ErrorWindow.SetActive(true);
		Invoke("ErrorWindowClose", 10f);
	}

    public void GameClientClose()
    {
        GameClientErrorWindow.SetActive(false);
    }

    /// <summary>
    /// Starts the macOS client download, which sets phase 4 and routes Update to the install
    /// handler.
    /// </summary>
    public void GameClientStartDownload()
    {
        GameClientErrorWindow.SetActive(false);
        StartCoroutine(Mac_Download());
    }

	/// <summary>
	/// Points both the beta and regular path preferences at a fixed per-platform folder, creates
	/// it, and marks the default path as in use.
	/// </summary>
	public void SetDefaultPath()
	{
		UnityEngine.Debug.Log("Set Default Path");
		PlayerPrefs.SetString("pathDefault", "yes");
		PlayerPrefs.SetString("beta-originalPath", "");
		PlayerPrefs.SetString("originalPath", "");
		originalPath = "";
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			originalPath = "/Applications/coh";
		}
		else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
		{
			originalPath = "C:/Games/coh";
		}
        else
        {
            originalPath = "/usr/local/games/coh";
        }
        Directory.CreateDirectory(originalPath);
        PlayerPrefs.SetString("beta-originalPath", originalPath);
        PlayerPrefs.SetString("originalPath", originalPath);
    }

	/// <summary>
	/// Startup: caps the frame rate, applies the default path on first run, sizes the window, runs
	/// the cleanups left by a previous self-update, sets the app names, reads the stored game
	/// folder and schedules the daily rescan. process_phase starts at 0, so the first Update begins
	/// the cycle.
	/// </summary>
	void Start()
	{
        Application.targetFrameRate = 60;

        if (PlayerPrefs.GetString("pathDefault") == "")
        {
            SetDefaultPath();
        }

        UnityEngine.Debug.Log("OS Version: " + SystemInfo.operatingSystem);
        UnityEngine.Debug.Log("Data Path: " + Application.persistentDataPath);
        UnityEngine.Debug.Log("Basic Original Path: " + PlayerPrefs.GetString("originalPath"));
        UnityEngine.Debug.Log("Beta Original Path: " + PlayerPrefs.GetString("beta-originalPath"));

        Screen.SetResolution(700, 400, false);
        Screen.SetResolution(750, 475, false);
        BGPlane = GameObject.Find("BGPlane");


        // Removes the old app folder recorded by a macOS self-update before the previous instance
        // quit. The key is cleared only after rm returns.
        if (PlayerPrefs.GetString("DeleteDir") != "")
        {
            try
            {
                string huge_index = PlayerPrefs.GetString("DeleteDir");

                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                {
                    Process proc1 = new Process();

                    proc1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden; 
                    proc1.StartInfo.CreateNoWindow = true;
                    proc1.StartInfo.UseShellExecute = true; 
                    proc1.EnableRaisingEvents = true; 
                    proc1.StartInfo.FileName = "/bin/sh";
                    proc1.StartInfo.Arguments = "-c 'rm -R \"" + huge_index + "\"'";
                    UnityEngine.Debug.Log(proc1.StartInfo.FileName + " " + proc1.StartInfo.Arguments);
                    proc1.Start();
                    proc1.WaitForExit();
                    PlayerPrefs.DeleteKey("DeleteDir");
                }
            }
            catch
            {

            }
        }

        // Deletes the self-extractor recorded by a Windows self-update. That path holds only a
        // file name, so it resolves against the current directory.
        if (PlayerPrefs.GetString("DeleteFile") != "")
        {
            try
            {
                File.Delete(PlayerPrefs.GetString("DeleteFile"));
                PlayerPrefs.DeleteKey("DeleteFile");
            }
            catch
            {
            }
        }


        if (betaFlag)
        {
            currentAppName_Win = betaAppName + ".exe";
            currentAppName_Mac = betaAppName + ".app";
            currentAppName_Lin = betaAppName;
        }
        else
        {
            currentAppName_Win = appName + ".exe";
            currentAppName_Mac = appName + ".app";
            currentAppName_Lin = appName; 
            
        }

        originalPath = "";
        if (betaFlag)
        {
            originalPath = PlayerPrefs.GetString("beta-originalPath");
        }
        else
        {
            originalPath = PlayerPrefs.GetString("originalPath");
        }
        if (File.Exists(cohPath +"/islandrum_manifests.xml"))
        {
            try
            {
                StreamReader reader = new StreamReader(cohPath +"/islandrum_manifests.xml");
                string xml = reader.ReadToEnd();
                reader.Close();
                PlayerPrefs.SetString("manifests", xml);
                File.Delete(cohPath +"/islandrum_manifests.xml");
            }
            catch
            {
                UnityEngine.Debug.Log("Error Converting Manifests");
            }
        }
        if (File.Exists(cohPath +"/islandrum_cache.xml"))
        {
            File.Delete(cohPath +"/islandrum_cache.xml") ;
        }

        // Replaces any earlier schedule with a rescan once per day of running time (86400
        // seconds).
        CancelInvoke("RescanTimer");
        InvokeRepeating("RescanTimer", 86400f, 86400f);
    }

    /// <summary>
    /// Daily rescan: clears the manifest MD5 and the current manifest's cache and restarts phase 3.
    /// It does nothing while processing is in progress.
    /// </summary>
    private void RescanTimer()
    {
        if (!process_in_progress)
        {
            manifest_md5 = "";

            DeleteCache();

            download_status = 0;
            process_in_progress = false;
            StopAllCoroutines();
            process_phase = 3;
            showSmallText = 1;
        }
    }
 
	/// <summary>
	/// Works out the game folder and, on macOS, which client type is installed, storing corrected
	/// paths back into PlayerPrefs. It returns false when no client is found on macOS, when
	/// originalPath is empty, or when the folder cannot be written. On every branch that finishes
	/// path setup, originalPath and cohPath end equal with a trailing slash.
	/// </summary>
	bool DetectGameClient()
	{
        UnityEngine.Debug.Log("DetectGameClient");
		bool success = true;
		game_client_type = "";
		if (originalPath != "")
		{
			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                // Strips a mounted-volume prefix: "/Volumes/Disk/Games/coh" splits into "",
                // "Volumes", "Disk", "Games", "coh", and joining from index 3 gives "/Games/coh".
                string[] path_parts = originalPath.Split("/"[0]);
                if ((path_parts[1] == "Volumes") && (path_parts.Length > 3))
                {
                    string new_path = "";
                    for (int i = 3; i < path_parts.Length; i++)
                    {
                        new_path = new_path + "/" + path_parts[i];
                    }
                    originalPath = new_path;
                    new_path = null;
                }
                path_parts = null;



                // Choosing /Applications itself, with or without slashes, is turned into
                // /Applications/coh.
                if (originalPath.Replace("/", "") == "Applications")
                {
                    originalPath = "/Applications/coh";
                    if (betaFlag)
                    {
                        PlayerPrefs.SetString("beta-originalPath", originalPath);
                    }
                    else
                    {
                        PlayerPrefs.SetString("originalPath", originalPath);
                    }
                }

                // Bundled older client types are looked for only on macOS 10.14 or lower, where
                // wineskin_allowed stays false.
                bool wineskin_allowed = false;
                if (mac_version() > 10.14f)
                {
                    wineskin_allowed = true;
                }

                string CoH = "/Applications/CoH.app";
                string CityCoH = "/Applications/City of Heroes.app";

                if (!wineskin_allowed && (System.IO.Directory.Exists(CoH) || System.IO.File.Exists(CoH)))
                {
                    UnityEngine.Debug.Log("Wineskin Client Found");
                    originalPath = "/Applications/CoH.app";
                    game_client_type = "wineskin";
                    cohPath = originalPath + "/Contents/Resources/drive_c/Program Files/coh";
                    bigText = "Wineskin Client Detected";
                    UnityEngine.Debug.Log("Wineskin Client Detected");
                }
                else
                {
                    originalPath = originalPath.Replace("CoH.app", "coh");
                }

                if (!wineskin_allowed && (System.IO.Directory.Exists(CityCoH) || System.IO.File.Exists(CityCoH)))
                {
                    UnityEngine.Debug.Log("Cider Client Found");
                    originalPath = "/Applications/City of Heroes.app";
                    game_client_type = "cider";
                    cohPath = originalPath + "/Contents/Resources/transgaming/c_drive/coh";
                    bigText = "Cider Client Detected";
                    UnityEngine.Debug.Log("Cider Client Detected");
                }
                else
                {
                    originalPath = originalPath.Replace("City of Heroes.app", "coh");
                }
                // A winePath preference pointing at an existing file overrides originalPath +
                // MainWinePath. The wine client type is chosen whenever the resulting file exists.
                string defaultWinePath = originalPath + MainWinePath;

                if (File.Exists(PlayerPrefs.GetString("winePath")))
                {
                    defaultWinePath = PlayerPrefs.GetString("winePath");
                }

                UnityEngine.Debug.Log("Default Winepath: " + defaultWinePath);
                if (System.IO.File.Exists(defaultWinePath))
                {
                    UnityEngine.Debug.Log("Wine Client Found");
                    cohPath = "/Applications/CoH.app/Contents/Resources/drive_c/Program Files/coh";
                    UnityEngine.Debug.Log("Migration Checking For " + cohPath);
                    // If the older bundle layout still exists and /Applications/coh has no
                    // cityofheroes.exe, its files are copied there with cp -R. A non-zero exit
                    // code only opens an error asking for a manual move.
                    if (Directory.Exists(cohPath))
                    {
                        UnityEngine.Debug.Log("Migration Checking");
                        originalPath = "/Applications/coh";
                        if (!File.Exists(originalPath + "/cityofheroes.exe"))
                        {
                            UnityEngine.Debug.Log("Migration Commencing");
                            if (!Directory.Exists(originalPath))
                            {
                                UnityEngine.Debug.Log("Creating Directory (1)");
                                Directory.CreateDirectory(originalPath);
                            }

                            UnityEngine.Debug.Log("Moving Files");

                            System.Diagnostics.Process proc1 = new Process();

                            proc1.StartInfo.FileName = "cp";
                            proc1.StartInfo.Arguments = "-R \"" + cohPath + "/\" \"" + originalPath + "\"";
                            proc1.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                            proc1.StartInfo.CreateNoWindow = false;
                            proc1.StartInfo.UseShellExecute = true;
                            proc1.EnableRaisingEvents = false;
                            proc1.StartInfo.WorkingDirectory = originalPath;
                            UnityEngine.Debug.Log("Running cp -R \"" + cohPath + "/\" \"" + originalPath + "\"");
                            proc1.Start();
                            proc1.WaitForExit();

                            if (proc1.ExitCode != 0)
                            {
                                ErrorWindowOpen("Unable To Move CoH Files - Please Do So Manually.");
                            }
                        }
                    }

                    // It's WINE
                    cohPath = "";
                    game_client_type = "wine";
                    cohPath = originalPath;
                    bigText = "Wine Client Detected";
                    UnityEngine.Debug.Log("WINE Client Detected");

                    success = true;
                }
                if (game_client_type != "")
				{
					cohPath = cohPath.Replace("//", "/");
					if (!Directory.Exists(originalPath))
					{
						Directory.CreateDirectory(originalPath);
					}
				}
				else
				{
					// Whether a wine64 binary exists under the chosen folder only changes the
					// message. Both cases stop processing at phase 6 and turn the play button into
					// an exit button.
					if (!File.Exists(originalPath + "/wine/Contents/Resources/wine/bin/wine64"))
                    {
                        GameClientErrorText.GetComponent<Text>().text = "Could Not Detect Game Client!"; 
                        bigText = "Could Not Detect Game Client";
						UnityEngine.Debug.Log("Could Not Detect Game Client");
					}
					else
					{
                        GameClientErrorText.GetComponent<Text>().text = "Game Client Needs Upgrading!";
                        bigText = "Game Client Needs Upgrading";
						UnityEngine.Debug.Log("Game Client Needs Upgrading");
                    }
                    cohPath = originalPath.Replace("//", "/");

                    success = false;

                    StopAllCoroutines();
                    process_in_progress = false;
					smallText = "";
					showSmallText = 0;
					process_phase = 6;
					playButtonType = 2;
					progress = 0;
					GameClientErrorWindow.SetActive(true);
				}
				if (originalPath == "")
				{
					originalPath = "/Applications/coh";
					Directory.CreateDirectory(originalPath);
					if (betaFlag)
					{
						PlayerPrefs.SetString("beta-originalPath", originalPath);
					}
					else
					{
						PlayerPrefs.SetString("originalPath", originalPath);
					}
				}
				if (!originalPath.EndsWith("/"))
				{
					originalPath = originalPath + "/";
					if (betaFlag)
					{
						PlayerPrefs.SetString("beta-originalPath", originalPath);
					}
					else
					{
						PlayerPrefs.SetString("originalPath", originalPath);
					}
				}
				cohPath = originalPath;
					UnityEngine.Debug.Log("Final originalPath: " + originalPath);
			}
			else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
			{
				if (originalPath == "" || originalPath == null)
				{
					originalPath = "C:/Games/coh";
					Directory.CreateDirectory(originalPath);
					if (betaFlag)
					{
						PlayerPrefs.SetString("beta-originalPath", originalPath);
					}
					else
					{
						PlayerPrefs.SetString("originalPath", originalPath);
					}
				}
				if (!originalPath.EndsWith("/"))
				{
					originalPath = originalPath + "/";
					if (betaFlag)
					{
						PlayerPrefs.SetString("beta-originalPath", originalPath);
					}
					else
					{
						PlayerPrefs.SetString("originalPath", originalPath);
					}
				}
				cohPath = originalPath;

				success = true;
			}
            else if (Application.platform == RuntimePlatform.LinuxPlayer)
            {
                if (originalPath == "" || originalPath == null)
                {
                    originalPath = "/usr/local/games/coh";
                    Directory.CreateDirectory(originalPath);
                    if (betaFlag)
                    {
                        PlayerPrefs.SetString("beta-originalPath", originalPath);
                    }
                    else
                    {
                        PlayerPrefs.SetString("originalPath", originalPath);
                    }
                }
                if (!originalPath.EndsWith("/"))
                {
                    originalPath = originalPath + "/";
                    if (betaFlag)
                    {
                        PlayerPrefs.SetString("beta-originalPath", originalPath);
                    }
                    else
                    {
                        PlayerPrefs.SetString("originalPath", originalPath);
                    }
                }
                cohPath = originalPath;

                success = true;
            }
        }
		else
		{
			success = false;
		}

        // Appends a line to test.dat in the game folder. Any exception marks the folder as not
        // writable and makes the method return false.
        try
        {
            if (!Directory.Exists(originalPath))
            {
                Directory.CreateDirectory(originalPath);
            }

            StreamWriter console_write = new StreamWriter
            (
                originalPath.TrimEnd(Path.DirectorySeparatorChar) 
                + Path.DirectorySeparatorChar.ToString() 
                + "test.dat", true, Encoding.UTF8
            );
            console_write.Write("Island Rum Test File");
            console_write.Close();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("Test Write Exception: " + e.Message);
            
            ErrorWindowOpen("Game Path Is Not Writeable!");
            
            success = false;
            GameClientErrorWindow.SetActive(false);
            bigText = "Game Path Not Writeable";
            smallText = "";
        }

        return success;
	}

    /// <summary>
    /// Closing the window after any list change restarts the manifest step so the selected manifest
    /// is reloaded.
    /// </summary>
    public void ManifestClose()
    {
        if (manifestListChanged)
        {
                download_status = 0;
                process_in_progress = false;
                process_phase = 3;
                showSmallText = 1;
                manifestListChanged = false;
        }
        ManifestWindow.SetActive(false);
    }

    /// <summary>
    /// Sets ManifestAddOn so that ManifestNameCheck adds the manifest once it has fetched the
    /// title.
    /// </summary>
    public void ManifestAdd()
    {
        ManifestAddOn = true;
        manifestURLResult = ManifestWindowURL.GetComponent<InputField>().text;
        if (manifestURLResult != "")
        {
            StartCoroutine(ManifestNameCheck(manifestURLResult));
            manifestURLResult_old = manifestURLResult;
            ManifestWindowName.GetComponent<Text>().text = "";
        }
    }

    /// <summary>
    /// Makes the clicked manifest the default, saves the list, resets the launcher selection to row
    /// 0, and refreshes the arrows and highlight on rows found by their index names. The new
    /// manifest loads when the window is closed.
    /// </summary>
    void ManifestSelect(string url, string title, int item)
    {
        UnityEngine.Debug.Log("Click: " + url + " / " + title + " / " + item.ToString());
        manifestURLResult = url.ToLower();
        manifestNameResult = title;
        manifest_selected = item;
        manifestListChanged = true;
        manifest_default = url;
        manifest_default_name = title;
        SetManifestHistory();
        scrollSelected = 0;
        for (int i = 0; i < manifest_list.Count; i++)
        {
            GameObject currenttest = ManifestWindowContent.transform.Find(i.ToString()).gameObject;
            if (manifest_list.Count > 1)
            {
                if (i > 0)
                {
                    currenttest.transform.Find("Uparrow").gameObject.SetActive(true);
                }
                if (i < manifest_list.Count -1)
                {
                    currenttest.transform.Find("Downarrow").gameObject.SetActive(true);
                }
            }
            if ((i == manifest_selected))
            {
                currenttest.transform.Find("Selection").gameObject.SetActive(true);
            }
            else
            {
                currenttest.transform.Find("Selection").gameObject.SetActive(false);
            }
            currenttest = null;
        }
    }

    void ManifestDelete(int item)
    {
        DeleteManifest(item);
        manifestListChanged = true;
        ManifestOpen();
    }

    private void ManifestMoveUp(int item)
    {
        MoveManifest(item, item - 1);
        ManifestOpen();
    }

    private void ManifestMoveDown(int item)
    {
        MoveManifest(item, item + 1);
        ManifestOpen();
    }

    /// <summary>
    /// Runs one second after the last edit of the URL field and fetches the manifest only to show
    /// its name.
    /// </summary>
    void ManifestTimeCheck()
    {
        UnityEngine.Debug.Log("ManifestTimeCheck");
        manifestURLResult = ManifestWindowURL.GetComponent<InputField>().text;
        if (manifestURLResult != "")
        {
            StartCoroutine(ManifestNameCheck(manifestURLResult));
            manifestURLResult_old = manifestURLResult;
            ManifestWindowName.GetComponent<Text>().text = "";
        }
    }   

    /// <summary>
    /// Debounce: every edit cancels the pending check and schedules a new one, so a fetch happens
    /// only after one second without typing.
    /// </summary>
    public void ManifestChange()
    {
        UnityEngine.Debug.Log("URL Changed");
        CancelInvoke("ManifestTimeCheck");
        manifestURLResult = ManifestWindowURL.GetComponent<InputField>().text;
        if (manifestURLResult != "")
        {
            Invoke("ManifestTimeCheck", 1f);
        }
    }

    void ManifestOpen()
    {
        for (int i = 0; i < ManifestWindowContent.transform.childCount; i++)
        {
            Destroy(ManifestWindowContent.transform.GetChild(i).gameObject);
        }
        
        UnityEngine.Debug.Log("Manifest Count: " + manifest_list.Count.ToString());
        if (manifest_list.Count > 0)
        {
            int count = 0;
            for (int i = 0; i < manifest_list.Count; i++)
            {
                int currenti = i;
                Hashtable m = new Hashtable();
                m = manifest_list[i] as Hashtable;
                string m_title = m["name"].ToString();
                string m_url = m["url"].ToString();
                if (m_title == "")
                {
                    m_title = m_url.Replace("http://","").Split("/"[0])[0];
                }
                m_url.ToLower();

                GameObject menuitem = Instantiate(ManifestWindowPrefab) as GameObject;
                menuitem.transform.Find("ManifestName").gameObject.GetComponent<Text>().text = m_title;
                menuitem.transform.Find("ManifestURL").gameObject.GetComponent<Text>().text = m_url;
                if (manifest_list.Count > 1)
                {
                    menuitem.transform.Find("Trash").gameObject.SetActive(true);
                    menuitem.transform.Find("Trash").gameObject.GetComponent<Button>().onClick.AddListener(() => { ManifestDelete(currenti); });
                }
                else
                    {
                    menuitem.transform.Find("Trash").gameObject.SetActive(false);
                }
                menuitem.transform.Find("Uparrow").gameObject.SetActive(false);
                menuitem.transform.Find("Downarrow").gameObject.SetActive(true);
                menuitem.transform.Find("Uparrow").gameObject.SetActive(false);
                menuitem.transform.Find("Downarrow").gameObject.SetActive(false);


                menuitem.transform.Find("Uparrow").gameObject.GetComponent<Button>().onClick.AddListener(() => { ManifestMoveUp(currenti); });
                menuitem.transform.Find("Downarrow").gameObject.GetComponent<Button>().onClick.AddListener(() => { ManifestMoveDown(currenti); });

                if (manifest_list.Count > 1)
                {
                    if (i > 0)
                    {
                        menuitem.transform.Find("Uparrow").gameObject.SetActive(true);
                    }
                    if (i < manifest_list.Count - 1)
                    {
                        menuitem.transform.Find("Downarrow").gameObject.SetActive(true);
                    }
                }
                if ((i == manifest_selected))
                {
                    menuitem.transform.Find("Selection").gameObject.SetActive(true);
                }
                else
                {
                    menuitem.transform.Find("Selection").gameObject.SetActive(false);
                }

                UnityEngine.Debug.Log("Add: " + m_url + " / " + m_title + " / " + currenti.ToString());

                string c_url_click = m_url;
                string c_title_click = m_title;

                menuitem.transform.Find("Clickable").gameObject.GetComponent<Button>().onClick.AddListener(() => { ManifestSelect(c_url_click, c_title_click, currenti); });
                count++;
                menuitem.transform.SetParent(ManifestWindowContent.transform, false);

                

                menuitem.SetActive(true);
                menuitem.name = currenti.ToString();

                menuitem = null;
                m_title = null;
                m_url = null;
            }
        }
        ManifestWindow.SetActive(true);
    }

    /// <summary>
    /// Copies the saved preferences into the option toggles and fields before showing the window.
    /// The wine path field is enabled on macOS and Linux.
    /// </summary>
    private void OpenOptionsWindow()
	{
		OptionsWindowCloseAfter.GetComponent<Toggle>().isOn = (PlayerPrefs.GetString("closeAfter") == "yes");
		OptionsWindowDevMode.GetComponent<Toggle>().isOn = (PlayerPrefs.GetString("devMode") == "yes");
		OptionsWindowOptional.GetComponent<Toggle>().isOn = (PlayerPrefs.GetString("optionalContent") == "yes");
		OptionsWindowLogLaunchError.GetComponent<Toggle>().isOn = (PlayerPrefs.GetInt("LogLaunchError") == 1);
		OptionsWindowDefaultPath.GetComponent<Toggle>().isOn = (PlayerPrefs.GetString("pathDefault") == "yes");

		OptionsWindowInstallPath.GetComponent<InputField>().text = PlayerPrefs.GetString("originalPath");
		OptionsWindowWinePath.GetComponent<InputField>().text = PlayerPrefs.GetString("winePath");

        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.LinuxEditor || Application.platform == RuntimePlatform.LinuxPlayer)
        {
			OptionsWindowWinePath.SetActive(true);
		}
		else if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            OptionsWindowWinePath.SetActive(true);
        }
		OptionsWindow.SetActive(true);
	}

	/// <summary>
	/// Saved as typed. DetectGameClient and PlayClicked on macOS use it only when it names an
	/// existing file.
	/// </summary>
	public void SaveWinePath()
    {
		PlayerPrefs.SetString("winePath", OptionsWindowWinePath.GetComponent<InputField>().text);
		PlayerPrefs.Save();
	}

	public void SaveDevMode()
	{
		if (OptionsWindowDevMode.GetComponent<Toggle>().isOn)
		{
			PlayerPrefs.SetString("devMode", "yes");
		}
		else
		{
			PlayerPrefs.SetString("devMode", "no");
		}
		PlayerPrefs.Save();
	}

	public void SaveOptionalContent()
	{
		if (OptionsWindowOptional.GetComponent<Toggle>().isOn)
		{
			PlayerPrefs.SetString("optionalContent", "yes");
		}
		else
		{
			PlayerPrefs.SetString("optionalContent", "no");
		}
		PlayerPrefs.Save();
	}

	public void SaveLogLaunchError()
	{
		if (OptionsWindowLogLaunchError.GetComponent<Toggle>().isOn)
		{
			PlayerPrefs.SetInt("LogLaunchError", 1);
		}
		else
		{
			PlayerPrefs.SetInt("LogLaunchError", 0);
		}
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Turning the toggle on moves the game folder back to the per-platform default and runs client
	/// detection again. Turning it off only records "no".
	/// </summary>
	public void SavePathDefault()
	{
		if (OptionsWindowDefaultPath.GetComponent<Toggle>().isOn)
		{
			PlayerPrefs.SetString("pathDefault", "yes");
			originalPath = "";
			PlayerPrefs.SetString("originalPath", "");
			SetDefaultPath();
			DetectGameClient();
		}
		else
		{
			PlayerPrefs.SetString("pathDefault", "no");
		}
		PlayerPrefs.Save();
	}

	public void SaveCloseAfter()
	{
		if (OptionsWindowCloseAfter.GetComponent<Toggle>().isOn)
		{
			PlayerPrefs.SetString("closeAfter", "yes");
		}
		else
		{
			PlayerPrefs.SetString("closeAfter", "no");
		}
		PlayerPrefs.Save();
	}
	

    /// <summary>
    /// Resets to phase 0, so closing options runs client detection and the update check again.
    /// </summary>
    public void CloseOptionsWindow()
    {
        OptionsWindow.SetActive(false);
        process_phase = 0;
    }

    /// <summary>
    /// Toggles the main menu, clearing every hover highlight before it is shown.
    /// </summary>
    public void MainMenuClicked()
    {
        if (!GameMenu.activeInHierarchy)
        {
            UnityEngine.Debug.Log("MainMenuClicked");

            for (int i = 0; i < GameMenuContent.transform.childCount; i++)
            {
                GameMenuContent.transform.GetChild(i).Find("Selected").gameObject.SetActive(false);
            }

            GameMenu.SetActive(true);
        }
        else
        {
            GameMenu.SetActive(false);
        }
    }

    public void MainMenuClose()
    {
        GameMenu.SetActive(false);
    }

    public void ManifestMenuClicked()
    {
        if (!ManifestMenu.activeInHierarchy)
        {
            UnityEngine.Debug.Log("ManifestMenuClicked");

            BuildManifestMenu();
        }
        else
        {
            ManifestMenu.SetActive(false);
        }
    }


    public void ManifestMenuClose()
    {
        ManifestMenu.SetActive(false);
    }

    /// <summary>
    /// Runs 10 seconds after a launch. With the close-after preference set, or after an automatic
    /// launch, the application quits; otherwise the button returns to play mode.
    /// </summary>
    private void ResetPlay()
	{
		if ((PlayerPrefs.GetString("closeAfter") == "yes") || (AutoLaunching))
        {
            AutoLaunching = false;
            process_in_progress = false;
            patch_download_mode = false;
            progress = 1;
            bigText = "Ready To Play";
            smallText = "";
            showSmallText = 0;
            playButtonType = 0;
            process_phase = 6;
            Application.Quit();
        }
        else
        {
            process_in_progress = false;
            patch_download_mode = false;
            progress = 1;
            bigText = "Ready To Play";
            smallText = "";
            showSmallText = 0;
            playButtonType = 0;
            process_phase = 6;
        }
	}

    public void Show64BitError()
    {
        Window64Bit.SetActive(true);
    }

    public void Cancel64Bit()
    {
        Window64Bit.SetActive(false);
    }

    public void Go64Bit()
    {
        Window64Bit.SetActive(false);
        PlayClicked();
    }

    /// <summary>
    /// Set by AutoPlay so that ResetPlay quits after the automatic launch.
    /// </summary>
    bool AutoLaunching = false;

    /// <summary>
    /// Launches without a click after patching when the manifest requested autolaunch. It acts only
    /// on macOS and only when launchers carry architecture attributes; it sets AutoLaunching and
    /// then calls PlayClicked.
    /// </summary>
    public void AutoPlay()
    {
        if (arch_supported)
        {
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                AutoLaunching = true;
                string new_client_type = "";
                int item_spot = 0;
                bool found = false;
                for (int i = 0; i < launch_arch.Count; i++)
                {
                    if (!found)
                    {
                        new_client_type = launch_arch[scrollSelected].ToString();
                        if ((new_client_type == "x64") && (game_client_type == "wine"))
                        {
                            item_spot = i;
                            found = true;
                        }
                        else if ((new_client_type != "x64") || (game_client_type != "wine"))
                        {
                            item_spot = i;
                            found = true;
                        }
                    }
                }
                scrollSelected = item_spot;
                PlayClicked();
            }

        }
    }
    

    /// <summary>
    /// Applies the same architecture rules used to grey rows. A refused row opens the 64-bit
    /// window, whose Go64Bit button launches it anyway. In any mode other than 0 the click goes
    /// straight to PlayClicked.
    /// </summary>
    public void PlayClickedInterrupt()
	{
		if (playButtonType == 0)
		{
			string launch_architecture = "";
			if (scrollSelected < launch_name.Count)
			{
				launch_architecture = launch_arch[scrollSelected].ToString();
			}
			else
			{
				launch_architecture = dev_launch_arch[scrollSelected - launch_name.Count].ToString();
			}

			bool go = true;
			if (arch_supported && !arch_allowed)
			{
				if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
				{
                    if (launch_architecture != "x64")
                    {
                        go = false;
                    }
				}
			}
			if (arch_supported &&  game_client_type != "wine")
			{
				if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
				{
                    if (launch_architecture != "x64")
                    {
                        go = true;
                    }
					else
					{
						go = false;
                    }
				}
			}
			if (arch_supported && game_client_type == "wine")
			{
				if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
				{
                    if (launch_architecture == "Legacy-x86")
                    {
                        go = false;
                    }
				}
			}
			if (go)
			{
				PlayClicked();
			}
			else
			{
				Show64BitError();
			}
		}
		else
		{
			PlayClicked();
		}
	}

	/// <summary>
	/// In mode 0 it starts the selected launcher with its params and any saved custom command line,
	/// using a method that depends on the platform and client type. Mode 1 stops all processing and
	/// switches to the exit button; mode 2 quits; mode 3 ignores the click.
	/// </summary>
	public void PlayClicked()
	{
		if (playButtonType == 0)
		{
            string thisname = "";
            string thisexec = "";
            string thisparams = "";
            if (scrollSelected < launch_name.Count)
			{
                thisname = launch_name[scrollSelected].ToString();
                thisexec = launch_exec[scrollSelected].ToString();
                thisparams = launch_params[scrollSelected].ToString();
            }
			else
			{
				UnityEngine.Debug.Log("Selected: " + (scrollSelected - launch_name.Count).ToString());

                thisname = dev_launch_name[scrollSelected - launch_name.Count].ToString();
                thisexec = dev_launch_exec[scrollSelected - launch_name.Count].ToString();
                thisparams = dev_launch_params[scrollSelected - launch_name.Count].ToString();
			}
			bigText = "Launching " + thisname;

			playButtonType = 3;
			// Leaves the button in the launching state for 10 seconds before ResetPlay returns it
			// to play or quits.
			Invoke("ResetPlay", 10f);

			Process proc = new Process();
			string optparam = "";
			string customparam = "";
			if (scrollSelected < launch_name.Count)
			{
				customparam = GetCommandLine(launch_name[scrollSelected].ToString());
			}
			else
			{
				customparam = GetCommandLine(dev_launch_name[scrollSelected - launch_name.Count].ToString());
			}

			if ((customparam != "") && (customparam != null))
			{
				optparam = " " + customparam;
			}

			if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
			{
				if (game_client_type == "wine")
				{
					// Wine launch: writes islandrum.sh into cohPath. The script sets PATH with
					// /usr/local/bin appended, WINEARCH=win64 and a WINEPREFIX of ~/.privatewine,
					// changes into the game folder and runs the Wine binary on the quoted
					// executable with its params. The script is made executable and run through
					// /bin/sh.
					string USERNAME = System.Environment.GetEnvironmentVariable("USER");
                    string HOMEDIR = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/.privatewine";

                    string dirName = new DirectoryInfo(cohPath).Name;

                    string FIXcohPath = originalPath.TrimEnd('/');

                    string options = "\"" + FIXcohPath + "/" + thisexec + "\" " + thisparams;
					if (optparam != "")
					{
						options = options + " " + optparam;
					}

					string rawpath = System.Environment.GetEnvironmentVariable("PATH") + ":/usr/local/bin";

					string updatedWinePath = originalPath + MainWinePath;

					if (File.Exists(PlayerPrefs.GetString("winePath")))
					{
						updatedWinePath = PlayerPrefs.GetString("winePath");
					}

					// Semicolons are backslash-escaped before the command goes into the script.
					string nOptions = options.Replace(";", "\\;");

					string shcontents = "";
					shcontents = shcontents + "#/bin/sh\n";
					shcontents = shcontents + "export PATH=" + rawpath + "\n";
					shcontents = shcontents + "export WINEARCH=win64\n";
					shcontents = shcontents + "export WINEPREFIX=" + HOMEDIR + "\n";
					shcontents = shcontents + "USE=\"-cups\"\n";
					shcontents = shcontents + "cd \"" + FIXcohPath + "\"\n";
					shcontents = shcontents + updatedWinePath + " " + nOptions + "\n";

					stream = new FileStream(cohPath + "islandrum.sh", FileMode.Create);
					StreamWriter writerx = new StreamWriter(stream, System.Text.Encoding.ASCII);
					writerx.Write(shcontents);
					writerx.Close();
					stream = null;
					Process.Start("chmod", "+x " + cohPath + "islandrum.sh").WaitForExit();

					proc.StartInfo.FileName = "/bin/sh";
					proc.StartInfo.Arguments = "-c " + cohPath + "islandrum.sh";
					UnityEngine.Debug.Log("Commandline: " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);

					proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					proc.StartInfo.UserName = USERNAME;
					proc.StartInfo.CreateNoWindow = false;
					proc.StartInfo.UseShellExecute = false;
					proc.EnableRaisingEvents = true;
					proc.StartInfo.WorkingDirectory = FIXcohPath.Replace(" ", "\\ ");

					proc.Start();
				}
				else if (game_client_type == "wineskin")
				{
					string USERNAME = System.Environment.GetEnvironmentVariable("USER");

					cohPath = originalPath + "/Contents/Resources/drive_c/Program Files/coh";

					infoPlistPath = originalPath + "/Contents/Info.plist";
					UnityEngine.Debug.Log("InfoPlistPath: " + infoPlistPath);
					Hashtable m_dict = new Hashtable();

					if (PListManager.ParsePListFile(infoPlistPath, ref m_dict))
					{
						customparam = thisparams;
						if (optparam != "")
						{
							customparam = customparam + " " + optparam;
						}

						m_dict["Program Flags"] = customparam;

						UnityEngine.Debug.Log("Shell Command: " + thisexec.Replace("\\", "/"));
						m_dict["Program Name and Path"] = "/Program Files/coh/" + thisexec.Replace("\\", "/");

						if (PListManager.SavePlistToFile(infoPlistPath, m_dict))
						{
							proc.StartInfo.FileName = "/bin/sh";
							proc.StartInfo.Arguments = "-c 'open " + originalPath.Replace(" ", "\\ ") + "'";
							proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
							proc.StartInfo.UserName = USERNAME;
							proc.StartInfo.CreateNoWindow = true;
							proc.StartInfo.UseShellExecute = false;
							proc.EnableRaisingEvents = true;
							proc.StartInfo.WorkingDirectory = originalPath.Replace(" ", "\\ ");
							UnityEngine.Debug.Log(thisname + ": " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);
							proc.Start();
						}
						else
						{
							smallText = "Error Saving Plist";
							showSmallText = 1;
						}
					}
					else
					{
						smallText = "Error Loading Plist";
						showSmallText = 1;
					}
					m_dict = null;
				}
				else if (game_client_type == "cider")
                {
					string HOMEDIR = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/.privatewine";
					
					string USERNAME = System.Environment.GetEnvironmentVariable("USER");

					originalPath = "/Applications/City of Heroes.app";
					cohPath = originalPath + "/Contents/Resources/transgaming/c_drive/coh";
					string ciderapp = originalPath + "/Contents/MacOS/Cider";

					customparam = " -- " + thisexec.Replace("\\", "/") + " " + thisparams;



					if (optparam != "")
					{
						customparam = customparam + " " + optparam;
					}



					proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					proc.StartInfo.FileName = ciderapp;
					proc.StartInfo.Arguments = customparam;
					proc.StartInfo.CreateNoWindow = true;
					proc.StartInfo.UseShellExecute = false;
					UnityEngine.Debug.Log(thisname + ": " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);
					proc.Start();
				}
				else
				{
					smallText = "Unable to detect game client type";
				}
			}
			else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
			{
				// Windows: starts the executable from originalPath with backslash paths, appending
				// the optional-content params and the custom command line.
				customparam = thisparams;
				if (PlayerPrefs.GetString("optionalContent") == "yes")
				{
					customparam = customparam + " " + optionalStartupString;
				}
				customparam = customparam + " " + optparam;
				proc.StartInfo = new ProcessStartInfo(originalPath.Replace("/", "\\") + "\\" + thisexec.Replace("/", "\\"));
				proc.StartInfo.WorkingDirectory = originalPath.Replace("/", "\\");
				proc.StartInfo.Arguments = customparam;
				UnityEngine.Debug.Log(thisname + ": " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);
				proc.Start();
				if (!proc.WaitForInputIdle())
				{
					bigText = "Error Launching Game";
				}
			}
            else if (Application.platform == RuntimePlatform.LinuxPlayer)
            {
                // Linux: writes islandrum.sh with the same Wine environment as macOS, but its last
                // line runs /bin/sh -c with the winePath preference followed by the executable and
                // its params.
                string HOMEDIR = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/.privatewine";
                string USERNAME = System.Environment.GetEnvironmentVariable("USER");

                string dirName = new DirectoryInfo(cohPath).Name;

                string FIXcohPath = originalPath.TrimEnd('/');

                string options = "\"" + FIXcohPath + "/" + thisexec + "\" " + thisparams;
                if (optparam != "")
                {
                    options = options + " " + optparam;
                }

                string rawpath = System.Environment.GetEnvironmentVariable("PATH") + ":/usr/local/bin";

                string updatedWinePath = PlayerPrefs.GetString("winePath");

                string osa_options = "-c '" + updatedWinePath + " " + options + "'";

                string app = "/bin/sh";
                string nOptions = osa_options.Replace(";", "\\;");

                string shcontents = "";
                shcontents = shcontents + "#/bin/sh\n";
                shcontents = shcontents + "export PATH=" + rawpath + "\n";
                shcontents = shcontents + "export WINEARCH=win64\n";
                shcontents = shcontents + "export WINEPREFIX="+ HOMEDIR+ "\n";
                shcontents = shcontents + "USE=\"-cups\"\n";
                shcontents = shcontents + "cd \"" + FIXcohPath + "\"\n";
                shcontents = shcontents + app + " " + nOptions + "\n";

                stream = new FileStream(cohPath + "/islandrum.sh", FileMode.Create);
                StreamWriter writerx = new StreamWriter(stream, System.Text.Encoding.ASCII);
                writerx.Write(shcontents);
                writerx.Close();
                stream = null;
                Process.Start("chmod", "+x " + cohPath + "islandrum.sh").WaitForExit();

                proc.StartInfo.FileName = "/bin/sh";
                proc.StartInfo.Arguments = "-c " + cohPath + "islandrum.sh";
                UnityEngine.Debug.Log("Commandline: " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);

                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.StartInfo.UserName = USERNAME;
                proc.StartInfo.CreateNoWindow = false;
                proc.StartInfo.UseShellExecute = false;
                proc.EnableRaisingEvents = true;
                proc.StartInfo.WorkingDirectory = FIXcohPath.Replace(" ", "\\ ");

                proc.Start();
            }
        }
		else
		{
			if (playButtonType == 1)
			{
				StopAllCoroutines();
				process_in_progress = false;
				bigText = "Processing Halted";
				smallText = "";
				showSmallText = 0;
				process_phase = 6;
				playButtonType = 2;
				progress = 0;
			}
			else if (playButtonType == 2)
			{
				Application.Quit();
			}
		}
    }

    public void SelectGamePath()
    {
        OpenFileBrowser(LoadFileUsingPath);
    }

    /// <summary>
    /// Creates a file browser under MainCanvas. Its Select button passes the text of the "Path"
    /// field to the callback and then destroys the browser.
    /// </summary>
    void OpenFileBrowser(Action<string> selected)
    {
        GameObject browser = Instantiate(FileBrowserPrefab) as GameObject;
        browser.transform.SetParent(MainCanvas.transform, false);
        browser.name = "FileBrowser";
        browser.transform.Find("Select").gameObject.GetComponent<Button>().onClick.AddListener(() => { selected(browser.transform.Find("Path").gameObject.GetComponent<InputField>().text); Destroy(browser); });
        browser.SetActive(true);
    }


    /// <summary>
    /// Cleans a chosen folder: a trailing ".app" segment is dropped, then trailing dots and
    /// slashes, so "/Applications/coh/X.app" becomes "/Applications/coh". The result is saved as
    /// originalPath and checked with DetectGameClient. On success the hash cache is cleared and
    /// processing reset.
    /// </summary>
    void LoadFileUsingPath(string path)
	{
        UnityEngine.Debug.Log("LoadFileUsingPath");
        if (path != null)
        {
            if (path.Length != 0)
            {
                if (path.EndsWith(".app"))
                {
                    path = path.Substring(0, path.LastIndexOf('/'));
                }
                if (path.EndsWith("."))
                {
                    path = path.TrimEnd('.');
                }
                if (path.EndsWith("/"))
                {
                    path = path.TrimEnd('/');
                }
                UnityEngine.Debug.Log("Corrected Path: [" + path + "]");
                originalPath = path;
                if (betaFlag)
                {
                    PlayerPrefs.SetString("beta-originalPath", originalPath);
                }
                else
                {
                    PlayerPrefs.SetString("originalPath", originalPath);
                }

                PlayerPrefs.Save();

                if (DetectGameClient())
                {
                    DeleteCacheAll();
                    download_status = 0;
                    process_in_progress = false;
                    StopAllCoroutines();
                    if (path_correction)
                    {
                        process_phase = 0;
                    }
                    else
                    {
                        process_phase = 3;
                        showSmallText = 1;
                    }
                }
            }
            else
            {
                UnityEngine.Debug.Log("Invalid path given");
            }
        }
        else
        {
            UnityEngine.Debug.Log("Empty path given");
        }
        // CloseOptionsWindow runs on every path and sets process_phase to 0, so the cycle restarts
        // from the update check.
        CloseOptionsWindow();
    }

    public void SelectDemoFile()
    {
        OpenFileBrowser(LoadDemoFile);
    }

    /// <summary>
    /// Plays a recorded demo through the first launcher of the regular or dev list, with
    /// "-demoplay" and "-disable2d 1". On macOS the file must lie inside cohPath, which is replaced
    /// by "." to form a relative path. WaitForExit blocks the main thread until the game exits,
    /// with Time.timeScale set to 0 meanwhile.
    /// </summary>
    public void LoadDemoFile(string path)
    {
        if (path != "")
        {
            string cohexec;
            string cohparams;
            if (scrollSelected < launch_name.Count)
            {
                cohexec = launch_exec[0].ToString();
                cohparams = launch_params[0].ToString();
            }
            else
            {
                cohexec = dev_launch_exec[0].ToString();
                cohparams = dev_launch_params[0].ToString();
            }
            Process proc = new Process();
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                string setDemo = path.Replace(cohPath, ".");
                if (setDemo == path)
                {
                    ErrorWindowOpen("Only files inside the Game Path can be displayed.");
                    return;
                }

                string filedemo = setDemo;

                if (game_client_type == "wine")
                {
                    string dirName = new DirectoryInfo(cohPath).Name;

                    string appname = "/Applications/" + dirName;
                    string the_options = appname.Replace(" ", "\\ ") + "/" + cohexec + " " + cohparams + " -demoplay \"" + filedemo + "\" -disable2d 1";

                    string rawpath = System.Environment.GetEnvironmentVariable("PATH") + ":/usr/local/bin";
                    string USERNAME = System.Environment.GetEnvironmentVariable("USER");
                    string HOMEDIR = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/.privatewine";


                    proc.StartInfo.EnvironmentVariables["PATH"] = rawpath;
                    proc.StartInfo.FileName = "/bin/sh";
                    proc.StartInfo.Arguments = "-c '" + originalPath + MainWinePath + the_options + "'";
                    proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    proc.StartInfo.UserName = USERNAME;
                    proc.StartInfo.EnvironmentVariables["PATH"] = rawpath;
                    proc.StartInfo.EnvironmentVariables.Remove("WINEARCH");
                    proc.StartInfo.EnvironmentVariables.Remove("WINEPREFIX");
                    proc.StartInfo.EnvironmentVariables.Add("WINEARCH", "win64");
                    proc.StartInfo.EnvironmentVariables.Add("WINEPREFIX", HOMEDIR);
                    proc.StartInfo.CreateNoWindow = false;
                    proc.StartInfo.UseShellExecute = false;
                    proc.EnableRaisingEvents = true;
                    proc.StartInfo.WorkingDirectory = appname.Replace(" ", "\\ ");
                    UnityEngine.Debug.Log("Demo Launch: " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);
                    proc.Start();
                    Time.timeScale = 0f;
                    proc.WaitForExit();
                    Time.timeScale = 1f;
                }
                else if (game_client_type == "wineskin")
                {
                    infoPlistPath = originalPath + "/Contents/Info.plist";
                    Hashtable m_dict = new Hashtable();

                    if (PListManager.ParsePListFile(infoPlistPath, ref m_dict))
                    {
                        bool optionals = (PlayerPrefs.GetString("optionalContent") == "yes");
                        cohparams = cohparams + " -demoplay \"" + filedemo + "\" -disable2d 1";
                        if (optionals)
                        {
                            cohparams = cohparams + " " + optionalStartupString;
                        }
                        m_dict["Program Flags"] = cohparams;
                        m_dict["Program Name and Path"] = "/Program Files/coh/" + cohexec;

                        if (PListManager.SavePlistToFile(infoPlistPath, m_dict))
                        {
                            proc.StartInfo.FileName = "/bin/sh";
                            proc.StartInfo.Arguments = "-c 'open " + originalPath.Replace(" ", "\\ ") + "'";
                            proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                            proc.StartInfo.CreateNoWindow = true;
                            proc.StartInfo.UseShellExecute = true;
                            proc.EnableRaisingEvents = true;
                            proc.Start();
                        }
                        else
                        {
                            smallText = "Error Saving Plist";
                            showSmallText = 1;
                        }
                    }
                    else
                    {
                        smallText = "Error Loading Plist";
                        showSmallText = 1;
                    }
                    m_dict = null;
                }

            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                // The browser path has no drive letter, so drives C through H are tried in order
                // and the first one where the file exists is used. If none matches, the demo
                // argument stays empty.
                string fileToDemo = "";
                if (System.IO.File.Exists("C:" + path))
                {
                    fileToDemo = "C:" + path;
                }
                else if (System.IO.File.Exists("D:" + path))
                {
                    fileToDemo = "D:" + path;
                }
                else if (System.IO.File.Exists("E:" + path))
                {
                    fileToDemo = "E:" + path;
                }
                else if (System.IO.File.Exists("F:" + path))
                {
                    fileToDemo = "F:" + path;
                }
                else if (System.IO.File.Exists("G:" + path))
                {
                    fileToDemo = "G:" + path;
                }
                else if (System.IO.File.Exists("H:" + path))
                {
                    fileToDemo = "H:" + path;
                }
                
                if (PlayerPrefs.GetString("optionalContent") == "yes")
                {
                    cohparams = cohparams + " " + optionalStartupString;
                }
                cohparams = cohparams + " -demoplay \"" + fileToDemo + "\" -disable2d 1";
                proc.StartInfo = new ProcessStartInfo(originalPath.Replace("/", "\\") + "\\" + cohexec.Replace("/", "\\"));
                proc.StartInfo.WorkingDirectory = originalPath.Replace("/", "\\");
                proc.StartInfo.Arguments = cohparams;
                UnityEngine.Debug.Log("Demo Launch: " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);
                proc.Start();
                Time.timeScale = 0f;
                proc.WaitForExit();
                Time.timeScale = 1f;
            }
            else if (Application.platform == RuntimePlatform.LinuxPlayer)
            {
                string filedemo = path;

                string app = "wine " + originalPath + "/" + cohexec + " " + cohparams;

                if (PlayerPrefs.GetString("optionalContent") == "yes")
                {
                    app = app + " " + optionalStartupString;
                }
                app = app + " -demoplay \"" + filedemo + "\" -disable2d 1";

                proc.StartInfo.FileName = "/bin/sh";
                proc.StartInfo.Arguments = "-c '" + app + "'";

                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.UseShellExecute = true;
                proc.EnableRaisingEvents = true;
                UnityEngine.Debug.Log("Demo Launch: " + proc.StartInfo.FileName + " " + proc.StartInfo.Arguments);

                proc.Start();
                Time.timeScale = 0f;
                proc.WaitForExit();
                Time.timeScale = 1f;
            }
            proc = null;
        }
    }

    public void OnSelectGamePathButtonClick()
	{
        SelectGamePath();
	}

    public void OnSelectDemoPathButtonClick()
    {
        SelectDemoFile();
    }

    public void GamePathSelectComplete(string response)
    {
        UnityEngine.Debug.Log("Response: " + response);
    }

    string LocateCoHApp(string path)
    {
        string newpath = "";
        
        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
        {
            DirectoryInfo di = new DirectoryInfo(path);

            foreach (var subdir in di.GetDirectories("*.app"))
            {
                if (subdir.Extension.ToString() == ".app")
                {
                    string wineloc = subdir.FullName + "/Wineskin.app";
                    if (File.Exists(wineloc) || Directory.Exists(wineloc))
                    {
                        newpath = subdir.FullName;
                    }
                }
            }
        }
        else
        {
            newpath = path;
        }
        return newpath;
    }

    /// <summary>
    /// Forgets all cached hashes, stops processing and opens the folder browser. A successful pick
    /// restarts the cycle through LoadFileUsingPath.
    /// </summary>
    public void ResetPathClick()
    {
        DeleteCacheAll();
        StopAllCoroutines();
        process_phase = 6;
        UnityEngine.Debug.Log("Choose Path Clicked");
        OnSelectGamePathButtonClick();
    }
    

    /// <summary>
    /// Dispatches main-menu entries by name after closing the menu. "rescan" behaves like
    /// RescanTimer, and the folder entries open the screenshots or demos folder with the platform's
    /// file opener.
    /// </summary>
    public void MenuClick(string type)
    {
        UnityEngine.Debug.Log("Turn Off Main Menu");
        GameMenu.SetActive(false);
        if (type == "manifest")
        {
            ManifestOpen();
        }
        else if (type == "rescan")
        {
            if (!process_in_progress)
            {
                manifest_md5 = "";

                DeleteCache();

                download_status = 0;
                process_in_progress = false;
                StopAllCoroutines();
                process_phase = 3;
                showSmallText = 1;
            }
        }
        else if (type == "resetpath")
        {
            DeleteCacheAll();
            StopAllCoroutines();
            process_phase = 6;
            UnityEngine.Debug.Log("Choose Path Clicked");
            OnSelectGamePathButtonClick();
        }
        else if (type == "forum")
        {
            if (forums_url != "")
            {
                Application.OpenURL(forums_url);
            }
        }
        else if (type == "screenshots")
        {
            Process proc1 = new Process();
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                proc1.StartInfo.FileName = "/bin/sh";
                proc1.StartInfo.Arguments = "-c 'open " + cohPath.Replace(" ", "\\ ") + "/screenshots'";
                proc1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc1.StartInfo.CreateNoWindow = true;
                proc1.StartInfo.UseShellExecute = true;
                proc1.EnableRaisingEvents = true;
                UnityEngine.Debug.Log("Screenshots: " + proc1.StartInfo.FileName + " " + proc1.StartInfo.Arguments);
                proc1.Start();
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                string screencapslocaitonwin = originalPath + "/screenshots";
                proc1.StartInfo.FileName = "C:\\Windows\\system32\\cmd.exe";
                proc1.StartInfo.Arguments = "/cexplorer \"" + screencapslocaitonwin.Replace("/", "\\");
                proc1.StartInfo.WorkingDirectory = originalPath.Replace("/", "\\");
                proc1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc1.StartInfo.CreateNoWindow = true;
                proc1.StartInfo.UseShellExecute = true;
                UnityEngine.Debug.Log("Screenshots: " + proc1.StartInfo.FileName + " " + proc1.StartInfo.Arguments);
                proc1.Start();
            }
            else if (Application.platform == RuntimePlatform.LinuxPlayer)
            {
                proc1.StartInfo.FileName = "/bin/sh";
                proc1.StartInfo.Arguments = "-c 'xdg-open " + originalPath.Replace(" ", "\\ ") + "/screenshots'";
                proc1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc1.StartInfo.CreateNoWindow = true;
                proc1.StartInfo.UseShellExecute = true;
                proc1.EnableRaisingEvents = true;
                UnityEngine.Debug.Log("Screenshots: " + proc1.StartInfo.FileName + " " + proc1.StartInfo.Arguments);
                proc1.Start();
            }
            proc1 = null;
        }
        else if (type == "demorecords")
        {
            Process proc1 = new Process();
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                proc1.StartInfo.FileName = "/bin/sh";
                proc1.StartInfo.Arguments = "-c 'open " + cohPath.Replace(" ", "\\ ") + "/client_demos'";
                proc1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc1.StartInfo.CreateNoWindow = true;
                proc1.StartInfo.UseShellExecute = true;
                proc1.EnableRaisingEvents = true;
                UnityEngine.Debug.Log("Demos: " + proc1.StartInfo.FileName + " " + proc1.StartInfo.Arguments);
                proc1.Start();
            }
            else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
            {
                string screencapslocaitonwin = originalPath + "/client_demos";
                proc1.StartInfo.FileName = "C:\\Windows\\system32\\cmd.exe";
                proc1.StartInfo.Arguments = "/cexplorer \"" + screencapslocaitonwin.Replace("/", "\\");
                proc1.StartInfo.WorkingDirectory = originalPath.Replace("/", "\\");
                proc1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc1.StartInfo.CreateNoWindow = true;
                proc1.StartInfo.UseShellExecute = true;
                UnityEngine.Debug.Log("Demos: " + proc1.StartInfo.FileName + " " + proc1.StartInfo.Arguments);
                proc1.Start();
            }
            else if (Application.platform == RuntimePlatform.LinuxPlayer)
            {
                proc1.StartInfo.FileName = "/bin/sh";
                proc1.StartInfo.Arguments = "-c 'xdg-open " + originalPath.Replace(" ", "\\ ") + "/client_demos'";
                proc1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc1.StartInfo.CreateNoWindow = true;
                proc1.StartInfo.UseShellExecute = true;
                proc1.EnableRaisingEvents = true;
                UnityEngine.Debug.Log("Demos: " + proc1.StartInfo.FileName + " " + proc1.StartInfo.Arguments);
                proc1.Start();
            }
            proc1 = null;
        }
        else if (type == "launchdemo")
        {
            OnSelectDemoPathButtonClick();
        }
        else if (type == "options")
        {
            OpenOptionsWindow();
        }
    }

    /// <summary>
    /// Hover handlers for manifest dropdown rows. Leaving the dropdown itself ("menu") closes it.
    /// </summary>
    void ManifestPointerEnter(string type)
    {
        ManifestMenuContent.transform.Find(type).Find("Selected").gameObject.SetActive(true);
    }

    void ManifestPointerExit(string type)
    {
        if (type == "menu")
        {
            ManifestMenu.SetActive(false);
        }
        else
        {
            ManifestMenuContent.transform.Find(type).Find("Selected").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Switches to the chosen manifest, saves it as the default and restarts the manifest step
    /// immediately.
    /// </summary>
    void ManifestMenuClick(string url, string title)
    {
        manifest_default = url;
        manifest_default_name = title;
        SetManifestHistory();

        download_status = 0;
        process_in_progress = false;
        process_phase = 3;
        showSmallText = 1;
        ManifestMenu.SetActive(false);

    }

    /// <summary>
    /// Rebuilds the manifest dropdown with one row per saved manifest, wiring pointer enter and
    /// exit to highlight rows by index name, then shows it.
    /// </summary>
    void BuildManifestMenu()
    {
        for (int i = 0; i < ManifestMenuContent.transform.childCount; i++)
        {
            Destroy(ManifestMenuContent.transform.GetChild(i).gameObject);
        }

        if (manifest_list.Count > 0)
        {
            for (int i = 0; i < manifest_list.Count; i++)
            {
                Hashtable m = new Hashtable();
                m = manifest_list[i] as Hashtable;
                string h_title = m["name"].ToString();
                string h_url = m["url"].ToString();
                string c_menu_item = h_title;
                if (c_menu_item == "")
                {
                    c_menu_item = h_url.Replace("http://", "").Split("/"[0])[0];
                }
                int currentlaunchstop = i;

                GameObject menuitem = Instantiate(ManifestMenuPrefab) as GameObject;
                menuitem.transform.SetParent(ManifestMenuContent.transform, false);
                menuitem.transform.Find("TextButton").gameObject.GetComponent<Text>().text = c_menu_item;
                menuitem.transform.Find("TextButton").gameObject.GetComponent<Button>().onClick.AddListener(() => { ManifestMenuClick(h_url, h_title); });
                menuitem.name = currentlaunchstop.ToString();

                EventTrigger thisTrigger = menuitem.GetComponent<EventTrigger>();
                EventTrigger.Entry thisEntry = new EventTrigger.Entry();
                thisEntry.eventID = EventTriggerType.PointerEnter;
                thisEntry.callback.AddListener((eventData) => { ManifestPointerEnter(currentlaunchstop.ToString()); });
                thisTrigger.triggers.Add(thisEntry);
                EventTrigger.Entry thisEntry2 = new EventTrigger.Entry();
                thisEntry2.eventID = EventTriggerType.PointerExit;
                thisEntry2.callback.AddListener((eventData) => { ManifestPointerExit(currentlaunchstop.ToString()); });
                thisTrigger.triggers.Add(thisEntry2);

                menuitem.SetActive(true);

                thisEntry = null;
                thisEntry2 = null;
            }
        }
        EventTrigger thisTrigger2 = ManifestMenu.GetComponent<EventTrigger>();
        EventTrigger.Entry thisEntry3 = new EventTrigger.Entry();
        thisEntry3.eventID = EventTriggerType.PointerExit;
        thisEntry3.callback.AddListener((eventData) => { ManifestPointerExit("menu"); });
        thisTrigger2.triggers.Add(thisEntry3);

        ManifestMenu.SetActive(true);
    }

    public void PointerEnter(string type)
    {
        GameMenuContent.transform.Find(type).Find("Selected").gameObject.SetActive(true);
    }

    public void PointerExit(string type)
    {
        GameMenuContent.transform.Find(type).Find("Selected").gameObject.SetActive(false);
    }

    /// <summary>
    /// Phase 1 poll for the update XML. On completion it cancels the timeout, then either parses
    /// the XML or, on error, restores the cached host list, reloads the manifest list and moves to
    /// phase 3. The error dialog appears only when a non-default manifest is selected.
    /// update_in_progress blocks re-entry while Update_Process runs.
    /// </summary>
    private void SelfUpdateManifest()
    {
        if (!update_in_progress)
        {
            if (update_load != null)
            {
                if (update_load.isDone)
                {
                    CancelInvoke("UpdateLoadCancel");

                    if (!string.IsNullOrEmpty(update_load.error))
                    {
                        Update_Fail_Process();
                        GetManifestHistory();
                        if (manifest_default != patchurl)
                        {
                            UnityEngine.Debug.Log("Error Occurred Loading Update List");
                            ErrorWindowOpen("Error Downloading Update Manifest");
                        }
                        process_phase = 3;
                    }
                    else
                    {
                        Update_Process();
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(update_load.error))
                {
                    CancelInvoke("UpdateLoadCancel");
                    Update_Fail_Process();
                    GetManifestHistory();
                    if (manifest_default != patchurl)
                    {
                        UnityEngine.Debug.Log("Error Occurred Loading Update List");
                        ErrorWindowOpen("Error Downloading Update Manifest");
                    }
                }
                else
                {
                    CancelInvoke("UpdateLoadCancel");
                    Update_Fail_Process();
                    GetManifestHistory();
                    if (manifest_default != patchurl)
                    {
                        UnityEngine.Debug.Log("Error With Update List URL");
                        ErrorWindowOpen("Error Downloading Update Manifest");
                    }
                    process_phase = 3;
                }
            }
        }
    }

    /// <summary>
    /// Phase 0: detects the client, shows the small status text, enters phase 1 and starts the
    /// update XML request.
    /// </summary>
    private void IdlePhase()
    {
        UnityEngine.Debug.Log("IdlePhase");
        DetectGameClient();
        showSmallText = 1;
        process_phase = 1;
        StartCoroutine(UpdateLoad());
    }

    /// <summary>
    /// Phase 2: moves to the manifest step and runs client detection again before it, since the
    /// self-update check may have been skipped or finished.
    /// </summary>
    private void FileSelectionPhase()
    {
        UnityEngine.Debug.Log("File Selection Phase");
        process_phase = 3;
        download_status = 0;
        DetectGameClient();
    }

    /// <summary>
    /// Phase 4 poll for a "wineskin" package. After the MD5 check it saves the zip to /tmp, unzips
    /// it into /Applications and confirms that CoH.app now exists. On success it resets the cache
    /// and restarts phase 3. Download, hash or extraction failures set errorDialogFail and try
    /// another mirror through Mac_Download.
    /// </summary>
    private void WineskinInstallProcess()
    {
        if (downloading_file != null)
        {
            bigText = "Downloading Wineskin Install";
            showSmallText = 1;
            if (downloading_file.isDone)
            {
                if (!string.IsNullOrEmpty(downloading_file.error))
                {
                    zipFileName = "/Applications/" + downloadName;
                    ErrorWindowOpen("Error Downloading " + Path.GetFileName(zipFileName));
                    errorDialogFail = true;
                    UnityEngine.Debug.Log("File Error: [" + downloading_file.error + "]");

                    smallText = "Download Error"; download_status = 0;
                    StartCoroutine(Mac_Download());
                }
                else
                {
                    string mdfivalue = Md5Sum(downloading_file.downloadHandler.data);
                    if (mdfivalue != "" && currentMD5_mac.ToLower() != "" && mdfivalue == currentMD5_mac.ToLower())
                    {
                        bigText = "Beginning Wineskin Install";
                        download_status = 0;
                        extractDir = "/Applications";
                        zipFileName = "/tmp/" + downloadName;

                        smallText = "Saving " + Path.GetFileName(zipFileName);
                        UnityEngine.Debug.Log("Saving " + zipFileName);

                        try
                        {
                            stream = new FileStream(zipFileName, FileMode.Create);
                            writer = new BinaryWriter(stream);
                            writer.Write(downloading_file.downloadHandler.data);
                            writer.Close();
                            stream = null;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            UnityEngine.Debug.Log("Unauthorized Access Exception at " + zipFileName);
                            ErrorWindowOpen("Unauthorized Access Exception at " + zipFileName);
                            errorDialogFail = false;
                        }
                        catch (Exception)
                        {
                            UnityEngine.Debug.Log("Exception writing " + zipFileName);
                            ErrorWindowOpen("Exception writing " + zipFileName);
                            errorDialogFail = false;
                        }
                        writer = null;
                        smallText = "Extracting " + Path.GetFileName(zipFileName);

                        success = false;
                        Process proc1 = new Process();
                        proc1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        proc1.StartInfo.CreateNoWindow = true;
                        proc1.StartInfo.UseShellExecute = true;
                        proc1.StartInfo.FileName = "unzip";
                        proc1.StartInfo.Arguments = "-o \"" + zipFileName + "\" -d \"" + extractDir + "\"";
                        UnityEngine.Debug.Log(proc1.StartInfo.FileName + " " + proc1.StartInfo.Arguments);
                        proc1.EnableRaisingEvents = true;
                        proc1.Start();
                        proc1.WaitForExit();
                        if (proc1.ExitCode == 0)
                        {
                            success = true;
                        }
                        proc1 = null;

                        originalPath = "/Applications/CoH.app";
                        if ((!Directory.Exists(originalPath)) && (!File.Exists(originalPath)))
                        {
                            success = false;
                        }

                        if (success)
                        {
                            try
                            {
                                smallText = "Deleting Zip " + Path.GetFileName(zipFileName);
                                System.IO.File.Delete(zipFileName);
                            }
                            catch
                            {
                            }
                            process_in_progress = false;
                            patch_download_mode = false;
                            progress = 1;
                            bigText = "Finished Wineskin Install";
                            game_client_type = "wineskin";
                            cohPath = originalPath + "/Contents/Resources/drive_c/Program Files/coh/";
                            smallText = "";
                            showSmallText = 0;
                            playButtonType = 0;
                            manifest_md5 = "";
                            DeleteCache();

                            download_status = 0;
                            process_in_progress = false;
                            StopAllCoroutines();
                            process_phase = 3;
                            showSmallText = 1;
                            if (AutoLaunch)
                            {
                                AutoPlay();
                            }
                        }
                        else
                        {
                            ErrorWindowOpen("Failed Writing " + Path.GetFileName(zipFileName));
                            errorDialogFail = true;
                            UnityEngine.Debug.Log("Failed Writing: [" + downloading_file.error + "]");
                            bigText = "Update Error";
                            smallText = "Failed Writing";
                            download_status = 0;
                            StartCoroutine(Mac_Download());
                        }
                    }
                    else
                    {
                        zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
                        ErrorWindowOpen("MD5 Error Downloading " + Path.GetFileName(zipFileName));
                        errorDialogFail = true;
                        UnityEngine.Debug.Log("MD5 Error: [" + downloading_file.error + "]");
                        bigText = "Update Error";
                        smallText = "MD5 Error";
                        download_status = 0;
                        StartCoroutine(Mac_Download());
                    }
                }
            }    
            else
            {
                if (!string.IsNullOrEmpty(downloading_file.error))
                {
                    zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
                    ErrorWindowOpen("Error Downloading " + Path.GetFileName(zipFileName));
                    errorDialogFail = true;
                    UnityEngine.Debug.Log("File Error: [" + downloading_file.error + "]");

                    smallText = "Download Error";
                    download_status = 0;
                    StartCoroutine(File_Download());
                }
                else
                {
                    progress = downloading_file.downloadProgress;
                }
            }
        }
    }

    int wineinstallcount = 0;

    private void WineInstallPassed()
    {

        if ((wineinstallcount >= 600) && (!File.Exists("/tmp/wineinstallbegan")))
        {
            try
            {
                File.Delete("/tmp/wineinstallbegan");
            }
            catch
            {
            }
            CancelInvoke("WineInstallPassed");
            UnityEngine.Debug.Log("Failed Installing Wine Client");
            ErrorWindowOpen("Failed Installing Wine Client");
            errorDialogFail = false;
        }
        else if (File.Exists("/tmp/wineinstallcomplete"))
        {
            try
            {
                File.Delete("/tmp/wineinstallcomplete");
            }
            catch
            {
            }

            CancelInvoke("WineInstallPassed");
            DetectGameClient();
            process_in_progress = false;
            patch_download_mode = false;
            progress = 1;
            bigText = "Finished Wine Install";
            game_client_type = "wine";
            cohPath = originalPath;
            smallText = "";
            showSmallText = 0;
            playButtonType = 0;
            manifest_md5 = "";
            DeleteCache();

            download_status = 0;
            process_in_progress = false;
            StopAllCoroutines();
            process_phase = 3;
            showSmallText = 1;
            if (AutoLaunch)
            {
                AutoPlay();
            }
        }
        wineinstallcount++;
    }

    Process InstallProcess;
    /// <summary>
    /// Set by ManifestProcess from &lt;autolaunch value="true"&gt;. The install and patch
    /// completion paths call AutoPlay when it is set.
    /// </summary>
    bool AutoLaunch = false;

    void WineInstallCompleted(object sender, System.EventArgs e)
    {
        UnityEngine.Debug.Log("WineInstallCompleted");
        if (InstallProcess.ExitCode == 0)
        {
            process_in_progress = false;
            patch_download_mode = false;
            progress = 1;
            bigText = "Finished Wine Install";
            game_client_type = "wine";
            cohPath = originalPath;
            smallText = "";
            showSmallText = 0;
            playButtonType = 0;
            manifest_md5 = "";
            DeleteCache();

            download_status = 0;
            process_in_progress = false;
            StopAllCoroutines();
            process_phase = 3;
            showSmallText = 1;
            if (AutoLaunch)
            {
                AutoPlay();
            }
        }
        else
        {
            UnityEngine.Debug.Log("Failed Installing Wine Client");
            ErrorWindowOpen("Failed Installing Wine Client");
            errorDialogFail = false;
        }
    }

    /// <summary>
    /// Phase 4 poll for the Wine client package. After the MD5 check it saves the zip into
    /// originalPath, unzips it in place, and treats the install as done when the expected folder
    /// exists. On success the cache is cleared and phase 3 restarts. Failures set errorDialogFail
    /// and retry from another mirror.
    /// </summary>
    private void WineInstallProcess()
    {
        if (downloading_file != null)
        {
            bigText = "Downloading Wine Install";
            showSmallText = 1;

            if (downloading_file.isDone)
            {
                if (!string.IsNullOrEmpty(downloading_file.error))
                {
                    zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
                    ErrorWindowOpen("Error Downloading " + Path.GetFileName(zipFileName));
                    errorDialogFail = true;
                    UnityEngine.Debug.Log("File Error: [" + downloading_file.error + "]");

                    smallText = "Download Error";
                    download_status = 0;
                    StartCoroutine(Mac_Download());
                }
                else
                {
                    string mdfivalue = Md5Sum(downloading_file.downloadHandler.data);
                    UnityEngine.Debug.Log("This MD5 " + mdfivalue);
                    UnityEngine.Debug.Log("Current MD5 " + currentMD5_mac.ToLower());
                    if (mdfivalue != "" && currentMD5_mac.ToLower() != "" && mdfivalue == currentMD5_mac.ToLower())
                    {
                        bigText = "Beginning Wine Install";

                        if (!Directory.Exists(originalPath))
                        {
                            Directory.CreateDirectory(originalPath);
                        }

                        download_status = 0;
                        extractDir = originalPath;
                        zipFileName = extractDir + "/" + downloadName;

                        smallText = "Saving " + Path.GetFileName(zipFileName);

                        try
                        {
                            stream = new FileStream(zipFileName, FileMode.Create);
                            writer = new BinaryWriter(stream);
                            writer.Write(downloading_file.downloadHandler.data);
                            writer.Close();
                            stream = null;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            UnityEngine.Debug.Log("Unauthorized Access Exception at " + zipFileName);
                            ErrorWindowOpen("Unauthorized Access Exception at " + zipFileName);
                            errorDialogFail = false;
                        }
                        catch (Exception)
                        {
                            UnityEngine.Debug.Log("Exception writing " + zipFileName);
                            ErrorWindowOpen("Exception writing " + zipFileName);
                            errorDialogFail = false;
                        }

                        success = false;

                        if (File.Exists(zipFileName))
                        {
                            UnityEngine.Debug.Log("Succeeded writing " + zipFileName);
                            success = true;
                        }
                        else
                        {
                            UnityEngine.Debug.Log("Failed writing " + zipFileName);
                            ErrorWindowOpen("Failed writing " + zipFileName);
                            errorDialogFail = false;
                        }
                        writer = null;

                        smallText = "Extracting " + Path.GetFileName(zipFileName);

                        Process proc1 = new Process();
                        proc1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        proc1.StartInfo.CreateNoWindow = true;
                        proc1.StartInfo.UseShellExecute = true;
                        proc1.StartInfo.FileName = "unzip";
                        proc1.StartInfo.Arguments = "-o \"" + zipFileName + "\" -d \"" + extractDir + "\"";
                        UnityEngine.Debug.Log(proc1.StartInfo.FileName + " " + proc1.StartInfo.Arguments);
                        proc1.EnableRaisingEvents = true;
                        proc1.Start();
                        // Waits at most 300000 ms, five minutes, for unzip. The folder check below
                        // decides success whatever the exit code.
                        proc1.WaitForExit(300000);

                        // The expected folder is the zip name up to its first dot: "client.v2.zip"
                        // gives "client.v2" without the extension, then "client", checked under
                        // extractDir.
                        string[] bits = Path.GetFileNameWithoutExtension(zipFileName).Split('.');
                        if (Directory.Exists(extractDir + "/" + bits[0]))
                        {
                            UnityEngine.Debug.Log("Succeeded Extracting " + zipFileName + " to " + extractDir + "/" + bits[0]);
                            success = true;
                        }
                        else
                        {
                            UnityEngine.Debug.Log("Failed extracting " + zipFileName + " to " + extractDir + "/" + bits[0]);
                            ErrorWindowOpen("Failed extracting " + zipFileName);
                            errorDialogFail = false;

                        }
                        proc1 = null;

                        if (success)
                        {
                            try
                            {
                                smallText = "Deleting Zip " + Path.GetFileName(zipFileName);
                                System.IO.File.Delete(zipFileName);
                            }
                            catch
                            {
                            }
                            process_in_progress = false;
                            patch_download_mode = false;
                            progress = 1;
                            bigText = "Finished Wine Install";
                            game_client_type = "wine";
                            cohPath = originalPath;
                            smallText = "";
                            showSmallText = 0;
                            playButtonType = 0;
                            manifest_md5 = "";
                            DeleteCache();

                            download_status = 0;
                            process_in_progress = false;
                            StopAllCoroutines();
                            process_phase = 3;
                            showSmallText = 1;
                            if (AutoLaunch)
                            {
                                AutoPlay();
                            }
                        }
                        else
                        {
                            ErrorWindowOpen("Failed Writing " + Path.GetFileName(zipFileName));
                            errorDialogFail = true;
                            UnityEngine.Debug.Log("Failed Writing " + zipFileName );
                            bigText = "Update Error";
                            smallText = "Failed Writing";
                            download_status = 0;
                            StartCoroutine(Mac_Download());
                        }
                    }
                    else
                    {
                        zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
                        ErrorWindowOpen("MD5 Error Downloading " + Path.GetFileName(zipFileName));
                        errorDialogFail = true;
                        UnityEngine.Debug.Log("MD5 Error" );
                        bigText = "Update Error";
                        smallText = "MD5 Error";
                        download_status = 0;
                        StartCoroutine(Mac_Download());
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(downloading_file.error))
                {
                    zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
                    ErrorWindowOpen("Error Downloading " + Path.GetFileName(zipFileName));
                    errorDialogFail = true;
                    UnityEngine.Debug.Log("File Error: [" + downloading_file.error + "]");

                    smallText = "Download Error";
                    download_status = 0;
                    StartCoroutine(File_Download());
                }
                else
                {
                    progress = downloading_file.downloadProgress;
                }
            }
        }
    }

    /// <summary>
    /// Phase 1 poll for the self-update download. After the MD5 check it saves the zip, moves the
    /// running app into an "old" folder (except on Windows and in the macOS editor), extracts the
    /// new build, deletes the zip, records the leftovers for Start to remove, launches the new
    /// build or the Windows self-extractor, and quits.
    /// </summary>
    private void SelfUpdateComplete()
    {
        if (downloading_file != null)
        {
            currentAppNameNew = "";

            if (downloading_file.isDone)
            {
                if (!string.IsNullOrEmpty(downloading_file.error))
                {
                    zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
                    ErrorWindowOpen("Error Downloading " + Path.GetFileName(zipFileName));
                    errorDialogFail = true;
                    UnityEngine.Debug.Log("File Error: [" + downloading_file.error + "]");

                    smallText = "Download Error";
                    download_status = 0;
                    StartCoroutine(File_Download());
                }
                else
                {
                    string mdfivalue = Md5Sum(downloading_file.downloadHandler.data);
                    if (mdfivalue != "" && currentMD5_self.ToLower() != "" && mdfivalue == currentMD5_self.ToLower())
                    {
                        bigText = "Beginning Update";

                        // The "old" holding folder is created only off Windows. On Windows the zip
                        // goes into the current directory instead.
                        if ((Application.platform != RuntimePlatform.WindowsPlayer) && (Application.platform != RuntimePlatform.WindowsEditor))
                        {
                            smallText = "Creating Holding Area"; System.IO.Directory.CreateDirectory(Directory.GetCurrentDirectory() + "/old");
                        }

                        if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                        {
                            currentAppName = Directory.GetCurrentDirectory() + "/" + currentAppName_Mac;
                            currentAppNameNew = Directory.GetCurrentDirectory() + "/" + downloadFilename;
                        }
                        else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
                        {
                            currentAppName = Directory.GetCurrentDirectory() + "\\" + currentAppName_Win;
                            currentAppNameNew = Directory.GetCurrentDirectory() + "\\" + downloadFilename;
                        }
                        else if  (Application.platform == RuntimePlatform.LinuxPlayer)
                        {
                            currentAppName = Directory.GetCurrentDirectory() + "/" + currentAppName_Lin;
                            currentAppNameNew = Directory.GetCurrentDirectory() + "/" + downloadFilename;
                        }

                        download_status = 0;
                        extractDir = Directory.GetCurrentDirectory();
                        zipFileName = "";
                        if ((Application.platform == RuntimePlatform.WindowsPlayer) || (Application.platform == RuntimePlatform.WindowsEditor))
                        {
                            zipFileName = Directory.GetCurrentDirectory() + "\\" + downloadName;
                        }
                        else
                        {
                            zipFileName = Directory.GetCurrentDirectory() + "/" + "old" + "/" + downloadName;
                        }

                        smallText = "Saving " + Path.GetFileName(zipFileName);

                        try
                        {
                            stream = new FileStream(zipFileName, FileMode.Create);
                            writer = new BinaryWriter(stream);
                            writer.Write(downloading_file.downloadHandler.data);
                            writer.Close();
                            stream = null;
                        }
                        catch (UnauthorizedAccessException)
                        {
                            UnityEngine.Debug.Log("Unauthorized Access Exception at " + zipFileName);
                            ErrorWindowOpen("Unauthorized Access Exception at " + zipFileName);
                            errorDialogFail = false;
                        }
                        catch (Exception)
                        {
                            UnityEngine.Debug.Log("Exception writing " + zipFileName);
                            ErrorWindowOpen("Exception writing " + zipFileName);
                            errorDialogFail = false;
                        }
                        writer = null;

                        if ((Application.platform != RuntimePlatform.WindowsPlayer) && (Application.platform != RuntimePlatform.WindowsEditor))
                        {
                            smallText = "Moving Original App";

                            if (Application.platform != RuntimePlatform.OSXEditor)
                            {
                                try
                                {
                                    moveTo = Directory.GetCurrentDirectory() + "/old/" + Path.GetFileName(currentAppName);
                                    File.Move(currentAppName, moveTo);
                                    if (Application.platform == RuntimePlatform.LinuxPlayer)
                                    {
                                        if (betaFlag)
                                        {
                                            moveDataTo = Directory.GetCurrentDirectory() + "/old/" + betaAppName + "_Data";
                                            moveDataFrom = Directory.GetCurrentDirectory() + "/" + betaAppName + "_Data";
                                        }
                                        else
                                        {
                                            moveDataTo = Directory.GetCurrentDirectory() + "/old/" + appName + "_Data";
                                            moveDataFrom = Directory.GetCurrentDirectory() + "/" + appName + "_Data";
                                            
                                        }
                                        File.Move(moveDataFrom, moveDataTo);
                                    }
                                }
                                catch
                                {
                                    UnityEngine.Debug.Log("Moving Old Files Failed (not important)");
                                }
                            }
                        }
                        smallText = "Extracting " + Path.GetFileName(zipFileName);

                        success = false;

                        // Windows extracts in-process with Ionic.Zip, overwriting existing files.
                        // Any entry that throws marks the whole extraction as failed, but the loop
                        // goes on with the remaining entries.
                        if ((Application.platform == RuntimePlatform.WindowsPlayer) || (Application.platform == RuntimePlatform.WindowsEditor))
                        {
                            using (ZipFile zip = ZipFile.Read(zipFileName))
                            {
                                success = true;
                                zip.ExtractExistingFile = ExtractExistingFileAction.OverwriteSilently;
                                zip.ZipErrorAction = ZipErrorAction.Throw;
								foreach(ZipEntry e in zip)
                                {
									try
									{
                                        
										e.Extract(extractDir, ExtractExistingFileAction.OverwriteSilently);
									}
									catch
									{
                                        success = false;
										UnityEngine.Debug.Log("Failed to Unzip: " + e.FileName);
									}
								}
							}
						}
						else
						{
							Process proc1 = new Process();
							proc1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
							proc1.StartInfo.CreateNoWindow = true;
							proc1.StartInfo.UseShellExecute = true;
							proc1.StartInfo.FileName = "unzip";
							proc1.StartInfo.Arguments = "-o \"" + zipFileName + "\" -d \"" + extractDir + "\"";
							UnityEngine.Debug.Log(proc1.StartInfo.FileName + " " + proc1.StartInfo.Arguments);
							proc1.EnableRaisingEvents = true;
							proc1.Start();
							proc1.WaitForExit();
							if (proc1.ExitCode == 0)
							{
								success = true;
							}
							proc1 = null;
						}

						bigText = "Cleaning Up";

						if (success)
						{
                            try
                            {
                                smallText = "Deleting Zip " + Path.GetFileName(zipFileName);
                                System.IO.File.Delete(zipFileName);
                            }
                            catch
                            {
                            }

                            // The __MACOSX folder that some zip tools add is removed on macOS
                            // after extraction.
                            junkpath = Directory.GetCurrentDirectory() + "/__MACOSX";

                            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
                            {
                                Process proc3 = new Process();
                                
                                proc3.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                                proc3.StartInfo.CreateNoWindow = true;
                                proc3.StartInfo.UseShellExecute = true;
                                proc3.EnableRaisingEvents = true;
                                proc3.StartInfo.FileName = "/bin/sh";
                                proc3.StartInfo.Arguments = "-c 'rm -R " + junkpath.Replace(" ", "\\ ") + "'";
                                UnityEngine.Debug.Log(proc3.StartInfo.FileName + " " + proc3.StartInfo.Arguments);
                                proc3.Start();
                                proc3.WaitForExit();
                                proc3 = null;
                            }

                            if ((Application.platform != RuntimePlatform.WindowsPlayer) && (Application.platform != RuntimePlatform.WindowsEditor) && (Application.platform != RuntimePlatform.OSXEditor))
                            {
                                smallText = "Moving Files";
                                File.Move(extractDir +"/"+ downloadFilename,currentAppNameNew);
                            }
                        
							smallText = "";

							Process proc4 = new Process();
							proc4.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
							proc4.StartInfo.CreateNoWindow = true;
							proc4.StartInfo.UseShellExecute = true;
							proc4.EnableRaisingEvents = true;
							if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
							{
								// The next Start reads DeleteDir and removes the holding folder
								// once this instance has quit.
								PlayerPrefs.SetString("DeleteDir", Directory.GetCurrentDirectory() + "/old/");
								bigText = "Re-Launching...";
								proc4.StartInfo.FileName = "open";
								proc4.StartInfo.Arguments = "-n \"" + currentAppNameNew + "\"";
							}
							else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
							{
								PlayerPrefs.SetString("DeleteFile", Path.GetFileNameWithoutExtension(zipFileName) + ".exe");
								bigText = "Launching Self Extractor...";
								proc4.StartInfo.FileName = "C:\\Windows\\system32\\cmd.exe";
								proc4.StartInfo.Arguments = "/c" + "\"" + Path.GetDirectoryName(zipFileName) + "\\" + Path.GetFileNameWithoutExtension(zipFileName) + ".exe\"";
							}
							else if (Application.platform == RuntimePlatform.LinuxPlayer)
							{
								PlayerPrefs.SetString("DeleteDir", Directory.GetCurrentDirectory() + "/old/");
								bigText = "Re-Launching...";
								proc4.StartInfo.FileName = "/bin/sh";
								proc4.StartInfo.Arguments = "-c '" + currentAppNameNew.Replace(" ", "\\ ") + "'";
							}
							process_phase = 6;
							UnityEngine.Debug.Log(proc4.StartInfo.FileName + " " + proc4.StartInfo.Arguments);
							proc4.Start();
							smallText = "Quitting";
							UnityEngine.Debug.Log("Restarting...");
							Application.Quit();
						}
						else
						{
							ErrorWindowOpen("Error Unzipping " + Path.GetFileName(zipFileName));
							errorDialogFail = true;
							UnityEngine.Debug.Log("Unzip Error: " + zipFileName + ":" + currentAppNameNew + " " + success);
							process_phase = 6;
							download_status = 0;
							bigText = "Update Error";
							smallText = "Unzip Error: " + zipFileName + ":" + currentAppNameNew + " " + success;
						}
					}
					else
					{
						zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
						ErrorWindowOpen("MD5 Error Downloading " + Path.GetFileName(zipFileName));
						errorDialogFail = true;
						UnityEngine.Debug.Log("MD5 Error: [" + downloading_file.error + "]");
                        bigText = "Update Error";
                        smallText = "MD5 Error";
                        download_status = 0;
                        StartCoroutine(File_Download());
                    }
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(downloading_file.error))
				{
                    zipFileName = Directory.GetCurrentDirectory() + "/" + downloadName;
					ErrorWindowOpen("Error Downloading " + Path.GetFileName(zipFileName));
					errorDialogFail = true;
					UnityEngine.Debug.Log("File Error: [" + downloading_file.error + "]");

					smallText = "Download Error";
					download_status = 0;
					StartCoroutine(File_Download());
				}
				else
				{
					progress = downloading_file.downloadProgress;
				}
			}
		}
		else
		{
			download_status = 0;
			UnityEngine.Debug.Log("Error With Update File Download URL");
			ErrorWindowOpen("Error With Update File Download URL");
			process_phase = 6;
		}
	}

	/// <summary>
	/// Phase 3 poll for the manifest request. Success clears the saved copy and processes the new
	/// XML. An error processes the saved copy when one exists and otherwise stops at phase 6.
	/// </summary>
	private void ManifestDownloadPhase()
	{
        if (manifest_load != null)
        {
            if (manifest_load.isDone)
            {
                if (!string.IsNullOrEmpty(manifest_load.error))
                {
                    if (GetXMLCache() != "")
                    {
                        cached_manifest = true;
                        bigText = "Cached Manifest Loaded";
                        smallText = "";
                        download_status = 0;
                        ManifestProcess();
                    }
                    else
                    {
                        cached_manifest = false;
                        process_in_progress = false;
                        bigText = "Error Loading Manifest";
                        smallText = "";
                        UnityEngine.Debug.Log("File Error: [" + manifest_load.error + "]");
                        smallText = "";
                        download_status = 0;
                        process_phase = 6;
                        StopAllCoroutines();
                    }
                }
                else
                {
                    cached_manifest = false;
                    SetXMLCache("");
                    bigText = "Manifest Loaded";
                    smallText = "File Done";
                    download_status = 0;
                    ManifestProcess();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(manifest_load.error))
                {
                    if (GetXMLCache() != "")
                    {
                        cached_manifest = true;
                        bigText = "Cached Manifest Loaded";
                        smallText = "";
                        download_status = 0;
                        ManifestProcess();
                    }
                    else
                    {
                        cached_manifest = false;
                        process_in_progress = false;
                        bigText = "Error Loading Manifest";
                        smallText = "";
                        UnityEngine.Debug.Log("File Error: [" + manifest_load.error + "]");
                        smallText = "";
                        download_status = 0;
                        process_phase = 6;
                        StopAllCoroutines();
                    }
                }
                else
                {
                    progress = manifest_load.downloadProgress;
                }
            }
        }
        else
        {
            cached_manifest = false;
            download_status = 0;
            UnityEngine.Debug.Log("Error With Manifest URL");
            ErrorWindowOpen("Error With Manifest URL");
            manifest_load = null;
        }
	}

	/// <summary>
	/// Phase 5 poll for one patch file. A download matching currentMD5 is written under cohPath
	/// (directories created as needed), its hash is cached and saved, and both counters advance.
	/// Download errors or a hash mismatch start Patch_Download again, which tries the next
	/// remaining mirror of the same file.
	/// </summary>
	private void PatchDownloadPhase()
	{
		if (downloading_file != null)
		{
			if (downloading_file.isDone)
			{
				if (!string.IsNullOrEmpty(downloading_file.error))
				{
                    UnityEngine.Debug.Log("Download Failed: " + downloading_file.url);

                    if (cohPath == "")
                    {
                        cohPath = originalPath;
                    }   
                    saveFileName = cohPath + "/" + currentSaveName;
					UnityEngine.Debug.Log("Download Error: [" + downloading_file.error + "]");

					smallText = "Download Error";
					download_status = 0;
					StartCoroutine(Patch_Download());
				}
				else
				{
                    UnityEngine.Debug.Log("Download Done: ");
					thisMD5 = Md5Sum(downloading_file.downloadHandler.data);
                    UnityEngine.Debug.Log("Finished Download [" + patch_download_number + "]:  " + currentSaveName + "   MD5: " + thisMD5.ToLower() + "   Compare: " + currentMD5.ToLower());
					if (thisMD5 != "" && currentMD5 != "" && thisMD5.ToLower() == currentMD5.ToLower())
					{
						download_status = 0;
                        if (cohPath == "")
                        {
                            cohPath = originalPath;
                        }   
                        saveFileName = cohPath + "/" + currentSaveName;
						// The save path is checked again against the game folder. A file outside
						// it is skipped: the queue advances, but total_downloaded does not.
						if (!IsInsideFolder(cohPath, currentSaveName))
						{
							UnityEngine.Debug.Log("Skipping File Outside Game Path: " + currentSaveName);
							ErrorWindowOpen("Skipping File Outside Game Path: " + currentSaveName);
							patch_download_number++;
							return;
						}
						smallText = "Saving File " + System.IO.Path.GetFileName(saveFileName);
						UnityEngine.Debug.Log("Saving File: " + saveFileName);
						if (!Directory.Exists(System.IO.Path.GetDirectoryName(saveFileName)))
						{
							Directory.CreateDirectory(System.IO.Path.GetDirectoryName(saveFileName));
						}

						try
						{
							stream = new FileStream(saveFileName, FileMode.Create);
							writer = new BinaryWriter(stream);
							writer.Write(downloading_file.downloadHandler.data);
							writer.Close();
							stream = null;
						}
						catch (UnauthorizedAccessException)
						{
							UnityEngine.Debug.Log("Unauthorized Access Exception at " + saveFileName);
							ErrorWindowOpen("Unauthorized Access Exception at " + saveFileName);
							errorDialogFail = true;
						}
						catch (Exception e)
						{
							UnityEngine.Debug.Log("Exception writing " + saveFileName + ": " + e.Message);
							ErrorWindowOpen("Exception " + e.Message + " at " + saveFileName);
							errorDialogFail = true;
							exceptionOccurred = true;
						}

                        if (!File.Exists(saveFileName))
                        {
                            UnityEngine.Debug.Log("Failed Writing " + saveFileName);
                            ErrorWindowOpen("Failed Writing " + saveFileName);
                            errorDialogFail = true;
                            exceptionOccurred = true;
                        }

                        writer = null;
						SetCacheItem(currentSaveName, thisMD5, manifest_default);
						SetCache();
						total_downloaded++;
						patch_download_number++;
					}
					else
					{
						saveFileName = cohPath + "/" + currentSaveName;
						UnityEngine.Debug.Log("MD5 Error: [" + downloading_file.error + "]");

						smallText = "MD5 Error";
						download_status = 0;
						StartCoroutine(Patch_Download());
					}
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(downloading_file.error))
				{
					if (cohPath == "")
					{
						cohPath = originalPath;
					}
					saveFileName = cohPath + "/" + currentSaveName;
					UnityEngine.Debug.Log("File Error: [" + downloading_file.error + "]");

					smallText = "Download Error";
					download_status = 0;
					StartCoroutine(Patch_Download());
				}
				else
				{
					progress = downloading_file.downloadProgress;
				}

			}
		}
		else
		{
			download_status = 0;
			UnityEngine.Debug.Log("Patch URL Error");
		}
	}

	/// <summary>
	/// Starts the next queued file when no download is active, copying its mirror table so that
	/// removals do not affect patch_url. After the last file, "Ready To Play" is shown only if
	/// every queued file was written. Otherwise phase 0 restarts the cycle. Example: 3 queued and 2
	/// written gives "Pausing Before Rescan".
	/// </summary>
	private void PatchRunPhase()
	{
		if (patch_name != null)
		{
			if (patch_download_number < patch_name.Count)
			{
				bigText = "Downloading Files [" + (patch_download_number + 1).ToString() + "/" + patch_name.Count.ToString()+"]";
				// Counts the file being started, so with 4 files the second bar shows 0.25 while
				// file 1 downloads.
				process_progress = (float)((float)(patch_download_number + 1) / (float)patch_name.Count);
				UnityEngine.Debug.Log("Patch_download_number: " + patch_download_number.ToString() + "  Patch Name Count: " + patch_name.Count.ToString());
				currentMD5 = patch_md5[patch_download_number].ToString();
				currentSaveName = patch_name[patch_download_number].ToString();
				smallText = "Downloading " + currentSaveName;

                Hashtable check_urls = patch_url[patch_download_number] as Hashtable;
                patchurls = new Hashtable();
                foreach (int kvp in check_urls.Keys)
                {
                    patchurls.Add(kvp, check_urls[kvp]);
                }
                check_urls = null;

                StartCoroutine(Patch_Download());
            }
			else
			{
				if (total_downloaded >= patch_name.Count)
				{
					if (betaFlag)
					{
						PlayerPrefs.SetString("beta-patchingcompleted", "yes");
					}
					else
                    {
						PlayerPrefs.SetString("patchingcompleted", "yes");
					}
					process_in_progress = false;
					patch_download_mode = false;
					progress = 1;
					bigText = "Ready To Play";
					smallText = "";
					showSmallText = 0;
					playButtonType = 0;
					process_phase = 6;
                    if (AutoLaunch)
                    {
                        AutoPlay();
                    }
				}
				else
				{
					process_in_progress = false;
					patch_download_mode = false;
					progress = 1;
					bigText = "Pausing Before Rescan";
					smallText = "";
					showSmallText = 0;
					playButtonType = 0;
					process_phase = 0;
				}
			}
		}
		else
		{
			UnityEngine.Debug.Log("Patch List Corrupted");
			ErrorWindowOpen("Patch List Corrupted");
		}
	}

	/// <summary>
	/// Per-frame driver. It refreshes the bars, the game list, the button sprite and the status
	/// labels, then dispatches on process_phase. Patch_Download and ManifestLoad set
	/// download_status 1 before yielding, so a phase that starts a request can already be polled by
	/// a later check in the same frame.
	/// </summary>
	void Update()
	{
		if (progress > 0.99f)
		{
			progress = 1;
		}

		if (patch_download_mode)
		{
            SplitBar.SetActive(true);
            MainBar.SetActive(false);

            ProgressBarDouble1.GetComponent<Image>().fillAmount =Mathf.Clamp01(progress);
            ProgressBarDouble2.GetComponent<Image>().fillAmount =Mathf.Clamp01(process_progress);

        }
        else
		{
            SplitBar.SetActive(false);
            MainBar.SetActive(true);
            ProgressBarSingle.GetComponent<Image>().fillAmount = Mathf.Clamp01(progress);
        }

		if (GameScrollContent.transform.childCount > 0)
		{
			GameScroll.SetActive(true);
			GameScrollBar.SetActive(true);
			GameScrollScanning.SetActive(false);
		}
		else
		{
			GameScrollScanning.SetActive(true);
			GameScroll.SetActive(false);
			GameScrollBar.SetActive(false);
		}

		if (playButtonType == 0)
		{
			currentPlayButton = playButtonTexture;
		}
		else if (playButtonType == 1)
		{
			currentPlayButton = cancelButtonTexture;
		}
		else if (playButtonType == 2)
		{
			currentPlayButton = exitButtonTexture;
		}
        else if (playButtonType == 3)
        {
            currentPlayButton = launchButtonTexture;
        }

        asset_PlayButton.GetComponent<Button>().image.sprite = currentPlayButton;

        asset_MainStatus.GetComponent<Text>().text = bigText;

		if (showSmallText == 1)
		{
			if (download_status == 1)
			{
				displaySmallText = smallText + " " + (progress * 100).ToString("F0") + "%";
			}
			else
			{
				displaySmallText = smallText;
			}
			asset_SubStatus.GetComponent<Text>().text = displaySmallText;
		}
		else
		{
			asset_SubStatus.GetComponent<Text>().text = "";
		}
		if (betaFlag)
		{
			if (mac_version() >= 10.15f)
			{
				asset_BuildBumber.GetComponent<Text>().text = "Catalina Beta " + Application.version;
			}
			else if (mac_version() < 10.11f)
			{
				asset_BuildBumber.GetComponent<Text>().text = "Legacy Beta " + Application.version;
			}
			else
			{
				asset_BuildBumber.GetComponent<Text>().text = "Beta " + Application.version;
			}
		}
		else
		{
			if (mac_version() >= 10.15f)
			{
				asset_BuildBumber.GetComponent<Text>().text = "Catalina Version " + Application.version;
			}
			else if (mac_version() < 10.11f)
			{
				asset_BuildBumber.GetComponent<Text>().text = "Legacy Version " + Application.version;
			}
			else
			{
				asset_BuildBumber.GetComponent<Text>().text = "Version " + Application.version;
			}
		}
		if (manifest_name != "" && manifest_name != null)
		{
			asset_ServerTitle.SetActive(true);
			asset_ServerTitleText.text = manifest_name;
		}
		else
        {
            if (process_phase == 6)
            {
                asset_ServerTitle.SetActive(false);
            }
        }

        // Phases 0, 2 and 3 start work. Phase 3 starts a new manifest load only while none is in
        // progress.
        if (process_phase == 0)
		{
			IdlePhase();
		}
		else if (process_phase == 2)
		{
			FileSelectionPhase();
		}
		else if (process_phase == 3)
		{
			if (!process_in_progress)
			{
                exceptionOccurred = false;
                process_in_progress = true;

                StartCoroutine(ManifestLoad());
			}
		}


		// Polling handlers are picked by phase and download_status, so only one of these three
		// runs per frame.
		if (process_phase == 1 && download_status == 0)
        {
            SelfUpdateManifest();
        }
        else if (download_status == 1 && process_phase == 4)
        {
            if (client_download_type == "wine")
            {
                WineInstallProcess();
            }
            else
            {
                WineskinInstallProcess();
            }
        }
        else if (download_status == 1 && process_phase == 1)
        {
            SelfUpdateComplete();
        }
        


        if (download_status == 1 && process_phase == 3)
		{
			ManifestDownloadPhase();
		}
		if (process_phase == 5 && patch_download_mode && download_status != 1)
		{
			PatchRunPhase();
		}
		if (download_status == 1 && process_phase == 5)
		{
			PatchDownloadPhase();
		}
		if (GUIcomplete == 1)
		{
			GUIcomplete = 2;
		}


        // Drives every icon loader that has not finished yet.
        if (image_load.Count > 0)
        {
            for (int i = 0; i < image_load.Count; i++)
            {
                if ((image_load[i] != null) && (!image_load[i].complete))
                {
                    image_load[i].Update();
                }
            }
        }
    }
    
    /// <summary>
    /// Zip error handler that tells Ionic.Zip to skip the entry that failed instead of stopping the
    /// whole extraction.
    /// </summary>
    public static void MyZipError(System.Object sender, ZipErrorEventArgs e)
	{
		UnityEngine.Debug.Log("MyZipError");
		e.CurrentEntry.ZipErrorAction = ZipErrorAction.Skip;
	}


}
