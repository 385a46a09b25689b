using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Assets.SimpleObj;

/// <summary>
/// Streams campaign textures and materials into name-keyed pools. Missing keys fall back to the
/// "default" entries.
/// </summary>
public class AssetManager : MonoBehaviour {
    public static AssetManager _instance;

    //So the 'asset manager' is basically just an asset streamer.
    //I make some calls to tell it what to ask for and some spinners and spaceholders change
    //The asset streamer gets back to me and I tell the spinners/placeholders to stop asking
    //For materials, it's convienent to make the material on the assetmanager's end.
    //The materials are pretty light weight

    //all textures get stored in a common pool

    private Dictionary<string, Texture> textures;
    private Dictionary<string, Material> materials;

    public Shader LandonsAwesomeShader;

    public MaterialPack matPak;

    public Material measuringTapeMat;
    public Material loadingMat;

    private Dictionary<string, Loader_Material> matLoaders;

    [System.Serializable]
    public struct MaterialPack
    {
        public string name;
        public string tMask;
        public string abnormalMap;
        public string baseTex;

        public Color tint1;
        public Color tint2;
        public Color tint3;
        public Color tint4;
    }

    void Awake()
    {
        // Only the first instance becomes _instance, but every instance builds its own pools.
        if (_instance == null)
            _instance = this;
        //this is going to need to know how many materials to pass back, at the very minimum we can appraoch this one by one
        //I think the right thing to do is to not check for the existance of the files here, but trust the data being sent
        //over so make sure that is always correct.
        textures = new Dictionary<string, Texture>();
        materials = new Dictionary<string, Material>();

        matLoaders = new Dictionary<string, Loader_Material>();
    }

	// Use this for initialization
	void Start () {
        RefreshTextureLoad();
        RefreshMaterialLoad();
    }

    // Update is called once per frame
    void Update () {
    }

    public void RefreshTextureLoad()
    {
        // Loaded textures are destroyed before the pool is cleared, so a reload does not keep the
        // old ones in memory.
        foreach (string s in textures.Keys)
        {
            Destroy(textures[s]);
        }
        textures.Clear();

        // Placeholder returned for any texture key not in the pool.
        Texture2D default_Image = new Texture2D(32, 32);
        textures.Add("default", default_Image);

        loadAllTextures();
    }


    public void RefreshMaterialLoad()
    {
        // The loading material is a shared asset, so it is kept.
        foreach( Material mat in materials.Values)
        {
            if (mat != loadingMat) Destroy(mat);
        }
        materials.Clear();
        materials.Add("default", new Material(LandonsAwesomeShader));
        materials.Add("loading", loadingMat);

    }

    private void loadAllTextures()
    {
        if (!Directory.Exists(CampaignManager.campaignPath() + "/Textures")) return;
        //For all the files in that directory
        foreach (string fileInPath in Directory.GetFiles(CampaignManager.campaignPath() + "/Textures/"))
        {
            //If they have a acceptable image file extension, send them off
            string[] filenameToSplit = fileInPath.Split(".".ToCharArray());
            // Only the text after the last dot is compared, case-sensitively. "a.b.png" passes,
            // but "wall.PNG" is skipped.
            if (filenameToSplit[filenameToSplit.Length - 1].Equals("jpg") || filenameToSplit[filenameToSplit.Length-1].Equals("png"))
                StartCoroutine("LoadTexture", fileInPath);
        }
    }

    public IEnumerator LoadTexture(string absoluteImagePath)
    {
        string finalPath = "file://" + absoluteImagePath;
        WWW localFile = new WWW(finalPath);

        yield return localFile;

        Texture texture = localFile.texture;
        // The key is the file name with its extension. "…/Textures/wall.png" gives "wall.png", so
        // material packs must name textures with the extension.
        texture.name = absoluteImagePath.Substring(absoluteImagePath.LastIndexOf("/") + 1);

        // Reloading the same file name destroys and replaces the older entry.
        if (textures.ContainsKey(texture.name))
        {
            Destroy(textures[texture.name]);
            textures[texture.name] = texture;

        }
        else textures.Add(texture.name, texture);
    }

    public Texture getLoadedTexture(string key)
    {

        if (textures.ContainsKey(key))
        {
            return textures[key];
        }
        else
        {
            // Unknown keys get the default texture whether or not the file exists.
            if (File.Exists(CampaignManager.campaignPath() + "/Textures/" + key))
            {
                return textures["default"];
            }
            else return textures["default"];
        }
    }

    /// <summary>
    /// A missing material is built synchronously from Textures/&lt;key&gt;.matPaq. Without that
    /// file, the default material is returned.
    /// </summary>
    public Material getLoadedMaterial(string key, Renderer whoWantsIt)
    {
        if (materials.ContainsKey(key))
        {
            return materials[key];
        }
        else
        {
            // Is the requested file somewhere I know?

            if (File.Exists(CampaignManager.campaignPath()+ "/Textures/" + key + ".matPaq"))
            {
                LoadMat(CampaignManager.campaignPath() + "/Textures/" + key + ".matPaq");
                // The pack's name field must equal key, because LoadMat stores the material under
                // the pack's name.
                return materials[key];
            }
        }
        return materials["default"];
    }

    public void HereIsAMaterial(Material mat, string name)
    {
        materials.Add(name, mat);
    }

    void LoadMat(string absoluteMatPath)
    {
        //Parse .matpak
        MaterialPack newPack = JsonUtility.FromJson<MaterialPack>(File.ReadAllText(absoluteMatPath));
        Material newMat = new Material(LandonsAwesomeShader);
        newMat.name = newPack.name;

        //Make material
        if (newPack.tMask != string.Empty) newMat.SetTexture("_Diff", getLoadedTexture(newPack.tMask));
        if (newPack.abnormalMap != string.Empty) newMat.SetTexture("_Norm", getLoadedTexture(newPack.abnormalMap));
        if (newPack.baseTex != string.Empty) newMat.SetTexture("_Decal", getLoadedTexture(newPack.baseTex));

        newMat.SetColor("_Color1", newPack.tint1);
        newMat.SetColor("_Color2", newPack.tint2);
        newMat.SetColor("_Color3", newPack.tint3);
        newMat.SetColor("_Color4", newPack.tint4);

        // Dictionary.Add throws if a material with this name is already pooled.
        materials.Add(newMat.name, newMat);
    }
}
