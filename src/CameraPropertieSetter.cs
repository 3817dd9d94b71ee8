using UnityEngine;
using LitJson;
using System.Globalization;

[RequireComponent(typeof(Camera))]
public class CameraPropertieSetter : MonoBehaviour {

	/**
     * Read from "lighting.json"-File the config for the camera
     */
	void Start () {
        ConfigFileHandler handler = new ConfigFileHandler();
        JsonData json = JsonMapper.ToObject(handler.getJsonConfigFile("lighting"))["camera"];
        
        // This compares text in any case, so the JSON boolean true (which prints as "True") and the
        // text "true" switch the camera. Anything else leaves the camera's projection unchanged.
        if (json["orthographic"].ToString().ToLowerInvariant() == "true")
        {
            GetComponent<Camera>().orthographic = true;
        }
        
        // bgcolor holds three integers from 0 to 255, so [51,102,255] gives (0.2, 0.4, 1.0). Alpha
        // stays 1.
        float red = int.Parse(json["bgcolor"][0].ToString(), CultureInfo.InvariantCulture)/255.0f;
        float green = int.Parse(json["bgcolor"][1].ToString(), CultureInfo.InvariantCulture) / 255.0f;
        float blue = int.Parse(json["bgcolor"][2].ToString(), CultureInfo.InvariantCulture) / 255.0f;
        GetComponent<Camera>().backgroundColor = new Color(red, green, blue); 
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
