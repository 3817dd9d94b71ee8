/*
 * Switches a material to the toon shader. It copies an outline colour, hull size and outline bias,
 * plus scale, bias, exponent and a step count, into the shader's properties.
 */
using UnityEngine;

public class ToonSG : IShaderGenerator
{
    private ToonShaderConfig config;

    public ToonSG(ToonShaderConfig c)
    {
        config = c;
    }

    public void SetShader(Material m)
    {
        Shader s = Shader.Find("Waltzing Atoms/toon");
        m.shader = s;
        // outlineColor must hold at least three entries, and the resulting Color has alpha 1.
        m.SetColor("_OutlineColor", new Color(config.outlineColor[0], config.outlineColor[1], config.outlineColor[2]));
        m.SetFloat("_HullSize", config.hullSize);
        m.SetFloat("_OutlineBias", config.outlineBias);

        m.SetFloat("_Scale", config.scale);
        m.SetFloat("_Bias", config.bias);
        m.SetFloat("_Exponent", config.exponent);
        // steps is passed as an integer property, unlike the float values above.
        m.SetInt("_Steps", config.steps);
    }
}

public class ToonShaderConfig
{
    /// <summary>
    /// Three channels, each produced by (v - 125) / 125 when parsed from JSON, so 250 gives 1 and 0
    /// gives -1.
    /// </summary>
    public float[] outlineColor { get; set; }
    public float hullSize { get; set; }
    public float outlineBias { get; set; }
    public float scale { get; set; }
    public float bias { get; set; }
    public float exponent { get; set; }
    public int steps { get; set; }
}
