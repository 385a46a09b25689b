/*
 * Holds scene lighting settings in a string-keyed table and pushes them to the engine. setValue
 * stores any value and applies the sun color, sun angle, ambient color and ambient intensity keys
 * at once, while the two time keys are only stored and read each frame by Update to spin the sun.
 */
using System.Collections.Generic;
using UnityEngine;

public class AO_LightManager : MonoBehaviour {

	 public static AO_LightManager _instance;

    private GameObject directionalLight;
    private Dictionary<string, object> values;

    // Use this for initialization

    void Awake() {
    	_instance = this;
    }
    void Start () {
        // The sun is this object itself, so a Light must sit on the same object.
        directionalLight = GetComponent<Light>().gameObject;

        values = new Dictionary<string, object>();
        values.Add("Sun Color", Color.white);
        values.Add("Sun Angle", new Vector3(50, -30, 0));
        values.Add("Ambient Color", Color.gray);
        values.Add("Ambient Intensity", 1f);
        values.Add("Traverse the abyss of time", false);
        values.Add("Timescale", 1f);
	}
	
	// Update is called once per frame
	void Update () {
	    // The casts unbox, so these entries must stay a bool and a float. With Timescale 1 the sun
	    // turns 1 degree per second, a full circle in 360 seconds.
	    if((bool)values["Traverse the abyss of time"])
        {
            directionalLight.transform.Rotate(Time.deltaTime * (float)values["Timescale"], 0, 0);
        }
	}

    public void setValue(string s, object o)
    {
        values[s] = o;
        if (s.Equals("Sun Color"))
        {
            directionalLight.GetComponent<Light>().color = (Color)o;
        }
        else if (s.Equals("Sun Angle"))
        {
            directionalLight.transform.eulerAngles = (Vector3)o;
        }
        else if (s.Equals("Ambient Color"))
        {
            RenderSettings.ambientLight = (Color)o;
        }
        else if (s.Equals("Ambient Intensity"))
        {
            RenderSettings.ambientIntensity = (float)o;
        }
    }
}
