/*
 * Switches a material to the none shader and sets no properties.
 */
using UnityEngine;

public class NoneSG : IShaderGenerator
{
    public void SetShader(Material m)
    {
        Shader s = Shader.Find("Waltzing Atoms/none");
        m.shader = s;
    }
}
