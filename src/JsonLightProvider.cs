/*
 * Reads the "lighting" config text, parses it with LitJson and creates a new GameObject with a
 * Light for each entry of its "lights" array, named by the entry's index, setting its type,
 * colour, intensity, position and Euler rotation.
 */
using System.Globalization;
using LitJson;
using UnityEngine;

/// <summary>
/// Places the lights that the "lights" list of lighting.json describes.
/// </summary>
public class JsonLightProvider : ILightProvider
{
    public void placeLights()
    {
        JsonData lights = JsonMapper.ToObject(new ConfigFileHandler().getJsonConfigFile("lighting"))["lights"];
        for (int i = 0; i < lights.Count; i++)
        {
            JsonData l = lights[i];
            Light light = new GameObject("Light_" + i).AddComponent<Light>();
            // Any type other than "directional" or "spot" gives a point light.
            switch (l["type"].ToString())
            {
                case "directional":
                    light.type = LightType.Directional;
                    break;
                case "spot":
                    light.type = LightType.Spot;
                    break;
                default:
                    light.type = LightType.Point;
                    break;
            }
            // Channels run 0..255 and are divided by 255: [255, 128, 0] gives (1, 0.50, 0).
            light.color = new Color(Number(l["color"][0]) / 255f, Number(l["color"][1]) / 255f, Number(l["color"][2]) / 255f);
            light.intensity = Number(l["intensity"]);
            light.transform.position = new Vector3(Number(l["position"][0]), Number(l["position"][1]), Number(l["position"][2]));
            light.transform.rotation = Quaternion.Euler(Number(l["rotation"][0]), Number(l["rotation"][1]), Number(l["rotation"][2]));
        }
    }

    private static float Number(JsonData value)
    {
        // The invariant culture reads "1.5" as 1.5 on any device locale.
        return float.Parse(value.ToString(), CultureInfo.InvariantCulture);
    }
}
