/*
 * Loads a face's renderer object and four face textures from asset bundles, and builds the face
 * texture on request. Load stores the path and the color and decal indices, then starts the
 * renderer request. It then runs LoadDecalTexture to completion, which appends the texture
 * requests to texRequests in a fixed order. Next it waits for every pending exRequests entry, and
 * only then invokes the callback. GenerateDecalTexture reads texRequests by position, so it needs
 * a finished Load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CElementFace : CElement
{
	private enum FACE_TEXTURES
	{
		SKIN,
		DECAL,
		EYE,
		HAIR,
		MAX
	}

	/// <summary>
	/// These cached indices let GetTexture rebuild the texture from just a facial expression index.
	/// </summary>
	private int cache_skinColorIdx;

	private int cache_hairColorIdx;

	private int cache_decalTypeIdx;

	private int cache_eyeColorIdx;

	protected List<ExternalRequest> texRequests = new List<ExternalRequest>();

	public CElementFace(int prio, AvatarLoadObj obj)
		: base(prio, obj)
	{
	}

	public override void ReleaseAssetBundles()
	{
		for (int i = 0; i < texRequests.Count; i++)
		{
			ReleaseAB(texRequests[i]);
		}
	}

	public override void Unload(bool shallowUnload = false)
	{
		base.Unload();
		for (int i = 0; i < texRequests.Count; i++)
		{
			UnloadAB(texRequests[i]);
		}
		// Load appends to texRequests, so without this clear a second load would leave positions 0
		// to 3 pointing at the old requests.
		texRequests.Clear();
	}

	public override IEnumerator Load(string path, int skinColorIdx, int hairColorIdx, int decalTypeIdx, int eyeColorIdx, int facialExpressionIdx, cbLoad cbload, int num)
	{
		abPath = path;
		cache_skinColorIdx = skinColorIdx;
		cache_hairColorIdx = hairColorIdx;
		cache_decalTypeIdx = decalTypeIdx;
		cache_eyeColorIdx = eyeColorIdx;
		string path_base = path + "_face.assetbundle";
		renderObjectRequest = LoadAsset(path_base, "rendererobject", typeof(GameObject));
		// Waiting here ensures texRequests is complete before the callback can lead to
		// GenerateDecalTexture.
		yield return loadObj.StartCoroutine(LoadDecalTexture(path, skinColorIdx, decalTypeIdx, facialExpressionIdx));
		foreach (ExternalRequest req in exRequests)
		{
			// Null entries are skipped rather than waited on.
			while (req != null && req.IsLoading())
			{
				yield return 0;
			}
		}
		if (cbload != null)
		{
			cbload(num);
		}
	}

	public override Texture GetTexture(int idx)
	{
		return GenerateDecalTexture(idx);
	}

	public Texture GenerateDecalTexture(int facialExpressionIdx)
	{
		return GenerateDecalTexture(cache_skinColorIdx, cache_hairColorIdx, cache_decalTypeIdx, cache_eyeColorIdx, facialExpressionIdx);
	}

	private Texture GenerateDecalTexture(int skinColorIdx, int hairColorIdx, int decalTypeIdx, int eyeColorIdx, int facialExpressionIdx)
	{
		// Without IS_PRO the face texture at position 1 is returned as is, with no colors applied.
		if (!CustomEffectMng.IS_PRO)
		{
			Texture2D result = (Texture2D)texRequests[1].asset;
			return result;
		}
		// Positions are reordered for compositing: the textures go in the order _fc, _ec, _hc,
		// then _fd_001, and the colors go in the order skin, eye, hair.
		Texture2D[] texs = new Texture2D[4]
		{
			(Texture2D)texRequests[0].asset,
			(Texture2D)texRequests[2].asset,
			(Texture2D)texRequests[3].asset,
			(Texture2D)texRequests[1].asset
		};
		Color32[] colors = new Color32[3]
		{
			SingletonMonoBehaviour<AvatarMng>.instance.m_skinColors[skinColorIdx],
			SingletonMonoBehaviour<AvatarMng>.instance.m_eyeColors[eyeColorIdx],
			SingletonMonoBehaviour<AvatarMng>.instance.m_hairColors[hairColorIdx]
		};
		return AvatarModel.FaceTextureComposit(texs, colors);
	}

	private IEnumerator LoadDecalTexture(string path, int skinColorIdx, int decalTypeIdx, int facialExpressionIdx)
	{
		string faceType = "001";
		string[] texNames = new string[4]
		{
			path + "_fc",
			path + "_fd_" + faceType,
			path + "_fd_" + faceType + "_ec",
			path + "_fd_" + faceType + "_hc"
		};
		// Each request finishes before the next starts, so texRequests positions match texNames;
		// for path "x", position 1 is "x_fd_001.assetbundle".
		for (int i = 0; i < texNames.Length; i++)
		{
			ExternalRequest r = LoadAsset(texNames[i] + ".assetbundle", null, typeof(Texture2D));
			while (r.IsLoading())
			{
				yield return 0;
			}
			texRequests.Add(r);
		}
	}
}
