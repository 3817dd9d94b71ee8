using UnityEngine;

public class SchoolSG : IShaderGenerator
{
    /// <summary>
    /// JsonShaderProvider never chooses this generator.
    /// </summary>
    public void SetShader(Material m)
    {
        Shader s = Shader.Find("Custom/school");
        m.shader = s;
    }
}
