using UnityEngine;


public class GPUTextureScale
{
	/// <summary>
	/// Scales on the GPU and copies the pixels into a new mipmapped ARGB32 texture. src is
	/// overwritten during the scaling as well.
	/// </summary>
	public static Texture2D scaled( Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear )
	{
		Rect texR = new Rect(0,0,width,height);
		_gpu_scale(src,width,height,mode);
		
		//Get rendered data back to a new texture
		Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
		result.Resize(width, height);
		// ReadPixels reads from RenderTexture.active, which _gpu_scale leaves set to the scaled
		// target, so this must run right after it.
		result.ReadPixels(texR, 0, 0, true);
		// The scaled target is freed once its pixels have been read.
		RenderTexture rtt = RenderTexture.active;
		RenderTexture.active = null;
		rtt.Release();
		return result;
	}


	public static void scale( Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear )
	{
		Rect texR = new Rect(0,0,width,height);
		_gpu_scale(tex,width,height,mode);
		
		// Update new texture
		tex.Resize(width, height);
		tex.ReadPixels(texR, 0, 0, true);
		RenderTexture rtt = RenderTexture.active;
		RenderTexture.active = null;
		rtt.Release();
		tex.Apply(true);	//Remove this if you hate us applying textures for you :)
	}


	// Internal unility that renders the source texture into the RTT - the scaling method itself.
	static void _gpu_scale( Texture2D src, int width, int height, FilterMode fmode )
	{
		//We need the source texture in VRAM because we render with it
		src.filterMode = fmode;
		// The filter mode set here controls how Blit samples src. Apply uploads src so the GPU has
		// its current pixels.
		src.Apply(true);	

		//Using RTT for best quality and performance. Thanks, Unity 5
		RenderTexture rtt = new RenderTexture(width, height, 32);

        // Blit stretches all of src onto a width by height target, and that is the actual scaling.
        Graphics.Blit(src, rtt);
		// Update new texture
		RenderTexture.active = rtt;
		// Only the part of the target that fits into src is read, so scaling up stays in bounds.
		src.ReadPixels(new Rect(0,0,Mathf.Min(rtt.width,src.width),Mathf.Min(rtt.height,src.height)),0,0);
        src.Apply();	
		
		
	}

}
