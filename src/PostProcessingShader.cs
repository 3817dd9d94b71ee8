/*
 * Post-processing options: None plus three effects, EdgeDetection, DoF and SSAO.
 */
using UnityEngine;

public enum PostProcessingShader
{
    None, EdgeDetection, DoF, SSAO
}
