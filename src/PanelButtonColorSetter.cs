/*
 * Colors the attached Image once at start, using the four-value pbutton.color array in the
 * lighting JSON resource.
 */
using UnityEngine;
using LitJson;
using System.Globalization;
using UnityEngine.UI;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class PanelButtonColorSetter : MonoBehaviour {

    void Start () {
        ConfigFileHandler handler = new ConfigFileHandler();
        JsonData json = JsonMapper.ToObject(handler.getJsonConfigFile("lighting"))["pbutton"];
        
        // Each channel maps as (v - 125) / 125, so 250 gives 1.0, 125 gives 0.0 and 0 gives -1.0.
        // The same rule applies to alpha.
        float red = (int.Parse(json["color"][0].ToString(), CultureInfo.InvariantCulture) - 125) / 125.0f;
        float green = (int.Parse(json["color"][1].ToString(), CultureInfo.InvariantCulture) - 125) / 125.0f;
        float blue = (int.Parse(json["color"][2].ToString(), CultureInfo.InvariantCulture) - 125) / 125.0f;
        float alpha = (int.Parse(json["color"][3].ToString(), CultureInfo.InvariantCulture) - 125) / 125.0f;
        Color pbuttonColor = new Color(red, green, blue, alpha);
        GetComponent<Image>().color = pbuttonColor;
    }
	
	// Update is called once per frame
	void Update () {
		
	}
}
