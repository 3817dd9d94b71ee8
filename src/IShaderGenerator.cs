/*
 * Single-method contract for configuring a shader on the given Material.
 */
using UnityEngine;

public interface IShaderGenerator
{
    void SetShader(Material m);
}
