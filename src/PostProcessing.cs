/*
 * Runs the post effects named in the JSON lighting config over a camera's rendered image each
 * frame. Start asks JsonShaderProvider for the effect list and gives each effect its own material,
 * which also sets the camera's depth texture mode. It then picks one of three render paths by
 * effect count. OnRenderImage forwards to that path: with zero effects it copies the image, with
 * one it writes straight into the destination, and with several it chains them through two
 * temporary textures. The Apply methods hold each effect's pass sequence and depend on the pass
 * numbering of their shaders.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The GetComponent&lt;Camera&gt;() calls in Start and ApplyDepthOfField rely on this attribute
/// keeping a Camera on the same object.
/// </summary>
[RequireComponent(typeof(Camera))]
public class PostProcessing : MonoBehaviour
{
    private delegate void OnRenderImageDelegate(RenderTexture src, RenderTexture dest);
    /// <summary>
    /// Common signature of the three Apply methods, so the one-effect path can store whichever one
    /// applies.
    /// </summary>
    private delegate void ApplyEffectDelegate(RenderTexture src, RenderTexture dest, Material m);

    public Material mat;

    /// <summary>
    /// Bound to _RandomTexture before the first SSAO pass.
    /// </summary>
    public Texture RandomTexture;
    /// <summary>
    /// Divisor for the SSAO low-resolution targets. With 2, a 1280 by 720 source gives 640 by 360,
    /// and integer division rounds odd sizes down, so 1001 gives 500.
    /// </summary>
    private int resizeFactor = 2;

    /// <summary>
    /// Effect names in the order Start added them; only the count and the first element are read.
    /// </summary>
    private List<string> shaders;
    private Dictionary<string, PostProcessingShader> usedPostProcessingShaders;
    /// <summary>
    /// One material per effect name, created in Start and reused every frame.
    /// </summary>
    private Dictionary<string, Material> usedPostProcessingMaterials;
    private PostProcessingShader usedPostProcessingShader;

    /// <summary>
    /// Set in Start to NoPostEffect, OnePostEffect or ManyPostEffect.
    /// </summary>
    private OnRenderImageDelegate currentOnRenderImage;

    /// <summary>
    /// Used only on the one-effect path, together with the material below.
    /// </summary>
    private ApplyEffectDelegate onePostEffectApply;
    private Material oneEffectMaterial;

    void Start()
    {
        shaders = new List<string>();

        // Default path, kept when two or more effects are listed.
        currentOnRenderImage = ManyPostEffect;
        IShaderProvider shaderProvider = new JsonShaderProvider();
        usedPostProcessingShaders = shaderProvider.GetPostProcessingShadersList();

        usedPostProcessingMaterials = new Dictionary<string, Material>();
        foreach (KeyValuePair<string, PostProcessingShader> postProcessingElement in usedPostProcessingShaders)
        {
            // Each material starts on the none shader, and SetPostProcessingShader then swaps in
            // the effect's shader and properties.
            Material m = new Material(Shader.Find("Waltzing Atoms/none"));
            // This also switches the camera to DepthNormals, because every listed effect kind
            // makes SetShader return 2.
            shaderProvider.SetPostProcessingShader(postProcessingElement.Key, GetComponent<Camera>(), m);
            usedPostProcessingMaterials.Add(postProcessingElement.Key, m);
            shaders.Add(postProcessingElement.Key);
        }

        // With no effects the image is only copied, so no temporaries are allocated.
        if (shaders.Count == 0)
        {
            currentOnRenderImage = NoPostEffect;
        }
        else if (shaders.Count == 1)
        {
            // A single effect skips the temporaries of ManyPostEffect and renders from src
            // straight into dest.
            currentOnRenderImage = OnePostEffect;
            PostProcessingShader oneEffect = usedPostProcessingShaders[shaders[0]];
            oneEffectMaterial = usedPostProcessingMaterials[shaders[0]];
            switch (oneEffect)
            {
                case PostProcessingShader.EdgeDetection:
                    onePostEffectApply = ApplyEdgeDetection;
                    break;
                case PostProcessingShader.DoF:
                    onePostEffectApply = ApplyDepthOfField;
                    break;
                case PostProcessingShader.SSAO:
                    onePostEffectApply = ApplySSAO;
                    break;
                // Any other kind falls back to a plain copy.
                default:
                    currentOnRenderImage = NoPostEffect;
                    break;
            }
        }
    }

    /// <summary>
    /// Unity calls this after the camera has rendered. The chosen path writes the final image into
    /// dest.
    /// </summary>
    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        currentOnRenderImage.Invoke(src, dest);
    }

    private void NoPostEffect(RenderTexture src, RenderTexture dest)
    {
        Graphics.Blit(src, dest);
    }

    private void OnePostEffect(RenderTexture src, RenderTexture dest)
    {
        onePostEffectApply.Invoke(src, dest, oneEffectMaterial);
    }

    /// <summary>
    /// Two temporaries with src's size, depth and format form a ping-pong pair: former holds the
    /// result so far, and current receives the next effect.
    /// </summary>
    private void ManyPostEffect(RenderTexture src, RenderTexture dest)
    {
        RenderTexture formerPostProcessingEffectResult =
            RenderTexture.GetTemporary(src.width, src.height, src.depth, src.format);
        RenderTexture currentPostProcessingEffectResult =
            RenderTexture.GetTemporary(src.width, src.height, src.depth, src.format);
        Graphics.Blit(src, formerPostProcessingEffectResult);

        // Effects run in the dictionary's enumeration order, each one reading the previous
        // effect's output.
        foreach (KeyValuePair<string, PostProcessingShader> shaderElement in usedPostProcessingShaders)
        {
            Material mat = usedPostProcessingMaterials[shaderElement.Key];
            switch (shaderElement.Value)
            {
                case (PostProcessingShader.EdgeDetection):
                    ApplyEdgeDetection(formerPostProcessingEffectResult, currentPostProcessingEffectResult, mat);
                    break;
                case (PostProcessingShader.DoF):
                    ApplyDepthOfField(formerPostProcessingEffectResult, currentPostProcessingEffectResult, mat);
                    break;
                case (PostProcessingShader.SSAO):
                    ApplySSAO(formerPostProcessingEffectResult, currentPostProcessingEffectResult, mat);
                    break;
                default:
                    Graphics.Blit(formerPostProcessingEffectResult, currentPostProcessingEffectResult);
                    break;
            }
            // Copying back means the next effect, and the final copy to dest, read the accumulated
            // result. With effects A then B, dest receives B applied to A's output.
            Graphics.Blit(currentPostProcessingEffectResult, formerPostProcessingEffectResult);
        }

        Graphics.Blit(formerPostProcessingEffectResult, dest);

        // Both temporaries go back to Unity's pool every frame; skipping a release would allocate
        // new textures frame after frame.
        RenderTexture.ReleaseTemporary(formerPostProcessingEffectResult);
        RenderTexture.ReleaseTemporary(currentPostProcessingEffectResult);
    }

    #region Post Effect Programs

    /// <summary>
    /// Runs the material's default pass into a temporary without a depth buffer, then copies that
    /// temporary into dest.
    /// </summary>
    private void ApplyEdgeDetection(RenderTexture src, RenderTexture dest, Material m)
    {
        RenderTexture rt = RenderTexture.GetTemporary(src.width, src.height, 0);
        Graphics.Blit(src, rt, m);
        Graphics.Blit(rt, dest);
        RenderTexture.ReleaseTemporary(rt);
    }

    /// <summary>
    /// Passes 0 to 3 must run in this order, because each later pass reads the previous result
    /// through a texture property set just before it. Passes 1 and 2 blit from null, so _BlurTex is
    /// their only input.
    /// </summary>
    private void ApplySSAO(RenderTexture src, RenderTexture dest, Material m)
    {
        RenderTexture rtNorm = RenderTexture.GetTemporary(src.width, src.height, 0);
        RenderTexture rtLowRes1 = RenderTexture.GetTemporary(src.width / resizeFactor, src.height / resizeFactor, 0);
        RenderTexture rtLowRes2 = RenderTexture.GetTemporary(src.width / resizeFactor, src.height / resizeFactor, 0);
        RenderTexture rtLowRes3 = RenderTexture.GetTemporary(src.width / resizeFactor, src.height / resizeFactor, 0);

        m.SetTexture("_RandomTexture", RandomTexture);
        Graphics.Blit(src, rtNorm, m, 0);                   // Calculate Ambient Occlusion
        m.SetTexture("_BlurTex", rtNorm);
        Graphics.Blit(null, rtLowRes1, m, 1);               // Downsample
        m.SetTexture("_BlurTex", rtLowRes1);
        Graphics.Blit(null, rtLowRes2, m, 2);               // Blur horizontally + vertically
        m.SetTexture("_SSAO", rtLowRes2);
        Graphics.Blit(src, dest, m, 3);                     // Blend AO with original image

        RenderTexture.ReleaseTemporary(rtNorm);
        RenderTexture.ReleaseTemporary(rtLowRes1);
        RenderTexture.ReleaseTemporary(rtLowRes2);
        RenderTexture.ReleaseTemporary(rtLowRes3);
    }

    /// <summary>
    /// Builds a near image and a far image from src with passes 1 and 2, blurs the near images with
    /// passes 3 then 4, and composites them over the far image with pass 5.
    /// </summary>
    private void ApplyDepthOfField(RenderTexture src, RenderTexture dest, Material m)
    {
        RenderTexture blurTex1 = RenderTexture.GetTemporary(src.width, src.height, 0);
        RenderTexture blurTex2 = RenderTexture.GetTemporary(src.width, src.height, 0);
        RenderTexture nearGauss = RenderTexture.GetTemporary(src.width, src.height, 0);
        RenderTexture farGauss = RenderTexture.GetTemporary(src.width, src.height, 0);
        RenderTexture near = RenderTexture.GetTemporary(src.width, src.height, 0);

        // near starts as a plain copy of src; it is blurred below and then bound as _NearTex.
        Graphics.Blit(src, near);

        // Pass 1 writes nearGauss and pass 2 writes farGauss, both read from the same unblurred
        // src.
        Graphics.Blit(src, nearGauss, m, 1);
        Graphics.Blit(src, farGauss, m, 2);

        // Circles of Confusion for near & far
        m.SetColor("_ClearColor", GetComponent<Camera>().backgroundColor);

        // Passes 3 and 4 form one blur: pass 3 reads _BlurTex into blurTex1, and pass 4 reads
        // blurTex1 back into near, so near ends up blurred in place.
        m.SetTexture("_BlurTex", near);
        Graphics.Blit(null, blurTex1, m, 3);

        m.SetTexture("_BlurTex", blurTex1);
        Graphics.Blit(null, near, m, 4);

        Graphics.Blit(near, dest);
        
        // The same two-pass blur is applied to nearGauss, using blurTex2.
        m.SetTexture("_BlurTex", nearGauss);
        Graphics.Blit(null, blurTex2, m, 3);

        m.SetTexture("_BlurTex", blurTex2);
        Graphics.Blit(null, nearGauss, m, 4);

        // _NearTex receives the blurred copy of src and _FarTex the blurred pass-1 result, while
        // farGauss enters the final pass as its source.
        m.SetTexture("_NearTex", near);
        m.SetTexture("_FarTex", nearGauss);

        // Pass 5 writes the final image into dest, replacing the copy of near made above.
        Graphics.Blit(farGauss, dest, m, 5);

        RenderTexture.ReleaseTemporary(blurTex1);
        RenderTexture.ReleaseTemporary(nearGauss);
        RenderTexture.ReleaseTemporary(blurTex2);
        RenderTexture.ReleaseTemporary(farGauss);
        RenderTexture.ReleaseTemporary(near);
    }

    #endregion
}
