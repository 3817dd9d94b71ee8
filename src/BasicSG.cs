/*
 * Applies the basic custom shader to a material and copies the config's smoothness and metallic
 * values into the material's _Glossiness and _Metallic properties.
 */
using UnityEngine;

public class BasicSG : IShaderGenerator
{
    private BasicShaderConfig config;
    public BasicSG(BasicShaderConfig c)
    {
        config = c;
    }
    public void SetShader(Material m)
    {
        Shader s = Shader.Find("Custom/basic");
        m.shader = s;
        m.SetFloat("_Glossiness", config.smoothness);
        m.SetFloat("_Metallic", config.metallic);
    }
}

public class BasicShaderConfig
{
    public float smoothness { get; set; }
    public float metallic { get; set; }
}
