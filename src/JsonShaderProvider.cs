/*
 * Reads a JSON lighting description and turns names in it into configured shaders on materials.
 * The text has two parts: a mapping section, which names the entries used for atoms, connectors
 * and post effects, and a shaders array whose entries carry a name, a shader and properties.
 * getShaderByName resolves a name to a shader kind, and that kind picks an IShaderGenerator. The
 * matching get...Config helper parses that generator's config from the same entry's properties,
 * and the generator then sets the material. Only the raw string is kept as state, and it is parsed
 * again on every call.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System.Globalization;

public class JsonShaderProvider : IShaderProvider
{
    /// <summary>
    /// Resource name used to load the fallback JSON text through Resources.
    /// </summary>
    public string shaderFileName { get; set; }

    /// <summary>
    /// Raw JSON text. Every lookup parses it again, and the lookup helpers reload it from Resources
    /// when it is blank.
    /// </summary>
    private string jsonShaderString;

    public JsonShaderProvider()
    {
        shaderFileName = "lighting";
        // The resource text is loaded first and then replaced by what ConfigFileHandler returns
        // for the same name; if that result is blank, the lookup helpers fall back to the resource
        // again.
        jsonShaderString = Resources.Load<TextAsset>(shaderFileName).text;
        // Loading a updated Json configuration file
        jsonShaderString = new ConfigFileHandler().getJsonConfigFile(shaderFileName);
    }

    /// <summary>
    /// Maps a prefab kind to an entry name under mapping and applies that entry to the material.
    /// Connector uses the connector entry, and every other kind, Atom included, uses the atom
    /// entry.
    /// </summary>
    public void SetShaderForElement(SupportedPrefabs p, Material m)
    {
        JsonData json = JsonMapper.ToObject(jsonShaderString);
        JsonData map = json["mapping"];
        switch (p)
        {
            case (SupportedPrefabs.Atom):
                SetShader(map["atom"].ToString(), m);
                break;
            case (SupportedPrefabs.Connector):
                SetShader(map["connector"].ToString(), m);
                break;
            default:
                SetShader(map["atom"].ToString(), m);
                break;
        }
    }

    /// <summary>
    /// Sets the shader of a given material using a locale name like "basic" or "headLightsDayNight". 
    /// This method will take corresponding shader and properties from the lighting json file. 
    /// </summary>
    /// <returns> 
    /// 1 if the loaded shader is for post processing that requires depth texture
    /// 2 if the loaded shader is for post processing that requires depth and normal texture
    /// 0 otherwise (shader is not for post processing)
    /// </returns>
    public int SetShader(string name, Material m)
    {
        IShaderGenerator g;

        int ret = 0;
        // Dispatches on the shader kind, not on the entry name, so several entry names can share
        // one kind. A name with no entry resolves to none and falls to the default.
        switch (getShaderByName(name))
        {
            case ("basic"):
                g = new BasicSG(getBasicShaderConfig(getShaderPropertiesByName(name)));
                break;
            case ("diffuseAlphaSorted"):
                g = new DiffuseAlphaSortedSG();
                break;
            case ("toon"):
                g = new SimplisticSG();
                break;
            case ("simplistic"):
                g = new SimplisticSG();
                break;
            case ("edgePost"):
                ret = 2;    // Uses depth and normals
                g = new EdgePostSG(getEdgePostConfig(getShaderPropertiesByName(name)));
                break;
            case ("dofPost"):
                ret = 2;    // Uses depth and normals
                g = new DofPostSG(getDoFPostConfig(getShaderPropertiesByName(name)));
                break;
            case ("ssaoPost"):
                ret = 2;    // Uses depth and normals
                g = new SSAOPostSG(getSSAOPostConfig(getShaderPropertiesByName(name)));
                break;
            // Covers the none kind returned for an unmatched name, as well as any kind not listed
            // above.
            default:
                g = new NoneSG();
                break;
        }
        // Only the three post kinds return 2. Every other kind returns 0, which leaves the camera
        // untouched in SetPostProcessingShader.
        g.SetShader(m);
        return ret;
    }

    /// <summary>
    /// Sets the Shader of a given material <paramref name="m"/> to the Shader with 
    /// name <paramref name="name"/>. 
    /// This method also sets the Texture used by the Camera <paramref name="c"/>. 
    /// </summary>
    public void SetPostProcessingShader(string name, Camera c, Material m)
    {
        // A return of 0 leaves the camera's depth texture mode as it is.
        switch (SetShader(name, m))
        {
            case (1):
                if (c.depthTextureMode != DepthTextureMode.DepthNormals)
                {
                    c.depthTextureMode = DepthTextureMode.Depth;
                }
                break;
            case (2):
                // Set unconditionally, so after any post effect is applied the camera renders both
                // depth and normals.
                c.depthTextureMode = DepthTextureMode.DepthNormals;
                break;
        }
    }

    /// <summary>
    /// Builds a map from entry name to effect kind for each name listed under mapping.post_effects.
    /// Names whose shader kind is not one of the three post kinds are skipped. A name listed twice
    /// makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public Dictionary<string, PostProcessingShader> GetPostProcessingShadersList()
    {
        JsonData post_effects = JsonMapper.ToObject(jsonShaderString)["mapping"]["post_effects"];
        Dictionary<string, PostProcessingShader> activePostProcessingShaders =
            new Dictionary<string, PostProcessingShader>();
        for (int ppEffectIndex = 0; ppEffectIndex < post_effects.Count; ppEffectIndex++)
        {
            // The entry name becomes the key, and PostProcessing later passes that same key back
            // to SetPostProcessingShader.
            switch (getShaderByName(post_effects[ppEffectIndex].ToString()))
            {
                case ("edgePost"):
                    activePostProcessingShaders.Add(post_effects[ppEffectIndex].ToString(), PostProcessingShader.EdgeDetection);
                    break;
                case ("dofPost"):
                    activePostProcessingShaders.Add(post_effects[ppEffectIndex].ToString(), PostProcessingShader.DoF);
                    break;
                case ("ssaoPost"):
                    activePostProcessingShaders.Add(post_effects[ppEffectIndex].ToString(), PostProcessingShader.SSAO);
                    break;
            }
        }
        return activePostProcessingShaders;
    }

    /// <summary>
    /// Reads smoothness and metallic from the entry's properties. InvariantCulture makes "0.5"
    /// parse as one half whatever the system locale is.
    /// </summary>
    private BasicShaderConfig getBasicShaderConfig(JsonData p)
    {
        return new BasicShaderConfig
        {
            smoothness = float.Parse(p["smoothness"].ToString(), CultureInfo.InvariantCulture),
            metallic = float.Parse(p["metallic"].ToString(), CultureInfo.InvariantCulture)
        };
    }

    private ToonShaderConfig getToonShaderConfig(JsonData p)
    {
        ToonShaderConfig conf = new ToonShaderConfig();
        // Each integer channel v is mapped by (v - 125) / 125, so 250 gives 1, 200 gives 0.6, 125
        // gives 0 and 0 gives -1.
        conf.outlineColor = new float[]{
            (int.Parse(p["color"][0].ToString(), CultureInfo.InvariantCulture) - 125F)/125,
            (int.Parse(p["color"][1].ToString(), CultureInfo.InvariantCulture) - 125F)/125,
            (int.Parse(p["color"][2].ToString(), CultureInfo.InvariantCulture) - 125F)/125
        };
        conf.hullSize = float.Parse(p["hull_size"].ToString(), CultureInfo.InvariantCulture);
        conf.outlineBias = float.Parse(p["outline_bias"].ToString(), CultureInfo.InvariantCulture);
        conf.scale = float.Parse(p["scale"].ToString(), CultureInfo.InvariantCulture);
        conf.bias = float.Parse(p["bias"].ToString(), CultureInfo.InvariantCulture);
        conf.exponent = float.Parse(p["exponent"].ToString(), CultureInfo.InvariantCulture);
        // steps must be an integer string; a value written as "3.0" makes int.Parse throw
        // FormatException.
        conf.steps = int.Parse(p["steps"].ToString(), CultureInfo.InvariantCulture);
        return conf;
    }

    /// <summary>
    /// Parses the edge-detection values. The four scalars are parsed as floats, while the
    /// background colour channels must be integers.
    /// </summary>
    private EdgePostConfig getEdgePostConfig(JsonData p)
    {
        EdgePostConfig conf = new EdgePostConfig();
        conf.sensitivityDepth = float.Parse(p["sensitivity_depth"].ToString(), CultureInfo.InvariantCulture);
        conf.sensitivityNormals = float.Parse(p["sensitivity_normals"].ToString(), CultureInfo.InvariantCulture);
        conf.sampleDist = float.Parse(p["sample_dist"].ToString(), CultureInfo.InvariantCulture);
        conf.edgesOnly = float.Parse(p["edges_only"].ToString(), CultureInfo.InvariantCulture);
        // Same channel mapping as the toon outline colour, so any channel below 125 gives a
        // negative component, for example 100 gives -0.2.
        conf.edgesOnlyBgColor = new float[]{
            (int.Parse(p["edges_only_bg_color"][0].ToString(), CultureInfo.InvariantCulture) - 125F)/125,
            (int.Parse(p["edges_only_bg_color"][1].ToString(), CultureInfo.InvariantCulture) - 125F)/125,
            (int.Parse(p["edges_only_bg_color"][2].ToString(), CultureInfo.InvariantCulture) - 125F)/125
        };
        return conf;
    }

    /// <summary>
    /// Reads the SSAO radius and strength factor from the entry's properties.
    /// </summary>
    private SSAOPostConfig getSSAOPostConfig(JsonData p)
    {
        return new SSAOPostConfig
        {
            radius = float.Parse(p["radius"].ToString(), CultureInfo.InvariantCulture),
            ssao_factor = float.Parse(p["ssao_factor"].ToString(), CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// The layers array must hold at least four numbers. Only the first four are kept, which is
    /// exactly what DofPostSG reads by index.
    /// </summary>
    private DofPostConfig getDoFPostConfig(JsonData p)
    {
        DofPostConfig conf = new DofPostConfig();
        conf.layers = new float[]{
            float.Parse(p["layers"][0].ToString(), CultureInfo.InvariantCulture),
            float.Parse(p["layers"][1].ToString(), CultureInfo.InvariantCulture),
            float.Parse(p["layers"][2].ToString(), CultureInfo.InvariantCulture),
            float.Parse(p["layers"][3].ToString(), CultureInfo.InvariantCulture)
        };
        return conf;
    }

    /// <summary>
    /// Returns the shader kind of the first shaders entry whose name matches exactly, or "none"
    /// when no entry does, which SetShader turns into NoneSG.
    /// </summary>
    private string getShaderByName(string name)
    {
        // A blank string, whether empty or only whitespace, is replaced by the resource text
        // before parsing.
        if (jsonShaderString.Trim().Length == 0)
        {
            jsonShaderString = Resources.Load<TextAsset>(shaderFileName).text;
        }

        JsonData json = JsonMapper.ToObject(jsonShaderString);
        JsonData shaders = json["shaders"];
        for (int i = 0; i < shaders.Count; i++)
        {
            JsonData s = shaders[i];
            if (s["name"].ToString() == name)
            {
                return s["shader"].ToString();
            }
        }
        return "none";
    }

    /// <summary>
    /// Returns the properties of the first matching entry. It scans in the same order as
    /// getShaderByName, so SetShader reads properties from the same entry whose kind it dispatched
    /// on.
    /// </summary>
    private JsonData getShaderPropertiesByName(string name)
    {
        if (jsonShaderString.Trim().Length == 0)
        {
            jsonShaderString = Resources.Load<TextAsset>(shaderFileName).text;
        }

        JsonData json = JsonMapper.ToObject(jsonShaderString);
        JsonData shaders = json["shaders"];
        for (int i = 0; i < shaders.Count; i++)
        {
            JsonData s = shaders[i];
            if (s["name"].ToString() == name)
            {
                return s["properties"];
            }
        }
        // Null only for a name with no entry. SetShader calls this only after the kind lookup has
        // matched, so it never receives null here.
        return null;
    }
}
