using UnityEngine;

/// <summary>
/// Network state. CampaignManager hides the campaign controls while online.
/// </summary>
public class AO_NetworkUI : MonoBehaviour {

    public static AO_NetworkUI _instance;
    public bool online;

    void Awake() {
        _instance = this;
    }
}
