/*
 * Switches a material to the depth-of-field post shader. It packs the first four config layer
 * values, in order, into the one _TransitionRanges vector.
 */
using UnityEngine;

public class DofPostSG : IShaderGenerator
{
    private DofPostConfig config;

    public DofPostSG(DofPostConfig c)
    {
        config = c;
    }

    public void SetShader(Material m)
    {
        Shader s = Shader.Find("Waltzing Atoms/dofPost");
        m.shader = s;
        m.SetVector("_TransitionRanges", new Vector4
                        (
                            config.layers[0], config.layers[1], config.layers[2], config.layers[3]
                        ));
    }
}

public class DofPostConfig
{
    /// <summary>
    /// Must hold at least four entries, because SetShader reads indices 0 to 3.
    /// </summary>
    public float[] layers { get; set; }
}
