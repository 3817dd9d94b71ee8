/*
 * Switches a material to the diffuse alpha-sorted shader and sets no properties.
 */
using UnityEngine;

public class DiffuseAlphaSortedSG : IShaderGenerator
{
    public void SetShader(Material m)
    {
        Shader s = Shader.Find("b35.200/diffuse alpha sorted");
        m.shader = s;
    }
}
