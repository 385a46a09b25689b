using UnityEngine;
using UnityEngine.UI;
using System.IO;

/// <summary>
/// Lists the current campaign's Models folder as buttons. A click loads that model in the
/// background.
/// </summary>
public class MiniatureChooser : MonoBehaviour {

    public static MiniatureChooser _instance;

    public Button prefabButton;
    public Transform layoutArea;

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Rebuilds one button per file in Models.
    /// </summary>
    public void makeFileButtons()
    {
        // Destroy is deferred to the end of the frame.
        for (int i = layoutArea.childCount; i > 0; i--)
        {
            Destroy(layoutArea.GetChild(i - 1).gameObject);
        }
        if (!Directory.Exists(CampaignManager.campaignPath() + "/Models"))
        {
            return;
        }
        foreach (string file in Directory.GetFiles(CampaignManager.campaignPath() + "/Models/"))
        {
            string fileName = Path.GetFileName(file);
            GameObject newButton = Instantiate(prefabButton.gameObject, layoutArea);
            newButton.name = fileName;
            newButton.GetComponentInChildren<Text>().text = fileName;
            newButton.GetComponent<Button>().onClick.AddListener(() => {
                new Loader_Mesh().Start(new GameObject(fileName), fileName);
            });
            newButton.SetActive(true);
        }
    }
}
