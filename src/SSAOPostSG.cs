/*
 * Switches a material to the SSAO post shader and copies the config's radius and strength factor
 * into _Radius and _SSAOFactor, before PostProcessing runs its SSAO passes with that material.
 */
using UnityEngine;

public class SSAOPostSG : IShaderGenerator
{
    private SSAOPostConfig config;

    public SSAOPostSG(SSAOPostConfig c)
    {
        config = c;
    }

    public void SetShader(Material m)
    {
        Shader s = Shader.Find("Waltzing Atoms/ssaoPost");
        m.shader = s;

        m.SetFloat("_Radius", config.radius);
        m.SetFloat("_SSAOFactor", config.ssao_factor);
    }
}

public class SSAOPostConfig
{
    public float radius { get; set; }
    public float ssao_factor { get; set; }
}
