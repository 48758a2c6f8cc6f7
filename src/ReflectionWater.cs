/*
 * Switches the _RefTex of each registered material between one shared reflection render texture
 * and that material's own texture, following the component's enabled state. It also refreshes the
 * reflection every other frame from this camera's image.
 */
using System.Collections.Generic;
using UnityEngine;

// 水面の反射用スクリプト
public class ReflectionWater : MonoBehaviour
{
	[SerializeField]
	private RenderTexture _refTex;
	private List<Material> _refMaterial = new List<Material>();
	private List<Texture2D> _refFakeTex = new List<Texture2D>();

	public void Clear()
	{
		_refMaterial.Clear();
		_refFakeTex.Clear();
	}
	
	public void AddMaterial(Material mat)
	{
		// Materials without _RefTex are ignored. The original texture is stored at the same index,
		// so the two lists stay aligned.
		if(mat.HasProperty("_RefTex")){
			_refMaterial.Add(mat);
			_refFakeTex.Add(mat.GetTexture("_RefTex") as Texture2D);
		}
	}

	public void SetReflection(bool enable)
	{
		if(enable){
			if(_refTex == null){
        // Sized like the manager's ScrTex: the height is capped at 256 and the width is half of
        // it, so a result of 512 gives 128x256.
        var pow = Mathf.Min(GraphicsUtil.GetExponentLE(Screen.height), 256);
        var pow2 = pow / 2;

				_refTex = new RenderTexture( pow2, pow, 0, RenderTextureFormat.RGB565 );
				_refTex.name = "Reflection";
			}
		}else{
			if(_refTex != null){
				Destroy(_refTex);
				_refTex = null;
			}
		}

		for(int i=0; i<_refMaterial.Count; i++){
			// Disabling restores each original texture. A non-Texture2D original was stored as
			// null by the as cast.
			var tex = enable ? (Texture)_refTex : _refFakeTex[i];
			_refMaterial[i].SetTexture("_RefTex", tex);
		}
	}

	private void OnEnable()
	{
		SetReflection(true);
	}

	private void OnDisable()
	{
		SetReflection(false);
	}

	private void OnDestroy()
	{
		if(_refTex != null){
			_refTex.Release();
			Destroy(_refTex);
			_refTex = null;
		}
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		// On even frames only, the image is copied into the reflection texture.
		// MarkRestoreExpected tells Unity the old contents are meant to be overwritten.
		if(_refTex != null && (Time.frameCount & 1) == 0){
			_refTex.MarkRestoreExpected();
			Graphics.Blit(src, _refTex);
		}
		// Every frame, the image is still passed to the screen unchanged.
		Graphics.Blit(src, (RenderTexture)null);
	}
}
