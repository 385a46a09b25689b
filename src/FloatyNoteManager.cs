/*
 * Spawns floating notes: each gets a fresh holder under this object, and FloatyNote reads
 * defaultFont through the singleton set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class FloatyNoteManager : MonoBehaviour {

    public static FloatyNoteManager _instance;
    public Font defaultFont;
    
    void Awake()
    {
        _instance = this;
    }

    // Use this for initialization
    void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void FloatNote(Vector3 worldPos, string message, float movementDuration, float stayDuration, float xMove, float yMove)
    {
        GameObject nNoteHolder = new GameObject();
        nNoteHolder.transform.parent = this.transform;
        FloatyNote fn = nNoteHolder.AddComponent<FloatyNote>();
        // The world position must be set before TextFloaty, as Update anchors to it.
        fn.wPos = worldPos;
        fn.TextFloaty(message,  movementDuration,  stayDuration,  xMove,  yMove);
    }
}
