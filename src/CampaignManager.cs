/*
 * Manages campaigns kept as folders under the persistent data path, each recognised by a
 * campaignInfo.txt holding a JSON campaignData. LoadCampaign reads that file into currentCampaign
 * and remembers it in PlayerPrefs. It then rebuilds the campaign buttons and has the miniature
 * chooser and asset manager reload from the folder, which every other class finds through the
 * static campaignPath. The five input fields act as both viewer and editor: viewCampaignData fills
 * and locks them, and ButtonNewCampaign first unlocks and clears them, then on a later press
 * creates the folder tree, copies in the default mod pack and loads the result.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using Ionic.Zlib;
using System;
using System.Collections.Generic;
using Assets.SimpleZip;

public class CampaignManager : MonoBehaviour {

    /// <summary>
    /// Only the first instance is kept here; campaignPath reads currentCampaign through it, so it
    /// must be set before any class asks for a path.
    /// </summary>
    public static CampaignManager _instance;
    /// <summary>
    /// Supplies the fileRoot that campaignPath appends; until a campaign loads it is the default
    /// struct with a null fileRoot.
    /// </summary>
    public campaignData currentCampaign;

    public InputField campaignNamer;
    public InputField campaignRootDir;
    public InputField campaignVersioner;
    public InputField campaignAuthorizer;
    public InputField campaignDescription;

    public Button prefabButton;
    public Transform layoutArea;
    public GameObject runningArea;
    public GameObject wholeArea;

    public Text readoutButton;//title of MyCampaigns
    [Serializable]
    public struct campaignData
    {
        public string fileRoot;
        public string campaignName;
        public float version;
        public string copyright;
        public string description;
        public string author;
        public string url;
        public string uid;
    }

    void Awake()
    {
        if (_instance == null)
            _instance = this;

        // The "Campaign" preference holds the fileRoot of the last loaded campaign so it reopens
        // on the next launch; an unset key reads as an empty string and skips the load.
        if (PlayerPrefs.GetString("Campaign") != string.Empty)
            LoadCampaign(PlayerPrefs.GetString("Campaign"));
    }


    // Use this for initialization
    void Start () {
        if (PlayerPrefs.GetString("Campaign") != string.Empty)
            LoadCampaign(PlayerPrefs.GetString("Campaign"));
        makeFileButtons();
    }
	
	// Update is called once per frame
	void Update () {
        // The local campaign controls are hidden while the network UI reports being online.
        runningArea.SetActive(!AO_NetworkUI._instance.online);
	}

    public void LoadCampaign(string campaign)
    {
        if (File.Exists(Application.persistentDataPath + "/Campaigns/" + campaign + "/campaignInfo.txt")) {
            currentCampaign = JsonUtility.FromJson<campaignData>(File.ReadAllText(Application.persistentDataPath + "/Campaigns/" + campaign + "/campaignInfo.txt"));
            // The remembered value is the fileRoot read from the JSON, not the folder name passed
            // in, so a folder whose file names another root is looked up under that other name
            // next time.
            PlayerPrefs.SetString("Campaign", currentCampaign.fileRoot);

            readoutButton.text = currentCampaign.campaignName;

            viewCampaignData(campaign);
        }
        else
        {
            Debug.LogWarning("Campaign Folder '" + campaign + "' not found!");
        }

        // The button list and asset reloads run even when the folder was missing, and
        // currentCampaign then keeps its previous value.
        makeFileButtons();

        // Awake may run before theirs; Start loads again once every Awake has run.
        MiniatureChooser._instance?.makeFileButtons();

        // Both pools are emptied and reseeded with their defaults; textures from the new Textures
        // folder arrive later through coroutines.
        AssetManager._instance?.RefreshTextureLoad();
        AssetManager._instance?.RefreshMaterialLoad();
    }

    public void ButtonToggleCMan()
    {
        wholeArea.SetActive(!wholeArea.activeSelf);
        // Refills the form from the current campaign, so any text left in the fields is replaced
        // on every toggle.
        viewCampaignData(currentCampaign.fileRoot);
        makeFileButtons();
    }

    public void ButtonLoadCampaign()
    {
        LoadCampaign(campaignRootDir.text);
    }

    public void ButtonNewCampaign()
    {
        // The namer's readOnly flag is the mode switch. While it is locked, a campaign is on show,
        // so the press opens a blank form. A later press creates a campaign only when all five
        // fields are filled, and does nothing otherwise.
        if (campaignNamer.readOnly)
        {
            Debug.Log("Boop!");
            // ColorBlock is a struct, so a copy is edited and then assigned back to each field.
            ColorBlock fields = campaignNamer.colors;
            fields.normalColor = new Color(1, 1, 1);
            fields.highlightedColor = new Color(1, 1, 1);

            campaignNamer.readOnly = false;
            campaignRootDir.readOnly = false;
            campaignVersioner.readOnly = false;
            campaignAuthorizer.readOnly = false;
            campaignDescription.readOnly = false;

            campaignNamer.colors = fields;
            campaignRootDir.colors = fields;
            campaignVersioner.colors = fields;
            campaignAuthorizer.colors = fields;
            campaignDescription.colors = fields;

            campaignNamer.text = string.Empty;
            campaignRootDir.text = string.Empty;
            campaignVersioner.text = string.Empty;
            campaignAuthorizer.text = string.Empty;
            campaignDescription.text = string.Empty;
        }

        else if (campaignNamer.text != string.Empty && campaignRootDir.text != string.Empty && campaignVersioner.text != string.Empty && campaignAuthorizer.text != string.Empty && campaignDescription.text != string.Empty)
        {
            newCampaign(campaignRootDir.text);
        }

    }

    private void newCampaign(string fileRoot)
    {
        Debug.Log(fileRoot);
        Debug.Log(Application.persistentDataPath + "/Campaigns/" + fileRoot);
        // Only an existing campaignInfo.txt blocks creation; a folder without one is reused and
        // filled in.
        if (File.Exists(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/campaignInfo.txt"))
        {
            Debug.LogWarning("Campaign already exists! Delete that weak, inferior campaign before the GLORY OF THE NEW WORLD!");
        }
        else
        {
            campaignData newCampaign;
            newCampaign = new campaignData();
            newCampaign.fileRoot = fileRoot;
            newCampaign.author = campaignAuthorizer.text;
            newCampaign.campaignName = campaignNamer.text;
            newCampaign.copyright = string.Empty;
            newCampaign.description = campaignDescription.text;
            // A version that fails to parse leaves 0, so "v2" stores 0 while "1.5" stores 1.5.
            float.TryParse(campaignVersioner.text, out newCampaign.version);
            newCampaign.url = string.Empty;
            newCampaign.uid = string.Empty;

            // The info file is written before the subfolders and the pack copy, so if either of
            // those throws, the folder still shows up in makeFileButtons.
            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot);
            File.WriteAllText(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/campaignInfo.txt", JsonUtility.ToJson(newCampaign, true));

            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/LoreSheets");
            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/Maps");
            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/Models");
            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/Scripts");
            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/Audio");
            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/Audio/Effects");
            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/Audio/Music");
            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/TableTopTemplates");
            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/Textures");

            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/u LoreSheets");
            Directory.CreateDirectory(Application.persistentDataPath + "/Campaigns/" + fileRoot + "/u PersistentTTI");

            // Files are copied without overwriting; DirectoryCopy throws if the pack folder is
            // missing or if any pack file name already exists at its destination.
            DirectoryCopy(Application.streamingAssetsPath + "/Mod Packs/D20fault", Application.persistentDataPath + "/Campaigns/" + fileRoot, true);

            // Loading the new campaign makes it current, stores it in PlayerPrefs and rebuilds the
            // button list.
            LoadCampaign(fileRoot);
            
        }
    }

    public static string campaignPath()
    {
        // A null fileRoot concatenates as nothing, which yields the Campaigns folder itself with a
        // trailing slash.
        return Application.persistentDataPath + "/Campaigns/" + _instance.currentCampaign.fileRoot;
    }

    /// <summary>
    /// Copies every file from the source into the destination and, with copySubDirs, recurses into
    /// each subfolder with the matching destination path. Existing folders are merged, but a file
    /// that already exists makes CopyTo throw IOException because overwrite is false.
    /// </summary>
    private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
    {
        // Get the subdirectories for the specified directory.
        DirectoryInfo dir = new DirectoryInfo(sourceDirName);

        if (!dir.Exists)
        {
            throw new DirectoryNotFoundException(
                "Source directory does not exist or could not be found: "
                + sourceDirName);
        }

        DirectoryInfo[] dirs = dir.GetDirectories();

        // If the destination directory doesn't exist, create it.
        if (!Directory.Exists(destDirName))
        {
            Directory.CreateDirectory(destDirName);
        }

        // Get the files in the directory and copy them to the new location.
        FileInfo[] files = dir.GetFiles();
        foreach (FileInfo file in files)
        {
            string tempPath = Path.Combine(destDirName, file.Name);
            file.CopyTo(tempPath, false);
        }

        // If copying subdirectories, copy them and their contents to the new location.
        if (copySubDirs)
        {
            foreach (DirectoryInfo subdir in dirs)
            {
                string tempPath = Path.Combine(destDirName, subdir.Name);
                DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
            }
        }
    }

    /// <summary>
    /// Rebuilds the list: old buttons are cleared, then one button is copied from the prefab for
    /// each Campaigns subfolder holding campaignInfo.txt, named and labelled with the folder name.
    /// </summary>
    private void makeFileButtons()
    {
        clearButtonArea();
        if (!Directory.Exists(Application.persistentDataPath + "/Campaigns"))
        {
            Debug.Log("No campaign direcory.");
            return;
        }
        string[] directories = Directory.GetDirectories(Application.persistentDataPath + "/Campaigns/");
        for (int i = 0; i < directories.Length; i++)
        {
            string dir = directories[i];
            if (File.Exists(dir + "/campaignInfo.txt")) {
                GameObject newButton = Instantiate(prefabButton.gameObject, layoutArea);
                newButton.name = dir.Substring(dir.LastIndexOf("/")+1);
                newButton.GetComponentInChildren<Text>().text = dir.Substring(dir.LastIndexOf("/")+1);
                // dir is declared inside the loop body, so each lambda captures its own folder.
                // Clicking only shows that campaign in the form; it does not load it.
                newButton.GetComponent<Button>().onClick.AddListener(() => {
                    ButtonBoop(dir.Substring(dir.LastIndexOf("/")+1));
                });
                // Instantiate keeps the prefab's active state, so the copy is switched on here.
                newButton.SetActive(true);
            }
        }
    }

    private void clearButtonArea()
    {
        // Counting down makes i - 1 run from the last child to the first. Destroy takes effect at
        // the end of the frame, so old and new buttons coexist until then.
        for (int i = layoutArea.childCount; i > 0; i--)
        {
            Destroy(layoutArea.GetChild(i - 1).gameObject);
        }
    }

    public void ButtonBoop(string name)
    {
        Debug.Log("Boop!");
        viewCampaignData(name);
    }

    /// <summary>
    /// Shows a campaign in the form and locks the fields grey. A folder without campaignInfo.txt
    /// leaves the form as it is.
    /// </summary>
    private void viewCampaignData(string name)
    {
        if (!File.Exists(Application.persistentDataPath + "/Campaigns/" + name + "/campaignInfo.txt"))
        {
            return;
        }
        ColorBlock fields = campaignNamer.colors;
        // Grey 0.8 marks the fields as locked, against white 1.0 in the editable mode.
        fields.normalColor = new Color(0.8f, 0.8f, 0.8f);
        fields.highlightedColor = new Color(0.8f, 0.8f, 0.8f);

        campaignNamer.readOnly = true;
        campaignRootDir.readOnly = true;
        campaignVersioner.readOnly = true;
        campaignAuthorizer.readOnly = true;
        campaignDescription.readOnly = true;

        campaignNamer.colors = fields;
        campaignRootDir.colors = fields;
        campaignVersioner.colors = fields;
        campaignAuthorizer.colors = fields;
        campaignDescription.colors = fields;

        campaignData campaignToLoad = JsonUtility.FromJson<campaignData>(File.ReadAllText(Application.persistentDataPath + "/Campaigns/" + name + "/campaignInfo.txt"));

        campaignNamer.text = campaignToLoad.campaignName;
        campaignRootDir.text = campaignToLoad.fileRoot;
        campaignVersioner.text = campaignToLoad.version.ToString();
        campaignAuthorizer.text = campaignToLoad.author;
        campaignDescription.text = campaignToLoad.description;
    }

    public void ButtonOpenCampaignDir()
    {
        // UseShellExecute lets the operating system open the folder with its default file browser.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(CampaignManager.campaignPath()) { UseShellExecute = true });
    }

}
