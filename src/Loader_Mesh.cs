using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Threading;

public class Loader_Mesh{
    private List<GameObject> waitingList;
    private string targetAsset;
    private string fullPath;

    private int randWait;
    private SynchronizationContext mainThread;

    public void Start(GameObject firstOneWaiting, string target) {
        targetAsset = target;
        fullPath = CampaignManager.campaignPath() + "/Models/"+ targetAsset;
        waitingList = new List<GameObject>();
        waitingList.Add(firstOneWaiting);
        // Random.Range with ints excludes the max, so the delay is 3000 to 5999 ms.
        randWait = Random.Range(3000, 6000);
        mainThread = SynchronizationContext.Current;
        LoadMesh(target);
    }

    public void addToWaitingList(GameObject newInList)
    {
        waitingList.Add(newInList);
    }

    void LoadMesh( string target)
    {
        Debug.Log("Looking for the mesh from file");
        // If the model file is missing, nothing is loaded and the waiting objects are left as they
        // are.
        if (File.Exists(CampaignManager.campaignPath() + "/Models/" + target))
        {
            Debug.Log("File was there, loading...");
            new Thread(loadAfterDelay).Start();
        }
    }
    
    void loadAfterDelay()
    {
        // The delay runs on the background thread, so the main thread keeps running. The model is
        // then loaded on the main thread, the only one that may make engine objects.
        Thread.Sleep(randWait);
        mainThread.Post(state => Assets.SimpleObj.OBJLoader.LoadOBJFile(fullPath), null);
        Debug.Log("Back thread slept, did the main thread sleep too?");
    }

    void FinishLoading()
    {
    }
}
