/*
 * Switches a material to the edge-detection post shader. It copies the edge config into the
 * shader's properties: the two sensitivities, the background fade, the sample distance and the
 * background colour.
 */
using UnityEngine;

public class EdgePostSG : IShaderGenerator
{
    private EdgePostConfig config;

    public EdgePostSG(EdgePostConfig c)
    {
        config = c;
    }

    public void SetShader(Material m)
    {
        Shader s = Shader.Find("Waltzing Atoms/edgePost");
        m.shader = s;

        Vector2 sensitivity = new Vector2(config.sensitivityDepth, config.sensitivityNormals);
        // Depth sensitivity goes in x and normals sensitivity goes in both y and w, while z is
        // fixed at 1.
        m.SetVector("_Sensitivity", new Vector4(sensitivity.x, sensitivity.y, 1.0f, sensitivity.y));
        m.SetFloat("_BgFade", config.edgesOnly);
        m.SetFloat("_SampleDistance", config.sampleDist);
        // A three-component Color has alpha 1, and the array must hold at least three entries.
        m.SetVector("_BgColor", new Color(config.edgesOnlyBgColor[0], config.edgesOnlyBgColor[1], config.edgesOnlyBgColor[2]));
    }
}


public class EdgePostConfig
{
    public float sensitivityDepth { get; set; }
    public float sensitivityNormals { get; set; }
    public float sampleDist { get; set; }
    public float edgesOnly { get; set; }
    public float[] edgesOnlyBgColor { get; set; }
}
