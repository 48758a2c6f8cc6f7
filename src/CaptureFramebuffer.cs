/*
 * Image effect that takes one rendered frame, downsamples it, blurs it in repeated shader passes
 * and copies the result into captureTexture, while passing the original frame through unchanged.
 * After one capture it deactivates its own GameObject, so it must be reactivated for each new
 * capture. Temporary textures come from RenderTextureMng, and each one is released once its
 * successor holds the image.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CaptureFramebuffer : ImageEffectBase
{
	public RenderTexture captureTexture;

	public int downsample = 4;
	public float blurSize = 3.0f;
	public int blurIterations = 2;

	public bool blur = true;

	protected override void Start() {
		if(!SystemInfo.supportsRenderTextures) {
			enabled = false;
			return;
		}

		base.Start();
	}
	protected override void OnDisable() {
		if(!SystemInfo.supportsImageEffects) {
			enabled = false;
			return;
		}
		if(shader == null || !shader.isSupported) {
			enabled = false;
		}
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		// With downsample 4 the shift divides width and height by 16, so 1920x1080 becomes 120x67,
		// and widthMod is 1/16.
		float widthMod = 1.0f / (1.0f * (1 << downsample));

		int rtWidth = source.width >> downsample;
		int rtHeight = source.height >> downsample;
		RenderTexture tempRt = RenderTextureMng.GetTemporary(rtWidth, rtHeight, 0, source.format);
		tempRt.filterMode = FilterMode.Bilinear;
		Graphics.Blit(source, tempRt, material, 0);

		Vector4 parameter = Vector4.zero;
		int pass = 0;
		// Each iteration widens the offset by n and runs shader passes 1 and 2 (pass stays 0),
		// moving the image into a fresh temporary each time. With blurSize 3 and widthMod 1/16,
		// parameter.x is 0.1875 on iteration 0 and 1.1875 on iteration 1.
		for(int n=0; n<blurIterations; ++n) {
			float offset = n;

			parameter.x = blurSize * widthMod + offset;
			parameter.y = -blurSize * widthMod - offset;
			material.SetVector("_Parameter", parameter);

			RenderTexture rt = RenderTextureMng.GetTemporary(rtWidth, rtHeight, 0, source.format);
			rt.filterMode = FilterMode.Bilinear;
			Graphics.Blit(tempRt, rt, material, 1 + pass);
			RenderTextureMng.ReleaseTemporary(tempRt);
			tempRt = rt;

			rt = RenderTextureMng.GetTemporary(rtWidth, rtHeight, 0, source.format);
			rt.filterMode = FilterMode.Bilinear;
			Graphics.Blit(tempRt, rt, material, 2 + pass);
			RenderTextureMng.ReleaseTemporary(tempRt);
			tempRt = rt;
		}

		if(captureTexture != null) {
			captureTexture.MarkRestoreExpected();
			Graphics.Blit(tempRt, captureTexture);
		}

		// The screen still receives the unblurred source; only captureTexture gets the blur.
		Graphics.Blit(source, destination);

		RenderTextureMng.ReleaseTemporary(tempRt);

		// The capture is one-shot, so deactivating here stops further frames from being processed.
		this.gameObject.SetActive(false);
	}
}
