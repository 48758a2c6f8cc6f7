// Stand-in for the NGUI widget kit: UIDrawCall, one batch of widget geometry that a panel would
// hand to the renderer. Nothing is rendered; the batch keeps its geometry and its material.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The widgets of one panel that share a material, texture and shader and follow each other in
/// depth order, with their geometry put together. <see cref="dynamicMaterial"/> is the batch's own
/// copy of the widgets' material: changes to it are what the batch would draw with.
/// </summary>
public class UIDrawCall
{
	public enum Clipping
	{
		None,
		TextureMask,
		SoftClip,
		ConstrainButDontClip,
	}

	public UIPanel panel;
	public int depthStart = int.MaxValue;
	public int depthEnd = int.MinValue;
	public int renderQueue;
	public int sortingOrder;
	public Clipping clipping;

	public Material baseMaterial;
	public Texture mainTexture;
	public Shader shader;
	public Material dynamicMaterial;

	public List<UIWidget> widgets = new List<UIWidget>();

	public BetterList<Vector3> verts = new BetterList<Vector3>();
	public BetterList<Vector2> uvs = new BetterList<Vector2>();
	public BetterList<Color32> cols = new BetterList<Color32>();

	public bool isDirty = true;

	public int finalRenderQueue
	{
		get { return renderQueue; }
	}

	public int triangles
	{
		get { return (verts.size >> 1); }
	}

	/// <summary>Whether a widget may join this batch.</summary>
	public bool Matches(UIWidget w)
	{
		return w.material == baseMaterial && w.mainTexture == mainTexture && w.shader == shader;
	}

	public void Add(UIWidget w)
	{
		widgets.Add(w);
		if (w.depth < depthStart)
		{
			depthStart = w.depth;
		}
		if (w.depth > depthEnd)
		{
			depthEnd = w.depth;
		}
		w.drawCall = this;
		isDirty = true;
	}

	/// <summary>
	/// Puts the widgets' geometry together, in the panel's space, and makes the batch's material
	/// copy when there is none yet.
	/// </summary>
	public void Build()
	{
		verts.Clear();
		uvs.Clear();
		cols.Clear();
		Transform pt = (panel != null) ? panel.cachedTransform : null;
		for (int i = 0; i < widgets.Count; ++i)
		{
			UIWidget w = widgets[i];
			Transform wt = w.cachedTransform;
			for (int j = 0; j < w.verts.size; ++j)
			{
				Vector3 v = wt.TransformPoint(w.verts.buffer[j]);
				verts.Add(pt != null ? pt.InverseTransformPoint(v) : v);
			}
			for (int j = 0; j < w.uvs.size; ++j)
			{
				uvs.Add(w.uvs.buffer[j]);
			}
			for (int j = 0; j < w.cols.size; ++j)
			{
				cols.Add(w.cols.buffer[j]);
			}
		}
		if (dynamicMaterial == null && baseMaterial != null)
		{
			dynamicMaterial = new Material(baseMaterial);
			dynamicMaterial.name = "[NGUI] " + baseMaterial.name;
		}
		if (dynamicMaterial != null)
		{
			dynamicMaterial.renderQueue = renderQueue;
		}
		isDirty = false;
	}

	public void Destroy()
	{
		for (int i = 0; i < widgets.Count; ++i)
		{
			if (widgets[i] != null && widgets[i].drawCall == this)
			{
				widgets[i].drawCall = null;
			}
		}
		widgets.Clear();
		if (dynamicMaterial != null)
		{
			Object.DestroyImmediate(dynamicMaterial);
			dynamicMaterial = null;
		}
	}
}
