/*
 * Builds one material from a .matPaq JSON file in the campaign Textures folder and hands it to
 * AssetManager, synchronously inside Start. Textures come from the asset manager's pool, which
 * returns its default for names not yet loaded, and a pack field equal to the empty string leaves
 * that slot unset. Start must run before addToWaitingList, since it creates the list.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class Loader_Material {
    private List<Renderer> waitingList;
    private string targetAsset;
    

    public void Start(Renderer firstOneWaiting, string targetAsset)
    {
        waitingList = new List<Renderer>();
        waitingList.Add(firstOneWaiting);
        this.targetAsset = targetAsset;
        LoadMat(CampaignManager.campaignPath() + "/Textures/" + targetAsset + ".matPaq");
    }

    public void addToWaitingList(Renderer newInList)
    {
        //add newInList to list
        waitingList.Add(newInList);
    }

    void LoadMat(string absoluteMatPath)
    {
        //Parse .matpak
        Debug.Log(absoluteMatPath);
        // File.ReadAllText throws if the pack file is missing.
        AssetManager.MaterialPack newPack = JsonUtility.FromJson<AssetManager.MaterialPack>(File.ReadAllText(absoluteMatPath));
        Material newMat = new Material(AssetManager._instance.LandonsAwesomeShader);
        // The material is registered under the pack's name field, not the file name, and
        // HereIsAMaterial adds to a dictionary, so a name already present throws.
        newMat.name = newPack.name;
        Debug.Log(newMat.name);

        //Make material
        if (newPack.tMask != string.Empty) newMat.SetTexture("_Diff", AssetManager._instance.getLoadedTexture(newPack.tMask));
        if (newPack.abnormalMap != string.Empty) newMat.SetTexture("_Norm", AssetManager._instance.getLoadedTexture(newPack.abnormalMap));
        if (newPack.baseTex != string.Empty) newMat.SetTexture("_Decal", AssetManager._instance.getLoadedTexture(newPack.baseTex));

        newMat.SetColor("_Color1", newPack.tint1);
        newMat.SetColor("_Color2", newPack.tint2);
        newMat.SetColor("_Color3", newPack.tint3);
        newMat.SetColor("_Color4", newPack.tint4);
        //Send completed material back to AM

        AssetManager._instance.HereIsAMaterial(newMat, newMat.name);
    }

    void FinishLoading()
    {
    }
}
