// The host program: plays the engine's part. It builds the scene, runs frames in real time and
// passes on the lines a user types, until standard input ends.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// The one argument is the data folder (default: PersistentData in the current folder).
    /// </summary>
    public static void Main(string[] args)
    {
        // Start builds the whole scene before input is read; the default folder is relative to the
        // current directory and is made absolute in Start.
        Start(args.Length > 0 ? args[0] : "PersistentData");
        ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so it runs on its own thread; IsBackground lets the process end
        // when Main returns even while a read is still waiting.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
            // null marks the end of standard input; Main returns when it dequeues it.
            lines.Enqueue(null);
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        while (true)
        {
            // deltaTime is the time since the last Restart, which covers the 20 ms sleep plus any
            // command handled, so it is usually a little over 0.02 s.
            Engine.Frame((float)clock.Elapsed.TotalSeconds);
            clock.Restart();
            Thread.Sleep(20);
            // One line a frame, so that a frame ends (and its Destroys are done) between two lines.
            if (lines.TryDequeue(out string typed))
            {
                if (typed == null) return;
                // Handle runs between frames inside Engine.Run, so an exception from a command is
                // printed and the loop goes on.
                Engine.Run(() => Handle(typed));
            }
        }
    }

    /// <summary>
    /// Sets the data folder and the StreamingAssets shipped beside the program, then builds the scene.
    /// </summary>
    public static void Start(string dataFolder)
    {
        // Both paths must be set before the first Frame, where the Awake methods run and may read
        // them.
        Application.persistentDataPath = Path.GetFullPath(dataFolder);
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Directory.CreateDirectory(Application.persistentDataPath);

        // Clearing the object list lets Start run again in the same process without objects from
        // the old scene answering Find.
        Engine.Clear();
        // Statics start empty, as in a program just started.
        CampaignManager._instance = null;
        AssetManager._instance = null;

        // AssetManager, MiniatureChooser and the console come before CampaignManager, whose Awake
        // already loads the last campaign.
        new GameObject("Main Camera").AddComponent<Camera>();
        GameObject sun = new GameObject("Directional Light");
        sun.AddComponent<Light>();
        sun.AddComponent<AO_LightManager>();

        // Frame calls every Awake in the order the objects were created, so the creation order
        // below sets the Awake order.
        AssetManager assets = new GameObject("Asset Manager").AddComponent<AssetManager>();
        // Nothing loads a shader here, so an empty one and a material built on it are assigned
        // directly.
        assets.LandonsAwesomeShader = new Shader();
        assets.loadingMat = new Material(assets.LandonsAwesomeShader);
        new GameObject("Network UI").AddComponent<AO_NetworkUI>();

        // A root button with no listener; each copy made from it gets its own empty onClick.
        Button prefab = button("Button Prefab", null, null);
        // Inactive, so Find never returns it, and since Instantiate copies activeSelf, copies also
        // start inactive until they are activated.
        prefab.gameObject.SetActive(false);
        MiniatureChooser miniatures = new GameObject("Miniature Chooser").AddComponent<MiniatureChooser>();
        miniatures.prefabButton = prefab;
        miniatures.layoutArea = child("Miniature List", miniatures.transform);

        EEP_Game_Console console = new GameObject("Game Console").AddComponent<EEP_Game_Console>();
        console.consoleOutput = child("Console Output", console.transform).gameObject.AddComponent<Text>();
        new GameObject("Floaty Notes").AddComponent<FloatyNoteManager>().defaultFont = new Font();
        new GameObject("Local Player").AddComponent<Test_SetupLocalPlayer>();
        new GameObject("Download Tester").AddComponent<DownloadTester>();

        CampaignManager campaigns = new GameObject("Campaign Manager").AddComponent<CampaignManager>();
        // button() gives each button a "Text" child labelled with its name, and this reaches that
        // Text through GetComponentInChildren.
        campaigns.readoutButton = button("My Campaigns", campaigns.transform, campaigns.ButtonToggleCMan).gameObject.GetComponentInChildren<Text>();
        campaigns.wholeArea = child("Campaign Panel", campaigns.transform).gameObject;
        // Campaign Controls sits under Campaign Panel, so hiding the panel also hides the controls
        // through activeInHierarchy.
        campaigns.runningArea = child("Campaign Controls", campaigns.wholeArea.transform).gameObject;
        button("New Campaign", campaigns.runningArea.transform, campaigns.ButtonNewCampaign);
        button("Load Campaign", campaigns.runningArea.transform, campaigns.ButtonLoadCampaign);
        button("Open Campaign Folder", campaigns.runningArea.transform, campaigns.ButtonOpenCampaignDir);
        // field() makes each input read-only, and `type` refuses read-only fields.
        campaigns.campaignNamer = field("Campaign Name", campaigns.wholeArea.transform);
        campaigns.campaignRootDir = field("Campaign Root", campaigns.wholeArea.transform);
        campaigns.campaignVersioner = field("Campaign Version", campaigns.wholeArea.transform);
        campaigns.campaignAuthorizer = field("Campaign Author", campaigns.wholeArea.transform);
        campaigns.campaignDescription = field("Campaign Description", campaigns.wholeArea.transform);
        campaigns.prefabButton = prefab;
        campaigns.layoutArea = child("Campaign List", campaigns.wholeArea.transform);
    }

    /// <summary>
    /// `click NAME`, `type NAME=TEXT`, `show`; any other line goes to the game console.
    /// </summary>
    public static void Handle(string line)
    {
        // "click " is six characters long, so Substring(6) is the rest of the line and may contain
        // spaces, as in "click Open Campaign Folder".
        if (line.StartsWith("click "))
        {
            // Find returns only active objects; among several with that name, it returns the one
            // created first.
            Button clicked = GameObject.Find(line.Substring(6))?.GetComponent<Button>();
            if (clicked == null) Console.WriteLine("No active button " + line.Substring(6));
            else clicked.onClick.Invoke();
        }
        else if (line.StartsWith("type "))
        {
            // Splits at the first '=', so a name cannot contain '=' but the text can. "type
            // Campaign Name=Tomb" gives equals 18 and name Substring(5, 13), "Campaign Name". A
            // line without '=' gives a negative length, and the resulting exception is caught by
            // Engine.Run.
            int equals = line.IndexOf('=');
            string name = line.Substring(5, equals - 5);
            InputField typedInto = GameObject.Find(name)?.GetComponent<InputField>();
            if (typedInto == null || typedInto.readOnly) Console.WriteLine("Can't type into " + name);
            else typedInto.text = line.Substring(equals + 1);
        }
        else if (line == "show")
        {
            // Objects is a snapshot. Only roots start a walk here, because show reaches every
            // child through its parent.
            foreach (GameObject o in Engine.Objects)
            {
                if (o.transform.parent == null) show(o.transform, string.Empty);
            }
        }
        else EEP_Game_Console._instance.runCommand(line);
    }

    static void show(Transform t, string indent)
    {
        // A Text's content is printed first; an InputField's is printed only when there is no
        // Text.
        Text text = t.GetComponent<Text>();
        InputField typed = t.GetComponent<InputField>();
        Console.WriteLine(indent + t.gameObject.name + (t.gameObject.activeSelf ? string.Empty : " (inactive)")
            + (text != null ? ": " + text.text : typed != null ? ": " + typed.text : string.Empty));
        // Each level of depth adds two spaces of indent.
        for (int i = 0; i < t.childCount; i++) show(t.GetChild(i), indent + "  ");
    }

    static Transform child(string name, Transform parent)
    {
        GameObject o = new GameObject(name);
        // Setting parent also adds this transform to the parent's children list; a null parent
        // leaves the object a root.
        o.transform.parent = parent;
        return o.transform;
    }

    static Button button(string name, Transform parent, Action onClick)
    {
        Button b = child(name, parent).gameObject.AddComponent<Button>();
        child("Text", b.transform).gameObject.AddComponent<Text>().text = name;
        // The prefab passes null because its copies get their listeners after being cloned.
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    static InputField field(string name, Transform parent)
    {
        InputField f = child(name, parent).gameObject.AddComponent<InputField>();
        f.readOnly = true;
        return f;
    }
}
