/*
 * Caches one PresetParam per render queue value, so repeated GetParam calls return the same shared
 * instance. Changing a returned object therefore changes it for every caller of that queue, and
 * entries are never removed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// シェーダ置き換え時の描画設定(GraphicsUtil.ReplaceShaders に渡す)
/// GetParam はレンダーキューごとに一つの設定を作って使い回す。
/// </summary>
public class RenderPreset
{
	public class PresetParam
	{
		public bool	change;				// 置き換え時にこの設定を適用するか
		public int	renderQueue = -1;	// 負ならレンダーキューは変えない
	}

	static Dictionary<int, PresetParam> s_params = new Dictionary<int, PresetParam>();

	/// <summary>
	/// レンダーキューを指定の値にする設定
	/// </summary>
	public static PresetParam GetParam(int renderQueue)
	{
		PresetParam param;
		if (!s_params.TryGetValue(renderQueue, out param))
		{
			param = new PresetParam();
			param.change = true;
			param.renderQueue = renderQueue;
			s_params.Add(renderQueue, param);
		}
		return param;
	}
}
