/*
 * Contract for assigning shaders by name, by prefab kind, or as a post-processing pass on a
 * camera.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IShaderProvider
{
    int SetShader(string name, Material m);
    void SetShaderForElement(SupportedPrefabs p, Material m);
    void SetPostProcessingShader(string name, Camera c, Material m);

    /// <summary>
    /// Maps each name to its PostProcessingShader value.
    /// </summary>
    Dictionary<string, PostProcessingShader> GetPostProcessingShadersList();
    
}
