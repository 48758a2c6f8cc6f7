using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Globalization;

using Earth.Primitive;

/// <summary>
/// UI関連ユーティリティクラス
/// </summary>
public static class uiUtil
{
	public class ResetableUtil : Resetable
	{
		public ResetableUtil() {}

		#region ループ用実装
		public override void OnStartScene_Impl() { cache_uiRoot = null; }
		public override void OnEndScene_Impl() { cache_uiRoot = null; }
		#endregion ループ用実装
	}

	#region 定数
	// 表示文字列で改行させるキー
	private const string MsgTextReturn = "\r\n";
	#endregion 定数

	#region uiRootからのユーティリティ

	/// <summary>
	/// 画面の横幅取得
	/// </summary>
	/// <returns></returns>
	public static readonly float screenBaseWidth = 540.0f;
	/// <summary>
	/// 画面の縦幅取得
	/// </summary>
	/// <returns></returns>
	public static readonly float screenBaseHeight = 960.0f;

	/// <summary>
	/// 画面の横幅取得
	/// </summary>
	/// <returns></returns>
	public static float screenWidth { get { return (float)Screen.width; } }
	/// <summary>
	/// 画面の縦幅取得
	/// </summary>
	/// <returns></returns>
	public static float screenHeight { get { return (float)Screen.height; } }

	/// <summary>
	/// 画面のスケール 16:9の面積１に対するスケール
	/// :縦が540x960（上下に余ができる）の場合0.5625
	/// :横が960x540（左右に余ができる）の場合は1.0
	/// </summary>
	/// <returns></returns>
	public static float screenScale { get { return GetScreenScaleFactor(); } }

	/// <summary>
	/// 指定した上限、下限で切った画面のスケール
	/// :最大値、最小値に０を設定するとそれ以上制上限は無い
	/// <param name="max">上限</param>
	/// <param name="min">下限</param>
	/// <returns></returns>
	public static float GetScreenScaleFactor(float max = 0.0f, float min = 0.0f)
	{
		float scale = Mathf.Min((screenWidth / screenBaseWidth), (screenHeight / screenBaseHeight));

		if ( 0.0f < max ) { scale = Mathf.Min(scale, max); }
		if ( 0.0f < min ) { scale = Mathf.Max(scale, min); }

		return scale;
	}

	/// フルスクリーン時のサイズ補正倍率を取得する
	public static float GetFullScreenScaleFHD()
	{
		return Mathf.Max( screenWidth / uiUtil.screenBaseWidth,
						  screenHeight / uiUtil.screenBaseHeight );
	}

	/// フルスクリーン時のサイズ補正倍率を取得する(横持ち専用)
	public static float GetFullScreenScaleAir()
	{
		return Mathf.Max( screenWidth / 720.0f,
						  screenHeight / 960.0f );
	}

	/// <summary>
	/// 画面の上
	/// </summary>
	/// <returns></returns>
	public static float screenTop { get { return screenHeight / 2.0f; } }
	/// <summary>
	/// 画面の下
	/// </summary>
	/// <returns></returns>
	public static float screenBottom { get { return -screenHeight / 2.0f; ;} }
	/// <summary>
	/// 画面の左
	/// </summary>
	/// <returns></returns>
	public static float screenLeft { get { return -screenWidth / 2.0f; } }
	/// <summary>
	/// 画面の右
	/// </summary>
	/// <returns></returns>
	public static float screenRight { get { return screenWidth / 2.0f; } }
	#endregion uiRootからのユーティリティ

	#region IList関連
	/// <summary>
	/// リストのシャッフル
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="list"></param>
	public static IList<T> Shuffle<T>(this IList<T> list)
	{
		int n = list.Count;
		while (n > 1)
		{
			n--;
			int k = UnityEngine.Random.Range(0, n + 1);
			T value = list[k];
			list[k] = list[n];
			list[n] = value;
		}
		return list;
	}
	#endregion IList関連

	#region GameObject
	private static Transform cache_uiRoot = null;

	/// <summary>
	/// Screen座標系に対するUiのスケール値を取得
	/// </summary>
	/// <returns></returns>
	public static Vector2 GetUIRootScale()
	{
		// uiRootからスケールを取得
		if (cache_uiRoot == null)
		{
			GameObject UiParent = GameObject.Find("UI");
			if (UiParent != null)
			{
				UIRoot root = UiParent.GetComponentInChildren<UIRoot>();
				if (root != null)
				{
					cache_uiRoot = root.transform;
				}
			}
		}
		if (cache_uiRoot == null)
		{
			return Vector2.zero;
		}
		else
		{
			return cache_uiRoot.localScale;
		}
	}

	/// <summary>
	/// 有効化の切り替え
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="active"></param>
	public static void SetActive(GameObject obj, bool active)
	{
		if (obj != null)
		{
			try
			{
				// 呼び出し回数を減らすため
				if (obj.activeSelf != active)
				{
					obj.SetActive(active);
				}
			}
			catch { }
		}
	}
	/// <summary>
	/// 有効化の切り替え
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="active"></param>
	public static void SetActive(this Transform trans, bool active)
	{
		if (trans != null)
		{
			SetActive(trans.gameObject, active);
		}
	}
	/// <summary>
	/// 有効化の切り替え
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="active"></param>
	public static void SetActive(this Transform trans, string path, bool active)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetActive(trans, active);
			}
			else
			{
				SetActive(trans.FindChild(path), active);
			}
		}
	}
	/// <summary>
	/// 有効化の切り替え
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="active"></param>
	public static void SetActive(nguiObject obj, bool active)
	{
		if (obj != null)
		{
			SetActive(obj.gameObject, active);
		}
	}

	/// <summary>
	/// 有効化の確認
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	public static bool IsActive(GameObject obj)
	{
		if (obj != null)
		{
			return obj.activeSelf;
		}
		return false;
	}
	/// <summary>
	/// 有効化の確認
	/// </summary>
	/// <param name="trans"></param>
	/// <returns></returns>
	public static bool IsActive(Transform trans)
	{
		if (trans != null)
		{
			return IsActive(trans.gameObject);
		}
		return false;
	}
	/// <summary>
	/// 有効化の確認
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	public static bool IsActive(nguiObject obj)
	{
		if (obj != null)
		{
			return IsActive(obj.gameObject);
		}
		return false;
	}
	/// <summary>
	/// コンポーネントの有効確認(コンポーネントが有効かつゲームオブジェクトが有効)
	/// </summary>
	/// <param name="b"></param>
	/// <returns></returns>
	public static bool IsActive(Behaviour b)
	{
		if (b != null)
		{
			return (b.enabled && IsActive(b.gameObject));
		}
		return false;
	}

	/// <summary>
	/// 有効化の確認
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	public static bool IsActiveInHierarchy(GameObject obj)
	{
		if (obj != null)
		{
			return obj.activeInHierarchy;
		}
		return false;
	}
	/// <summary>
	/// 有効化の確認
	/// </summary>
	/// <param name="trans"></param>
	/// <returns></returns>
	public static bool IsActiveInHierarchy(Transform trans)
	{
		if (trans != null)
		{
			return IsActiveInHierarchy(trans.gameObject);
		}
		return false;
	}
	/// <summary>
	/// 有効化の確認
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	public static bool IsActiveInHierarchy(nguiObject obj)
	{
		if (obj != null)
		{
			return IsActiveInHierarchy(obj.gameObject);
		}
		return false;
	}
	/// <summary>
	/// コンポーネントの有効確認(コンポーネントが有効かつゲームオブジェクトが有効)
	/// </summary>
	/// <param name="b"></param>
	/// <returns></returns>
	public static bool IsActiveInHierarchy(Behaviour b)
	{
		if (b != null)
		{
			return (b.enabled && IsActiveInHierarchy(b.gameObject));
		}
		return false;
	}
	/// <summary>
	/// コンポーネントの有効確認(コンポーネントが有効かつゲームオブジェクトが有効)
	/// </summary>
	/// <param name="col"></param>
	/// <returns></returns>
	public static bool IsActiveInHierarchy(Collider col)
	{
		if (col != null)
		{
			return ( col.enabled && IsActiveInHierarchy(col.gameObject) );
		}
		return false;
	}

	/// <summary>
	/// MonoBehaviourの有効化の切り替え
	/// ボタンとコライダー対応
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="obj"></param>
	/// <param name="enabled"></param>
	public static void SetEnabled<T>(GameObject obj, bool enabled)
		where T : Component
	{
		if (obj != null)
		{
			T comp = obj.GetComponent<T>();
			if (comp != null)
			{
				MonoBehaviour mono = comp as MonoBehaviour;
				if (mono != null)
				{
					if (mono.enabled != enabled)
					{
						mono.enabled = enabled;
					}
				}
				else
				{
					Collider col = comp as Collider;
					if (col != null)
					{
						if (col.enabled != enabled)
						{
							col.enabled = enabled;
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// MonoBehaviourの有効化の切り替え
	/// ボタンとコライダー対応
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="trans"></param>
	/// <param name="enabled"></param>
	public static void SetEnabled<T>(Transform trans, bool enabled)
		where T : Component
	{
		if (trans != null)
		{
			SetEnabled<T>(trans.gameObject, enabled);
		}
	}
	/// <summary>
	/// MonoBehaviourの有効化の切り替え
	/// ボタンとコライダー対応
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="enabled"></param>
	public static void SetEnabled<T>(Transform trans, string path, bool enabled)
		where T : Component
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetEnabled<T>(trans, enabled);
			}
			else
			{
				SetEnabled<T>(trans.FindChild(path), enabled);
			}
		}
	}

	/// <summary>
	/// Depthの変更
	/// 指定したゲームオブジェクト以下にあるすべてのUIWidgetが対象
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="depth"></param>
	public static void SetDepth(GameObject obj, int depth)
	{
		SetDepthMin(obj, depth);
	}
	/// <summary>
	/// Depthの変更(ゲームオブジェクトのアタッチした時のデプスをdepthに変更する)
	/// 指定したゲームオブジェクト以下にあるすべてのUIWidgetが対象
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="depth"></param>
	public static void SetDepth(this Transform trans, int depth)
	{
		SetDepthMin(trans, depth);
	}
	/// <summary>
	/// Depthの変更(ゲームオブジェクトのアタッチした時のデプスをdepthに変更する)
	/// 指定したゲームオブジェクト以下にあるすべてのUIWidgetが対象
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="depth"></param>
	public static void SetDepth(this Transform trans, string path, int depth)
	{
		SetDepthMin(trans, path, depth);
	}

	/// <summary>
	/// Depthの変更(ゲームオブジェクトのアタッチした時のデプスをdepthに変更する)
	/// 指定したゲームオブジェクト以下にあるすべてのUIWidgetが対象
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="depth"></param>
	public static void SetDepthMin(GameObject obj, int depth)
	{
		if (obj != null)
		{
			SetDepthMin(obj.GetComponentsInChildren<UIWidget>(true), depth);
		}
	}
	/// <summary>
	/// Depthの変更(ゲームオブジェクトのアタッチした時のデプスをdepthに変更する)
	/// 指定したゲームオブジェクト以下にあるすべてのUIWidgetが対象
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="depth"></param>
	public static void SetDepthMin(this Transform trans, int depth)
	{
		if (trans != null)
		{
			SetDepthMin(trans.GetComponentsInChildren<UIWidget>(true), depth);
		}
	}
	/// <summary>
	/// Depthの変更(ゲームオブジェクトのアタッチした時のデプスをdepthに変更する)
	/// 指定したゲームオブジェクト以下にあるすべてのUIWidgetが対象
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="depth"></param>
	public static void SetDepthMin(this Transform trans, string path, int depth)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetDepth(trans, depth);
			}
			else
			{
				SetDepth(trans.FindChild(path), depth);
			}
		}
	}

	/// <summary>
	/// Depthの変更(ウィジェットのアタッチした時のデプスをdepthに変更する)
	/// 指定したウィジェット以下にあるすべてのUIWidgetが対象
	/// </summary>
	/// <param name="widget"></param>
	/// <param name="depth"></param>
	public static void SetDepthMin(UIWidget widget, int depth)
	{
		if (widget != null)
		{
			SetDepthMin(widget.transform, depth);
		}
	}

	/// <summary>
	/// Depthの変更(ゲームオブジェクトのアタッチした時のデプスをdepthに変更する)
	/// 指定したUIWidgetが対象
	/// </summary>
	/// <param name="widgets"></param>
	/// <param name="depth"></param>
	public static void SetDepthMin(UIWidget[] widgets, int depth)
	{
		if (widgets != null)
		{
			int widgetCount = widgets.Length;
			if (0 < widgetCount)
			{
				int i;
				int baseDepth = 0;
				int addDepth = 0;

				// 最小を取る
				for (i = 0; i < widgetCount; i++)
				{
					baseDepth = ( ( i == 0 )? widgets[i].depth : Mathf.Min(baseDepth, widgets[i].depth) );
				}

				// 追加分の計算
				addDepth = depth - baseDepth;
				if (addDepth != 0)
				{
					// すべてのデプスを加算する
					for (i = 0; i < widgetCount; i++)
					{
						widgets[i].depth += addDepth;
					}
				}
			}
		}
	}

	/// <summary>
	/// Depthの変更(今のDepthから加算)
	/// 指定したゲームオブジェクト以下にあるすべてのUIWidgetが対象
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="depth"></param>
	public static void AddDepth(GameObject obj, int depth)
	{
		if (obj != null && depth > 0)
		{
			AddDepth(obj.GetComponentsInChildren<UIWidget>(true), depth);
		}
	}
	/// <summary>
	/// Depthの変更(今のDepthから加算)
	/// 指定したゲームオブジェクト以下にあるすべてのUIWidgetが対象
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="depth"></param>
	public static void AddDepth(Transform trans, int depth)
	{
		if (trans != null && depth > 0)
		{
			AddDepth(trans.GetComponentsInChildren<UIWidget>(true), depth);
		}
	}
	/// <summary>
	/// Depthの変更(今のDepthから加算)
	/// 指定したゲームオブジェクト以下にあるすべてのUIWidgetが対象
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path">相対パス</param>
	/// <param name="depth"></param>
	public static void AddDepth(Transform trans, string path, int depth)
	{
		if (trans != null && depth > 0)
		{
			if (string.IsNullOrEmpty(path))
			{
				AddDepth(trans, depth);
			}
			else
			{
				AddDepth(trans.FindChild(path), depth);
			}
		}
	}

	/// <summary>
	/// Depthの変更(今のデプスから加算)
	/// 指定したUIWidgetが対象
	/// </summary>
	/// <param name="widgets"></param>
	/// <param name="depth"></param>
	public static void AddDepth(UIWidget[] widgets, int depth)
	{
		if (widgets != null && depth > 0)
		{
			for (int i = 0, widgetCount = widgets.Length; i < widgetCount; ++i )
			{
				widgets[i].depth += depth;
			}
		}
	}

	/// <summary>
	/// レイヤーの変更 (指定したゲームオブジェクト以下にあるすべてのGameObjectが対象)
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="layer"></param>
	public static void SetLayer(Transform trans, int layer)
	{
		if (trans != null)
		{
			trans.gameObject.layer = layer;
			int childCount = trans.childCount;
			for ( int i = 0; i < childCount; ++i )
			{
				SetLayer(trans.GetChild(i), layer);
			}
		}
	}
	/// <summary>
	/// レイヤーの変更 (指定したゲームオブジェクト以下にあるすべてのGameObjectが対象)
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="layer"></param>
	public static void SetLayer(GameObject obj, int layer)
	{
		if (obj != null)
		{
			SetLayer(obj.transform, layer);
		}
	}

	/// <summary>
	/// Parentの設定
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="parent"></param>
	public static void SetParent(GameObject obj, GameObject parent)
	{
		if (obj == null) { return; }
		if (parent == null) { return; }

		SetParent(obj.transform, parent.transform);
	}
	/// <summary>
	/// Parentの設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="parent"></param>
	public static void SetParent(Transform trans, Transform parent)
	{
		if (trans == null) { return; }
		if (parent == null) { return; }
		if (trans.parent == parent) { return; }

		// 現在の状態を保存する
		bool active = trans.gameObject.activeSelf;

		// 現在の座標値
		trans.gameObject.SetActive(false);
		Vector3 lp = trans.localPosition;	// 座標値
		Vector3 ls = trans.localScale;		// 表示スケール
		Quaternion lr = trans.localRotation;// ローテーション値

		// 新しい親に変更
		trans.parent = parent;

		// 元の座標値を設定
		trans.localPosition = lp;
		trans.localScale    = ls;
		trans.localRotation = lr;

		if (trans.gameObject.layer != parent.gameObject.layer)
		{
			// 親のレイヤーにあわせる
			SetLayer(trans, parent.gameObject.layer);
		}

		// 状態を元へ
		trans.gameObject.SetActive(active);
	}
	/// <summary>
	/// parentが同じパネルにいる前提でParentの設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="parent"></param>
	public static void SetParentInSamePanel(Transform trans, Transform parent)
	{
		if (trans == null) { return; }
		if (parent == null) { return; }

		// 元の座標値を保存
		Vector3 lp = trans.localPosition;	// 座標値
		Vector3 ls = trans.localScale;		// 表示スケール
		Quaternion lr = trans.localRotation;// ローテーション値

		// 新しい親に変更
		trans.parent = parent;

		// 元の座標値を設定
		trans.localPosition = lp;
		trans.localScale    = ls;
		trans.localRotation = lr;

		if (trans.gameObject.layer != parent.gameObject.layer)
		{
			// 親のレイヤーにあわせる
			SetLayer(trans, parent.gameObject.layer);
		}
	}

	/// <summary>
	/// UIWidgetをパネルから削除する
	/// </summary>
	/// <param name="trans"></param>
	public static void RemoveWidgetsFromPanel(Transform trans)
	{
		if (trans != null)
		{
			UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>(true);
			foreach (UIWidget w in widgets)
			{
				// パネルから除外 削除前処理
				w.RemoveFromPanel();
			}
		}
	}

	/// <summary>
	/// UIPanelを変更する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="panelNext"></param>
	public static void ChangeUIPanel(Transform trans, UIPanel panelNext)
	{
		if (trans == null) { return; }
		if (panelNext == null) { return; }

		// とりあえず親子関係を変える
		SetParent(trans, panelNext.transform);
		SetLayer(trans, panelNext.gameObject.layer);

		// ここから描画位置変更のワークアラウンド

		UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>(true);
		int widgetNum = widgets.Length;

		// パネルから除外 削除前処理
		for (int i = widgetNum - 1; 0 <= i; --i)
		{
			UIWidget w = widgets[i];
			w.RemoveFromPanel();

			if (w.gameObject.activeInHierarchy)
			{
				// パネルから削除しただけでは、まだ描画が残っていてずれてしまうので
				// ここで、直してしまう

				EarthUISprite s = w as EarthUISprite;
				if (s != null)
				{
					s.LateUpdate();
				}

				EarthUILabel l = w as EarthUILabel;
				if (l != null)
				{
					l.LateUpdate();
				}
			}
		}

		// 削除したので再度登録処理をさせる
		panelNext.Refresh();
	}

	/// <summary>
	/// 可視化切り替え
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="visible"></param>
	public static void SetVisible(Transform trans, bool visible)
	{
		if (trans != null)
		{
			UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>(true);
			foreach (var widget in widgets)
			{
				widget.enabled = visible;
			}
		}
	}
	/// <summary>
	/// 可視化切り替え
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="visible"></param>
	public static void SetVisible(GameObject obj, bool visible)
	{
		if (obj != null)
		{
			SetVisible(obj.transform, visible);
		}
	}

	/// <summary>
	/// コンポーネント取得
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="component"></param>
	/// <returns></returns>
	public static T FindComponent<T>(Transform trans, string path = null) where T : Component
	{
		return (trans != null)? EarthUIUtil.FindComponent<T>(trans, path) : default(T);
	}

	/// <summary>
	/// コンポーネント取得
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="component"></param>
	/// <returns></returns>
	public static bool TryFindComponent<T>(out T component, Transform trans, string path = null) where T : Component
	{
		return ( (component = FindComponent<T>(trans, path)) != null );
	}

	/// <summary>
	/// ゲームオブジェクト取得
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public static GameObject FindGameObject(Transform trans, string path)
	{
		return (trans != null)? EarthUIUtil.FindGameObject(trans, path) : null;
	}

	/// <summary>
	/// ゲームオブジェクト取得
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public static bool TryFindGameObject(out GameObject obj, Transform trans, string path)
	{
		return ( (obj = FindGameObject(trans, path)) != null );
	}

	/// <summary>
	/// ゲームオブジェクト取得
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public static Transform FindTransform(this Transform trans, string path)
	{
		return (trans != null) ? trans.Find(path) : null;
	}

	/// <summary>
	/// ゲームオブジェクト取得
	/// </summary>
	/// <param name="t"></param>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public static bool TryFindTransform(out Transform t, Transform trans, string path)
	{
		return ( (t = FindTransform(trans, path)) != null );
	}

	/// <summary>
	/// 指定トレンスフォーム以下にある指定スクリプトを有効化
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="enable"></param>
	public static void ScriptEnable<T>(Transform trans, string path, bool enable) where T : Behaviour
	{
		if (trans != null)
		{
			EarthUIUtil.ScriptEnable<T>(trans, path, enable);
		}
	}

	/// <summary>
	/// 指定トレンスフォーム以下にある指定スクリプトを有効化
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="enable"></param>
	public static void ScriptEnable<T>(Transform trans, bool enable) where T : Behaviour
	{
		if (trans != null)
		{
			EarthUIUtil.ScriptEnable<T>(trans, null, enable);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクト以下にある指定スクリプトを有効化
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="go"></param>
	/// <param name="path"></param>
	/// <param name="enable"></param>
	public static void ScriptEnable<T>(GameObject gameObject, bool enable) where T : Behaviour
	{
		if(gameObject != null)
		{
			ScriptEnable<T>(gameObject.transform, enable);
		}
	}

	/// <summary>
	/// WidgetのBoxColliderの高さを設定
	/// </summary>
	/// <param name="widget"></param>
	/// <param name="h"></param>
	public static void SetBoxColliderHeight(UIWidget widget, float h)
	{
		if (widget != null)
		{
			BoxCollider box = widget.collider as BoxCollider;
			if (box != null)
			{
				Vector3 size = box.size;
				size.y = h;
				box.size = size;
			}
		}
	}

	/// <summary>
	/// WidgetのBoxColliderの幅を設定
	/// </summary>
	/// <param name="widget"></param>
	/// <param name="w"></param>
	public static void SetBoxColliderWidth(UIWidget widget, float w)
	{
		if (widget != null)
		{
			BoxCollider box = widget.collider as BoxCollider;
			if (box != null)
			{
				Vector3 size = box.size;
				size.x = w;
				box.size = size;
			}
		}
	}

	/// <summary>
	/// ローカル座標系のBoundsをスクリーン座標系に変換
	/// </summary>
	/// <param name="b"></param>
	/// <param name="t"></param>
	/// <returns></returns>
	public static Bounds LocalBoundsToScreenBounds(Bounds b, Transform t)
	{
		Vector3 c = b.center;
		LocalPosToScreenPos(ref c, t);
		b.center = c;

		Vector3 s = b.size;
		ScaleByParent(ref s, t);
		b.size = s;

		return b;
	}

	/// <summary>
	/// コンポーネントの追加
	/// 一つしかないかのチェック有
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="trans"></param>
	/// <param name="addOne"></param>
	public static T AddComponent<T>(Transform trans, bool addOne = true) where T : Component
	{
		if (trans == null) { return null; }

		if (!addOne)
		{
			// 強制追加
			return trans.gameObject.AddComponent<T>();
		}

		// 存在するかのチェック
		T com = trans.GetComponent<T>();
		if ( com == null)
		{
			com = trans.gameObject.AddComponent<T>();
		}

		return com;
	}

	/// <summary>
	/// 経過ゲージの幅の設定
	/// </summary>
	/// <param name="spr"></param>
	/// <param name="widthMax"></param>
	/// <param name="val"></param>
	/// <param name="max"></param>
	public static void SetBarScale(EarthUISprite spr, int widthMax, int val, int max)
	{
		if (spr != null)
		{
			if (val == 0)
			{
				spr.enabled = false;
				return;
			}

			spr.enabled = true;
			int width = ( max != 0 )? ( widthMax * val ) / max : 0;
			width = Mathf.Clamp(width, 0, widthMax);

			if (0 < val && width == 0)
			{
				spr.width = 1;
			}
			else
			if (val != max &&  width == widthMax)
			{
				spr.width = widthMax - 1;
			}
			else
			{
				spr.width = width;
			}
		}
	}

	/// <summary>
	/// Box Colliderの有効、無効の切り替え
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="flag"></param>
	public static void SetColliderEnabled(Transform trans, bool flag)
	{
		if (trans != null)
		{
			BoxCollider[] cols = trans.GetComponentsInChildren<BoxCollider>(true);
			for (int i = cols.Length - 1; 0 <= i; --i)
			{
				cols[i].enabled = flag;
			}
		}
	}

	/// <summary>
	/// Box Colliderの有効、無効の切り替え
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="flag"></param>
	public static void SetColliderEnabled(Transform trans, string path, bool flag)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetColliderEnabled(trans, flag);
			}
			else
			{
				SetColliderEnabled(trans.FindChild(path), flag);
			}
		}
	}

	/// <summary>
	/// Box Colliderの有効、無効の切り替え
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="flag"></param>
	public static bool GetColliderEnabled(Transform trans)
	{
		if (trans != null)
		{
			BoxCollider[] cols = trans.GetComponentsInChildren<BoxCollider>(true);
			for (int i = cols.Length - 1; 0 <= i; --i)
			{
				if (cols[i].enabled) { return true; }
			}
		}
		return false;
	}

	/// <summary>
	/// Box Colliderの有効、無効の切り替え
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="flag"></param>
	public static bool GetColliderEnabled(Transform trans, string path)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				return GetColliderEnabled(trans);
			}
			else
			{
				return GetColliderEnabled(trans.FindChild(path));
			}
		}
		return false;
	}

	/// <summary>
	/// Animatorの追加
	/// </summary>
	/// <param name="trans"></param>
	public static void AddAnimatorUI(Transform trans)
	{
		if (trans != null)
		{
			Animator[] anims = trans.GetComponentsInChildren<Animator>(true);
			for (int i = 0, animCount = anims.Length; i < animCount; ++i)
			{
				GameObject go = anims[i].gameObject;
				if (go.GetComponent<EarthUIAnimator>() == null)
				{
					go.AddComponent<EarthUIAnimator>();
				}
			}
		}
	}

	/// <summary>
	/// アニメーション初期化
	/// </summary>
	/// <param name="anim"></param>
	/// <param name="tags">使用タグリスト</param>
	static void InitAnim(EarthUIAnimator anim, string[] tags)
	{
		if (anim != null)
		{
			anim.InitAnim(tags);
		}
	}

	/// <summary>
	/// アニメーション初期化
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="tags">使用タグリスト</param>
	public static void InitAnim(this Transform trans, string[] tags)
	{
		if (trans != null)
		{
			InitAnim(trans.GetComponent<EarthUIAnimator>(), tags);
		}
	}

	/// <summary>
	/// アニメーション初期化
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="tags">使用タグリスト</param>
	public static void InitAnim(this Transform trans, string path, params string[] tags)
	{
		if (trans != null)
		{
			if (!string.IsNullOrEmpty(path))
			{
				InitAnim(trans.FindChild(path), tags);
			}
			else
			{
				InitAnim(trans, tags);
			}
		}
	}

	/// <summary>
	/// アニメーション初期化
	/// </summary>
	/// <param name="anim"></param>
	/// <param name="tag"></param>
	static void InitAnim(EarthUIAnimator anim, string tag)
	{
		if (anim != null)
		{
			anim.InitAnim(tag);
			StopAnim(anim.gameObject);
		}
	}

	/// <summary>
	/// アニメーション初期化
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="tag"></param>
	public static void InitAnim(this Transform trans, string tag)
	{
		if (trans != null)
		{
			InitAnim(trans.GetComponent<EarthUIAnimator>(), tag);
		}
	}

	/// <summary>
	/// アニメーション初期化
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="tag"></param>
	public static void InitAnim(this Transform trans, string path, string tag)
	{
		if (trans != null)
		{
			if (!string.IsNullOrEmpty(path))
			{
				InitAnim(trans.FindChild(path), tag);
			}
			else
			{
				InitAnim(trans, tag);
			}
		}
	}

	/// <summary>
	/// アニメーション
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="tag"></param>
	static void PlayAnim(EarthUIAnimator anim, string tag)
	{
		if (anim == null) { return; }
		anim.PlayAnim(tag);
	}

	/// <summary>
	/// アニメーション
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="tag"></param>
	public static void PlayAnim(GameObject obj, string tag)
	{
		if (obj == null) { return; }
		PlayAnim(obj.GetComponent<EarthUIAnimator>(), tag);
	}

	/// <summary>
	/// アニメーション
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="tag"></param>
	public static void PlayAnim(this Transform trans, string tag)
	{
		if (trans == null) { return; }
		PlayAnim(trans.GetComponent<EarthUIAnimator>(), tag);
	}

	/// <summary>
	/// アニメーション
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="tag"></param>
	public static void PlayAnim(this Transform trans, string path, string tag)
	{
		if (trans == null) { return; }
		if (string.IsNullOrEmpty(path))
		{
			PlayAnim(trans, tag);
		}
		else
		{
			Transform p = trans.FindChild(path);
			if (p != null)
			{
				PlayAnim(p, tag);
			}
		}
	}

	/// <summary>
	/// 実行中判定
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	static bool IsPlayAnim(EarthUIAnimator anim)
	{
		if (anim == null) { return false; }
		return anim.isPlaying;
	}

	/// <summary>
	/// 実行中判定
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	public static bool IsPlayAnim(GameObject obj)
	{
		if (obj == null) { return false; }
		return IsPlayAnim(obj.GetComponent<EarthUIAnimator>());
	}
	
	/// <summary>
	/// 実行中判定
	/// </summary>
	/// <param name="trans"></param>
	/// <returns></returns>
	public static bool IsPlayAnim(Transform trans)
	{
		if (trans == null) { return false; }
		return IsPlayAnim(trans.GetComponent<EarthUIAnimator>());
	}
	
	/// <summary>
	/// アルファのリセットの後にアニメーション再生
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="tag"></param>
	public static void ResetfAlpha(Transform trans, string path, string tag)
	{
		if (trans != null)
		{
			if (!string.IsNullOrEmpty(path))
			{
				ResetfAlpha(trans.FindChild(path), tag);
			}
			else
			{
				ResetfAlpha(trans, tag);
			}
		}
	}

	/// <summary>
	/// アルファのリセットの後にアニメーション再生
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="tag"></param>
	public static void ResetfAlpha(Transform trans, string tag)
	{
		if (trans != null)
		{
			ResetfAlpha(trans.GetComponent<EarthUIAnimator>(), tag);
		}
	}
	/// <summary>
	/// アルファのリセットの後にアニメーション再生
	/// </summary>
	/// <param name="anim"></param>
	/// <param name="tag"></param>
	static void ResetfAlpha(EarthUIAnimator anim, string tag)
	{
		if (anim != null)
		{
			anim.ResetfAlpha(tag);
		}
	}

	/// <summary>
	/// 最後のアニメの取得
	/// </summary>
	/// <param name="anim"></param>
	/// <returns></returns>
	static string GetLastAnim(EarthUIAnimator anim)
	{
		return anim != null ? anim.tagNow : null;
	}
	
	/// <summary>
	/// 最後のアニメの取得
	/// </summary>
	/// <param name="trans"></param>
	/// <returns></returns>
	public static string GetLastAnim(Transform trans)
	{
		return trans != null ? GetLastAnim(trans.GetComponent<EarthUIAnimator>()) : null;
	}

	/// <summary>
	/// 最後のアニメの取得
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public static string GetLastAnim(Transform trans, string path)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				return GetLastAnim(trans);
			}
			return GetLastAnim(trans.FindChild(path));
		}

		return null;
	}

	/// <summary>
	/// アニメーションコールバック
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public static void RegisterAnimCallBack(this Transform trans, string path, EarthUIAnimator.CallBackAnimEvent cb)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				RegisterAnimCallBack(trans, cb);
			}
			else
			{
				RegisterAnimCallBack(trans.FindChild(path), cb);
			}
		}
	}

	/// <summary>
	/// アニメーションコールバック
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public static void RegisterAnimCallBack(this Transform trans, EarthUIAnimator.CallBackAnimEvent cb)
	{
		if (trans != null)
		{
			RegisterAnimCallBack(trans.GetComponent<EarthUIAnimator>(), cb);
		}
	}

	/// <summary>
	/// アニメーションコールバック
	/// </summary>
	/// <param name="anim"></param>
	/// <returns></returns>
	static void RegisterAnimCallBack(EarthUIAnimator anim, EarthUIAnimator.CallBackAnimEvent cb)
	{
		if (anim != null)
		{
			anim.RegisterCallBack(cb);
		}
	}

	/// <summary>
	/// アニメーションコールバック
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="t"></param>
	/// <returns></returns>
	public static void AnimCallBack(Transform trans, string path, string t)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				AnimCallBack(trans, t);
			}
			else
			{
				AnimCallBack(trans.FindChild(path), t);
			}
		}
	}

	/// <summary>
	/// アニメーションコールバック
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="t"></param>
	/// <returns></returns>
	public static void AnimCallBack(Transform trans, string t)
	{
		if (trans != null)
		{
			AnimCallBack(trans.GetComponent<EarthUIAnimator>(), t);
		}
	}

	/// <summary>
	/// アニメーションコールバック
	/// </summary>
	/// <param name="anim"></param>
	/// <param name="t"></param>
	/// <returns></returns>
	static void AnimCallBack(EarthUIAnimator anim, string t)
	{
		if (anim != null)
		{
			anim.CallBack(t);
		}
	}

	/// <summary>
	/// 全アニメーションストップ
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	public static void StopAnim(Transform trans, string path)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				StopAnim(trans);
			}
			else
			{
				StopAnim(trans.FindChild(path));
			}
		}
	}

	/// <summary>
	/// 全アニメーションストップ
	/// </summary>
	/// <param name="trans"></param>
	public static void StopAnim(Transform trans)
	{
		if (trans != null)
		{
			StopAnim(trans.GetComponent<EarthUIAnimator>());
		}
	}

	/// <summary>
	/// 全アニメーションストップ
	/// </summary>
	/// <param name="obj"></param>
	public static void StopAnim(GameObject obj)
	{
		if (obj != null)
		{
			StopAnim(obj.GetComponent<EarthUIAnimator>());
		}
	}

	/// <summary>
	/// 全アニメーションストップ
	/// </summary>
	/// <param name="anim"></param>
	static void StopAnim(EarthUIAnimator anim)
	{
		if (anim != null)
		{
			anim.StopAnim();
		}
	}

	/// <summary>
	/// アニメーション速度を変更
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="speed"></param>
	public static void SetAnimSpeed(Transform trans, string path, float speed)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetAnimSpeed(trans, speed);
			}
			else
			{
				SetAnimSpeed(trans.FindChild(path), speed);
			}
		}
	}

	/// <summary>
	/// アニメーション速度を変更
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="speed"></param>
	public static void SetAnimSpeed(Transform trans, float speed)
	{
		if (trans != null)
		{
			SetAnimSpeed(trans.GetComponent<EarthUIAnimator>(), speed);
		}
	}

	/// <summary>
	/// アニメーション速度を変更
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="speed"></param>
	public static void SetAnimSpeed(GameObject obj, float speed)
	{
		if (obj != null)
		{
			SetAnimSpeed(obj.GetComponent<EarthUIAnimator>(), speed);
		}
	}

	/// <summary>
	/// アニメーション速度を変更
	/// </summary>
	/// <param name="anim"></param>
	/// <param name="speed"></param>
	static void SetAnimSpeed(EarthUIAnimator anim, float speed)
	{
		if (anim != null)
		{
			anim.anim.speed = speed;
		}
	}
	#endregion GameObject

	#region ラベル

	#region 表示
	/// <summary>
	/// 指定ラベルに指定BYTE列を設定する
	/// 共通関数
	/// </summary>
	/// <param name="label"></param>
	/// <param name="info"></param>
	public static void SetLabel(EarthUILabel label, msgInfo info)
	{
		if (label != null && info != null)
		{
			info.SetLabel(label);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定BYTE列を設定する
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="info"></param>
	public static void SetLabel(GameObject obj, msgInfo info)
	{
		if (obj != null)
		{
			SetLabel(obj.GetComponent<EarthUILabel>(), info);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定BYTE列を設定する
	/// </summary>
	/// <param name="id"></param>
	/// <param name="info"></param>
	public static void SetLabel(Transform trans, msgInfo info)
	{
		if (trans != null)
		{
			SetLabel(trans.GetComponent<EarthUILabel>(), info);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定BYTE列を設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="info"></param>
	public static void SetLabel(Transform trans, string path, msgInfo info)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetLabel(trans, info);
			}
			else
			{
				SetLabel(trans.FindChild(path), info);
			}
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="msgid"></param>
	public static void SetLabelMsg(EarthUILabel label, string msgid)
	{
		if (label == null) { return; }

		if (string.IsNullOrEmpty(msgid))
		{
			// nullの場合、空白文字を設定
			label.SetText(string.Empty, false);
			return;
		}

		string msg;
		int addMode;
		if (GetLabelMsg(msgid, label.color, label.useLines, out msg, out addMode))
		{
			switch (addMode)
			{
			case 0:
				label.SetText(msg, false);
				break;
			case 1:
				label.SetText(msg, true);
				break;
			case 2:
				label.AddText(msg);
				break;
			default:
				break;
			}
		}
		else
		{
			// nullの場合、空白文字を設定
			label.SetText(string.Empty, false);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="msgid"></param>
	public static void SetLabelMsg(GameObject obj, string msgid)
	{
		if (obj == null) { return; }
		SetLabelMsg(obj.GetComponent<EarthUILabel>(), msgid);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="msgid"></param>
	public static void SetLabelMsg(this Transform trans, string msgid)
	{
		if (trans == null) { return; }
		SetLabelMsg(trans.GetComponent<EarthUILabel>(), msgid);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="info"></param>
	public static void SetLabelMsg(this Transform trans, string path, string msgid)
	{
		if (trans == null) { return; }

		if (string.IsNullOrEmpty(path))
		{
			SetLabelMsg(trans, msgid);
		}
		else
		{
			SetLabelMsg(trans.FindChild(path), msgid);
		}
	}

	/// <summary>
	/// 指定のEarthUILabelに指定文字列を設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="text"></param>
	public static void SetLabelText(EarthUILabel label, string text)
	{
		if (label == null) { return; }
		label.SetText(text, false);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="text"></param>
	public static void SetLabelText(this Transform trans, string text)
	{
		if (trans == null) { return; }
		SetLabelText(trans.GetComponent<EarthUILabel>(), text);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="text"></param>
	public static void SetLabelText(GameObject obj, string text)
	{
		if (obj == null) { return; }
		SetLabelText(obj.GetComponent<EarthUILabel>(), text);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="text"></param>
	public static void SetLabelText(this Transform trans, string path, string text)
	{
		if (trans == null) { return; }

		if (string.IsNullOrEmpty(path))
		{
			SetLabelText(trans, text);
		}
		else
		{
			Transform p = trans.FindChild(path);
			if (p != null)
			{
				SetLabelText(p, text);
			}
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに数値をEarthUILabelへ設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="num"></param>
	public static void SetLabelNum(EarthUILabel label, int num)
	{
		if (label == null) { return; }
		label.SetText(num.ToString(), false);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="num"></param>
	public static void SetLabelNum(GameObject obj, int num)
	{
		if (obj == null) { return; }
		SetLabelNum(obj.GetComponent<EarthUILabel>(), num);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="num"></param>
	public static void SetLabelNum(this Transform trans, int num)
	{
		if (trans == null) { return; }
		SetLabelNum(trans.GetComponent<EarthUILabel>(), num);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="num"></param>
	public static void SetLabelNum(this Transform trans, string path, int num)
	{
		if (trans == null) { return; }

		if (string.IsNullOrEmpty(path))
		{
			SetLabelNum(trans, num);
		}
		else
		{
			Transform p = trans.FindChild(path);
			if (p != null)
			{
				SetLabelNum(p, num);
			}
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに数値をEarthUILabelへ設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="num"></param>
	public static void SetLabelNum(EarthUILabel label, long num)
	{
		if (label == null) { return; }
		label.SetText(num.ToString(), false);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="num"></param>
	public static void SetLabelNum(GameObject obj, long num)
	{
		if (obj == null) { return; }
		SetLabelNum(obj.GetComponent<EarthUILabel>(), num);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="num"></param>
	public static void SetLabelNum(this Transform trans, long num)
	{
		if (trans == null) { return; }
		SetLabelNum(trans.GetComponent<EarthUILabel>(), num);
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="num"></param>
	public static void SetLabelNum(this Transform trans, string path, long num)
	{
		if (trans == null) { return; }

		if (string.IsNullOrEmpty(path))
		{
			SetLabelNum(trans, num);
		}
		else
		{
			Transform p = trans.FindChild(path);
			if (p != null)
			{
				SetLabelNum(p, num);
			}
		}
	}

	/// <summary>
	/// 桁区切り文字列を取得
	/// </summary>
	/// <param name="label"></param>
	/// <param name="num"></param>
	public static string GetCurrencyNumString(int num)
	{
		return num.ToString("#,0");
	}

	/// <summary>
	/// 桁区切り文字列を取得
	/// </summary>
	/// <param name="label"></param>
	/// <param name="num"></param>
	public static string GetCurrencyNumString(long num)
	{
		return num.ToString("#,0");
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="num"></param>
	public static void SetLabelCurrencyNum(this Transform trans, int num)
	{
		if (trans == null) { return; }
		SetLabelText(trans.GetComponent<EarthUILabel>(), GetCurrencyNumString(num));
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelに指定メッセージをEarthUILabelへ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="num"></param>
	public static void SetLabelCurrencyNum(this Transform trans, string path, int num)
	{
		if (trans == null) { return; }

		if (string.IsNullOrEmpty(path))
		{
			SetLabelCurrencyNum(trans, num);
		}
		else
		{
			Transform p = trans.FindChild(path);
			if (p != null)
			{
				SetLabelCurrencyNum(p, num);
			}
		}
	}
	#endregion

	#region フォント
	/// <summary>
	/// フォント取得
	/// </summary>
	/// <param name="font"></param>
	/// <returns></returns>
	public static Font GetFont(eFontDynamic font)
	{
		return SingletonMonoBehaviour<nguiResourceMng>.instance.GetAsset(Earth.FontName.Get(font), eUIResType.Font) as Font;
	}

	/// <summary>
	/// フォント取得
	/// </summary>
	/// <param name="font"></param>
	/// <returns></returns>
	public static UIFont GetFont(eFontBitmap font)
	{
		return SingletonMonoBehaviour<nguiResourceMng>.instance.GetAsset(Earth.FontName.Get(font), eUIResType.BitmapFont) as UIFont;
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelにフォント設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(EarthUILabel label, Font font)
	{
		if (label != null && font != null)
		{
			label.trueTypeFont = font;
		}
	}
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelにフォント設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(Transform trans, Font font)
	{
		if (trans != null)
		{
			SetLabelFont(trans.GetComponent<EarthUILabel>(), font);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelにフォント設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(Transform trans, string path, Font font)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetLabelFont(trans, font);
			}
			else
			{
				SetLabelFont(trans.FindChild(path), font);
			}
		}
	}

	/// <summary>
	/// ラベルのフォント設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(EarthUILabel label, eFontDynamic font)
	{
		SetLabelFont(label, GetFont(font));
	}

	/// <summary>
	/// ラベルのフォント設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(Transform trans, eFontDynamic font)
	{
		if (trans != null)
		{
			SetLabelFont(trans.GetComponent<EarthUILabel>(), font);
		}
	}

	/// <summary>
	/// ラベルのフォント設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(Transform trans, string path, eFontDynamic font)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetLabelFont(trans, font);
			}
			else
			{
				SetLabelFont(trans.FindChild(path), font);
			}
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelにフォント設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(EarthUILabel label, UIFont font)
	{
		if (label != null && font != null)
		{
			label.bitmapFont = font;
		}
	}
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelにフォント設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(Transform trans, UIFont font)
	{
		if (trans != null)
		{
			SetLabelFont(trans.GetComponent<EarthUILabel>(), font);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelにフォント設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(Transform trans, string path, UIFont font)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetLabelFont(trans, font);
			}
			else
			{
				SetLabelFont(trans.FindChild(path), font);
			}
		}
	}

	/// <summary>
	/// ラベルのフォント設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(EarthUILabel label, eFontBitmap font)
	{
		SetLabelFont(label, GetFont(font));
	}

	/// <summary>
	/// ラベルのフォント設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(Transform trans, eFontBitmap font)
	{
		if (trans != null)
		{
			SetLabelFont(trans.GetComponent<EarthUILabel>(), font);
		}
	}

	/// <summary>
	/// ラベルのフォント設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="font"></param>
	public static void SetLabelFont(Transform trans, string path, eFontBitmap font)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetLabelFont(trans, font);
			}
			else
			{
				SetLabelFont(trans.FindChild(path), font);
			}
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelにフォントサイズ設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="font"></param>
	public static void SetLabelFontSize(EarthUILabel label, int size)
	{
		if (label != null)
		{
			label.fontSize = size;
		}
	}
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelにフォントサイズ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="font"></param>
	public static void SetLabelFontSize(Transform trans, int size)
	{
		if (trans != null)
		{
			SetLabelFontSize(trans.GetComponent<EarthUILabel>(), size);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelにフォントサイズ設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="font"></param>
	public static void SetLabelFontSize(Transform trans, string path, int size)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetLabelFontSize(trans, size);
			}
			else
			{
				SetLabelFontSize(trans.FindChild(path), size);
			}
		}
	}
	#endregion フォント

	#region カラー
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの色を指定色にする
	/// </summary>
	/// <param name="label"></param>
	/// <param name="color"></param>
	public static void SetLabelColor(EarthUILabel label, Color color)
	{
		if (label != null)
		{
			label.color = color;
		}
	}
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの色を指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="color"></param>
	public static void SetLabelColor(Transform trans, Color color)
	{
		if (trans != null)
		{
			SetLabelColor(trans.GetComponent<EarthUILabel>(), color);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの色を指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="color"></param>
	public static void SetLabelColor(Transform trans, string path, Color color)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetLabelColor(trans, color);
			}
			else
			{
				SetLabelColor(trans.FindChild(path), color);
			}
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの色を指定色にする
	/// </summary>
	/// <param name="label"></param>
	/// <param name="color"></param>
	public static void SetLabelColor(EarthUILabel label, nguiColor color)
	{
		if (color != null)
		{
			SetLabelColor(label, color.color);
		}
	}
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの色を指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="color"></param>
	public static void SetLabelColor(Transform trans, nguiColor color)
	{
		if (color != null)
		{
			SetLabelColor(trans, color.color);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの色を指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="color"></param>
	public static void SetLabelColor(Transform trans, string path, nguiColor color)
	{
		if (color != null)
		{
			SetLabelColor(trans, path, color.color);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelのグラデーションを指定色にする
	/// </summary>
	/// <param name="label"></param>
	/// <param name="top"></param>
	/// <param name="bottom"></param>
	public static void SetLabelGradient(EarthUILabel label, Color top, Color bottom)
	{
		if ( label != null )
		{
			label.applyGradient  = true;
			label.gradientTop    = top;
			label.gradientBottom = bottom;
		}
	}
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelのグラデーションを指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="top"></param>
	/// <param name="bottom"></param>
	public static void SetLabelGradient(Transform trans, Color top, Color bottom)
	{
		if (trans != null)
		{
			SetLabelGradient(trans.GetComponent<EarthUILabel>(), top, bottom);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelのグラデーションを指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="top"></param>
	/// <param name="bottom"></param>
	public static void SetLabelGradient(Transform trans, string path, Color top, Color bottom)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetLabelGradient(trans, top, bottom);
			}
			else
			{
				SetLabelGradient(trans.FindChild(path), top, bottom);
			}
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelのグラデーションを指定色にする
	/// </summary>
	/// <param name="label"></param>
	/// <param name="top"></param>
	/// <param name="bottom"></param>
	public static void SetLabelGradient(EarthUILabel label, nguiColor top, nguiColor bottom)
	{
		if (top != null && bottom != null)
		{
			SetLabelGradient(label, top.color, bottom.color);
		}
	}
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelのグラデーションを指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="top"></param>
	/// <param name="bottom"></param>
	public static void SetLabelGradient(Transform trans, nguiColor top, nguiColor bottom)
	{
		if (top != null && bottom != null)
		{
			SetLabelGradient(trans, top.color, bottom.color);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelのグラデーションを指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="top"></param>
	/// <param name="bottom"></param>
	public static void SetLabelGradient(Transform trans, string path, nguiColor top, nguiColor bottom)
	{
		if (top != null && bottom != null)
		{
			SetLabelGradient(trans, path, top.color, bottom.color);
		}
	}
	#endregion カラー

	#region 縁取り
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの縁取りを指定色にする
	/// </summary>
	/// <param name="label"></param>
	/// <param name="color"></param>
	public static void SetLabelOutlineColor(EarthUILabel label, Color color)
	{
		if (label != null)
		{
			label.effectColor = color;
		}
	}
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの縁取りを指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="color"></param>
	public static void SetLabelOutlineColor(Transform trans, Color color)
	{
		if (trans != null)
		{
			SetLabelOutlineColor(trans.GetComponent<EarthUILabel>(), color);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの縁取りを指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="color"></param>
	public static void SetLabelOutlineColor(Transform trans, string path, Color color)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetLabelOutlineColor(trans, color);
			}
			else
			{
				SetLabelOutlineColor(trans.FindChild(path), color);
			}
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの縁取りを指定色にする
	/// </summary>
	/// <param name="label"></param>
	/// <param name="color"></param>
	public static void SetLabelOutlineColor(EarthUILabel label, nguiColor color)
	{
		if (color != null)
		{
			SetLabelOutlineColor(label, color.color);
		}
	}
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの縁取りを指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="color"></param>
	public static void SetLabelOutlineColor(Transform trans, nguiColor color)
	{
		if (color != null)
		{
			SetLabelOutlineColor(trans, color.color);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの縁取りを指定色にする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="color"></param>
	public static void SetLabelOutlineColor(Transform trans, string path, nguiColor color)
	{
		if (color != null)
		{
			SetLabelOutlineColor(trans, path, color.color);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの縁取りの太さを指定サイズにする
	/// </summary>
	/// <param name="label"></param>
	/// <param name="size"></param>
	public static void SetLabelOutlineSize(EarthUILabel label, int size)
	{
		if (label != null)
		{
			label.effectSize = size;
		}
	}
	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの縁取りの太さを指定サイズにする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="size"></param>
	public static void SetLabelOutlineSize(Transform trans, int size)
	{
		if (trans != null)
		{
			SetLabelOutlineSize(trans.GetComponent<EarthUILabel>(), size);
		}
	}

	/// <summary>
	/// 指定ゲームオブジェクトのEarthUILabelの縁取りの太さを指定サイズにする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="size"></param>
	public static void SetLabelOutlineSize(Transform trans, string path, int size)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetLabelOutlineSize(trans, size);
			}
			else
			{
				SetLabelOutlineSize(trans.FindChild(path), size);
			}
		}
	}
	#endregion 縁取り

	#region special
	/// <summary>
	/// 時分秒で表示する
	/// </summary>
	/// <param name="label"></param>
	/// <param name="dateTime"></param>
	public static void SetUILabelDateTime(EarthUILabel label, DateTime dateTime)
	{
		if (label != null)
		{
			int h = dateTime.Hour;
			int m = dateTime.Minute;
			int s = dateTime.Second;
			string timeText = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);

			SetLabelText(label, timeText);
		}
	}
	/// <summary>
	/// 時分秒で表示する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="dateTime"></param>
	public static void SetUILabelDateTime(Transform trans, DateTime dateTime)
	{
		if (trans != null)
		{
			SetUILabelDateTime(trans.GetComponent<EarthUILabel>(), dateTime);
		}
	}

	/// <summary>
	/// 時分秒で表示する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="dateTime"></param>
	public static void SetUILabelDateTime(Transform trans, string path, DateTime dateTime)
	{
		if (trans != null)
		{
			if (!string.IsNullOrEmpty(path))
			{
				SetUILabelDateTime(trans.FindChild(path), dateTime);
			}
			else
			{
				SetUILabelDateTime(trans, dateTime);
			}
		}
	}

	/// <summary>
	/// 経過時間の表記 
	/// 60秒　⇒　59秒を適用しない
	/// </summary>
	/// <param name="label"></param>
	/// <param name="timeSpan"></param>
	/// <param name="longMsg">0以上の時使用。指定の番号のメッセージを表示</param>
	/// <param name="simple">true : 簡略化された表示に変更</param>
	public static void SetUILabelTimeSpan(EarthUILabel label, TimeSpan timeSpan, int longMsg, bool forceSec = false, bool simple = false)
	{
		if (label != null)
		{
			TimeSpan ts= new TimeSpan(0, 0, 1);
			if (0 < timeSpan.Milliseconds)
			{
				timeSpan += ts;
			}

			int day  = (int)Math.Floor(timeSpan.TotalDays);
			int hour = timeSpan.Hours;
			int min  = timeSpan.Minutes;
			int sec  = timeSpan.Seconds;

			if (simple)
			{
				// 通常はざっくりな表記を行わないので、回避ロジック
				// 指定秒表示以外で行う
				if (day == 0 && hour == 23 && min > 0)
				{
					// 23時間0分以下の時は切り上げの表記を行う
					day  = 1;
					hour = 0;
				}
				else if (day == 0 && hour == 0 && min == 59 && sec > 0)
				{
					// 0時間59分以下の時は切り上げの表記を行う
					hour = 1;
					min  = 0;
					sec  = 0;
				}
			}
			else if ( !forceSec && day == 0 && hour == 0 && min == 59 && sec > 0)
			{
				// 0時間59分以下の時は切り上げの表記を行う
				hour = 1;
				min  = 0;
				sec  = 0;
			}

			if (0 < day)
			{
				if (simple && hour > 0)
				{
					// 切り上げ
					day++;
				}

				string rt = (hour == 0) ? "SYS_RETIME_7" : "SYS_RETIME_1";
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("d",    day.ToString(), eMsgKind.Text);
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("h",   hour.ToString(), eMsgKind.Text);
				if ( longMsg == 0 )
				{
					// 数字を含むメッセージの場合
					SetLabelMsg(label, rt);
				}
				else
				{
					// モジュールで使う場合
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("retime", rt, eMsgKind.MsgID);
				}
			}
			else
			if (0 < hour)
			{
				string rt = "SYS_RETIME_5";
				if (0 < min)
				{
					// simple指定の場合、切り上げる
					if (simple)
					{
						hour++;
					}
					else
					{
						rt = "SYS_RETIME_2";
						SingletonMonoBehaviour<msgMng>.instance.InsertMsg("m", min.ToString(), eMsgKind.Text);
					}
				}
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("h", hour.ToString(), eMsgKind.Text);
				if ( longMsg == 0 )
				{
					// 数字を含むメッセージの場合
					SetLabelMsg(label, rt);
				}
				else
				{
					// モジュールで使う場合
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("retime", rt, eMsgKind.MsgID);
				}
			}
			else
			if (0 < min)
			{
				if (forceSec && !simple)
				{
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("m", min.ToString(), eMsgKind.Text);
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("s", sec.ToString(), eMsgKind.Text);
					if ( longMsg == 0 )
					{
						// 数字を含むメッセージの場合
						SetLabelMsg(label, "SYS_RETIME_6");
					}
					else
					{
						// モジュールで使う場合
						SingletonMonoBehaviour<msgMng>.instance.InsertMsg("retime", "SYS_RETIME_6", eMsgKind.MsgID);
					}
				}
				else
				{
					if (0 < sec)
					{
						min++;
					}
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("m", min.ToString(), eMsgKind.Text);
					if ( longMsg == 0 )
					{
						// 数字を含むメッセージの場合
						SetLabelMsg(label, "SYS_RETIME_3");
					}
					else
					{
						// モジュールで使う場合
						SingletonMonoBehaviour<msgMng>.instance.InsertMsg("retime", "SYS_RETIME_3", eMsgKind.MsgID);
					}
				}
			}
			else
			if (0 < sec)
			{
				SingletonMonoBehaviour<msgMng>.instance.InsertMsg("s", sec.ToString(), eMsgKind.Text);
				if ( longMsg == 0 )
				{
					// 数字を含むメッセージの場合
					SetLabelMsg(label, "SYS_RETIME_4");
				}
				else
				{
					// モジュールで使う場合
					SingletonMonoBehaviour<msgMng>.instance.InsertMsg("retime", "SYS_RETIME_4", eMsgKind.MsgID);
				}
			}
			else
			{
				SetLabelMsg(label, "SYS_NULL");
				longMsg = 0;
			}

			// 日時指定表示の優先順位
			if ( 0 < longMsg && longMsg <= 4 )
			{
				SetLabelMsg(label, "SYS_RETIME_LONG_" + longMsg);
			}
		}
	}
	/// <summary>
	/// 経過時間の表記 
	/// 60秒　⇒　59秒を適用しない
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="timeSpan"></param>
	/// <param name="longMsg">0以上の時使用。指定の番号のメッセージを表示</param>
	public static void SetUILabelTimeSpan(Transform trans, TimeSpan timeSpan, int longMsg = 0, bool simple = false)
	{
		if (trans != null)
		{
			SetUILabelTimeSpan(trans.GetComponent<EarthUILabel>(), timeSpan, longMsg, false, simple);
		}
	}

	/// <summary>
	/// 経過時間の表記 
	/// 60秒　⇒　59秒を適用しない
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="timeSpan"></param>
	/// <param name="longMsg">0以上の時使用。指定の番号のメッセージを表示</param>
	public static void SetUILabelTimeSpan(Transform trans, string path, TimeSpan timeSpan, int longMsg = 0, bool simple = false)
	{
		if (trans != null)
		{
			if (!string.IsNullOrEmpty(path))
			{
				SetUILabelTimeSpan(trans.FindChild(path), timeSpan, longMsg, simple);
			}
			else
			{
				SetUILabelTimeSpan(trans, timeSpan, longMsg, simple);
			}
		}
	}
	#endregion special

	#region その他

	/// <summary>
	/// 16進数に変換(先頭に#は付かない)
	/// </summary>
	/// <param name="color"></param>
	/// <returns></returns>
	public static string ColorToHex(Color32 color)
	{
		return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
	}

	/// <summary>
	/// 指定の16進数からColorに変換
	/// 先頭に#は使用しない
	/// </summary>
	/// <param name="hex"></param>
	/// <returns></returns>
	public static Color HexToColor(string hex)
	{
		// 16進数色指定
		byte r = byte.Parse(hex.Substring(0,2), NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2,2), NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4,2), NumberStyles.HexNumber);

		return new Color32(r, g, b, 0xFF);
	}

	/// <summary>
	/// 表示に使用するサイズを取得する
	/// </summary>
	/// <param name="label"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void GetLabelSize(EarthUILabel label, out float width, out float height)
	{
		width  = 0.0f;
		height = 0.0f;

		if (label != null)
		{
#if true
			// 制限付き文字数
			label.UpdateEarthUIText();

			BetterList<UnityEngine.Vector3> verts = new BetterList<UnityEngine.Vector3>();
			NGUIText.Prepare(label.text);
			NGUIText.Print(label.text, verts, null, null);

			float minx = 0.0f;
			float maxx = 0.0f;
			float miny = 0.0f;
			float maxy = 0.0f;

			int vertCount = verts.size;
			for (int i = 0; i < vertCount; ++i)
			{
				Vector2 v = verts[i];
				minx = Mathf.Min( minx, v.x );
				maxx = Mathf.Max( maxx, v.x );
				miny = Mathf.Min( miny, v.y );
				maxy = Mathf.Max( maxy, v.y );
			}
			width  = maxx - minx;
			height = maxy - miny;
#endif
		}
	}

	/// <summary>
	/// 表示に使用するサイズを取得する
	/// </summary>
	/// <param name="label"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void GetLabelSize(GameObject obj, out float width, out float height)
	{
		EarthUILabel label = ( obj != null ) ? obj.GetComponent<EarthUILabel>() : null;
		GetLabelSize(label, out width, out height);
	}

	/// <summary>
	/// 表示に使用するサイズを取得する
	/// </summary>
	/// <param name="label"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void GetLabelSize(Transform trans, out float width, out float height)
	{
		EarthUILabel label = ( trans != null ) ? trans.GetComponent<EarthUILabel>() : null;
		GetLabelSize(label, out width, out height);
	}

	/// <summary>
	/// 表示に使用するサイズを取得する
	/// </summary>
	/// <param name="label"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void GetLabelSize(Transform trans, string path, out float width, out float height)
	{
		EarthUILabel label = FindComponent<EarthUILabel>(trans, path);
		GetLabelSize(label, out width, out height);
	}
	#endregion その他

	#endregion ラベル

	#region ロード関連
	/// <summary>
	/// NGUIリソース読み込み優先順位書き換え
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="pri"></param>
	public static void ChangeLoadPriority(nguiObject obj, int pri)
	{
		if (obj != null)
		{
			obj.ChangeLoadPriority(pri);
		}
	}
	/// <summary>
	/// NGUIリソース読み込み優先順位書き換え
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="pri"></param>
	public static void ChangeLoadPriority(nguiObject[] list, int pri)
	{
		if (list != null)
		{
			foreach (var o in list)
			{
				ChangeLoadPriority(o, pri);
			}
		}
	}
	/// <summary>
	/// NGUIリソース読み込み優先順位書き換え
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="pri"></param>
	public static void ChangeLoadPriority(List<nguiObject> list, int pri)
	{
		if (list != null)
		{
			foreach (var o in list)
			{
				ChangeLoadPriority(o, pri);
			}
		}
	}

	/// <summary>
	/// NGUIリソース読み込み優先順位書き換え
	/// </summary>
	/// <param name="spritename"></param>
	/// <param name="pri"></param>
	public static void ChangeSpriteLoadPriority(string spritename, int pri)
	{
		if (!string.IsNullOrEmpty(spritename))
		{
			SingletonMonoBehaviour<nguiSpriteMng>.instance.ChangePriority(spritename, pri);
		}
	}
	/// <summary>
	/// NGUIリソース読み込み優先順位書き換え
	/// </summary>
	/// <param name="list"></param>
	/// <param name="pri"></param>
	public static void ChangeSpriteLoadPriority(string[] list, int pri)
	{
		if (list != null)
		{
			foreach (var o in list)
			{
				ChangeSpriteLoadPriority(o, pri);
			}
		}
	}
	/// <summary>
	/// NGUIリソース読み込み優先順位書き換え
	/// </summary>
	/// <param name="list"></param>
	/// <param name="pri"></param>
	public static void ChangeSpriteLoadPriority(List<string> list, int pri)
	{
		if (list != null)
		{
			foreach (var o in list)
			{
				ChangeSpriteLoadPriority(o, pri);
			}
		}
	}
	#endregion ロード

	#region 削除関連
	/// <summary>
	/// gameObjectを削除する
	/// </summary>
	public static void Destroy(Transform trans)
	{
		if (trans != null)
		{
			if ( SingletonMonoBehaviour<nguiResourceMng>.IsInstance() )
			{
				SingletonMonoBehaviour<nguiResourceMng>.instance.DestroyUI(trans);
			}

			// パネルからも外す
			RemoveWidgetsFromPanel(trans);

			// ゲームオブジェクトを削除
			UnityEngine.Object.Destroy(trans.gameObject);
		}
	}
	#endregion 削除関連

	#region メッセージ

	#region メッセージ取得
	/// <summary>
	/// メッセージの取得
	/// </summary>
	/// <param name="msgid"></param>
	/// <param name="label"></param>
	/// <param name="msg"></param>
	/// <returns>成功可否</returns>
	public static bool GetLabelMsg(string msgid, Color defaultColor, bool useLines, out string msg, out int addMode)
	{
		// 準備
		msg = null;
		addMode = 0;
		if ( string.IsNullOrEmpty(msgid) ) { return false; }
		
		byte[] bin = SingletonMonoBehaviour<msgMng>.instance.GetMsgBytes( msgid, true );
		if ( bin == null ) { return false; }
		
		StringBuilder buf = new StringBuilder();
		string def = "[" + uiUtil.ColorToHex(defaultColor) + "]";
		
		// 解釈
		int bytelen = bin.Length;
		ushort charCode = 0;	// This Character Code
		ushort nextCharCode = 0; // Next Character Code

		bool recTextMode  = false;	// テキストを記録してる途中
		int indexOffset = 0;		// インデックスのオフセット
		
		for ( int i = 0; i + 1 <= bytelen - 1; i += 2 )
		{
			charCode = (ushort)(bin[i] + bin[i + 1] * 0x100);
			if ( 0x001F < charCode )
			{
				if ( !recTextMode )
				{
					// 通常文字
					buf.Append( System.Text.Encoding.Unicode.GetString( bin, i, 2) );
				}
				continue;
			}
			
			nextCharCode = (ushort)(i <= (bytelen - 4) ? bin[i + 2] + bin[i + 3] * 0x100 : 0);
			switch ( charCode )
			{
				case 0x0001: //m01_message_r リボン解除
					if ( nextCharCode == 1 )
					{
						indexOffset = i + 4;	// テキスト有用始点
						recTextMode = true;
						i += 2;
						continue;
					}
					else if ( nextCharCode == 2 )
					{
						buf.Append("[r]");
						buf.Append( System.Text.Encoding.Unicode.GetString( bin, indexOffset, i - indexOffset ) );
						indexOffset = i + 4;	// テキスト有用始点
						recTextMode = true;
						i += 2;
						continue;
					}
					else if ( nextCharCode == 3 )
					{
						buf.Append("[/r=");
						buf.Append( System.Text.Encoding.Unicode.GetString( bin, indexOffset, i - indexOffset ) );
						buf.Append("]");
						recTextMode = false;
						i += 2;
						continue;
					}
					break;
				case 0x0003: //m03_message_pse 解釈停止
				break;
				case 0x0005: //m05_message_fc カラー変更
				{
					if ( nextCharCode == 1 )
					{
						indexOffset = i + 4;	// テキスト有用始点
						recTextMode = true;
						i += 2;
						continue;
					}
					else if ( nextCharCode == 2 )
					{
						if ( i == indexOffset )
						{
							// すぐ後に解除させる
							// デフォルト色に戻す
							buf.Append(def);
						}
						else
						{
							AppendColorHex(buf, bin, ref indexOffset, ref i);
						}
						recTextMode = false;
						i += 2;
						continue;
					}
				}
				break;
				case 0x0006: //m06_message_s 文字間
				{
					if ( nextCharCode == 1 )
					{
						indexOffset = i + 4;	// テキスト有用始点
						recTextMode = true;
						i += 2;
						continue;
					}
					else if ( nextCharCode == 2 )
					{
						if ( i == indexOffset )
						{
							// すぐ後に解除させる
							buf.Append("[s]");
						}
						else
						{
							buf.Append("[s=");
							buf.Append( System.Text.Encoding.Unicode.GetString( bin, indexOffset, i - indexOffset ) );
							buf.Append("]");
						}
						recTextMode = false;
						i += 2;
						continue;
					}
				}
				break;
				case 0x0007: //m07_message_w 単語
				{
					if ( nextCharCode == 1 )
					{
						indexOffset = i + 4;	// テキスト有用始点
						recTextMode = true;
						i += 2;
						continue;
					}
					else if ( nextCharCode == 2 )
					{
						buf.Append("[w=");
						buf.Append( System.Text.Encoding.Unicode.GetString( bin, indexOffset, i - indexOffset ) );
						buf.Append("]");
						recTextMode = false;
						i += 2;
						continue;
					}
				}
				break;
				case 0x000A: //改行 LF
				case 0x000D: //改行 CR
				{
					// 改行は基本的に対象
					// 連続してあるCR+LFは1にしておく
					buf.Append(MsgTextReturn);
					if ( charCode == 0x000D && nextCharCode == 0x000A )
					{
						i += 2;
						continue;
					}
				}
				break;
				case 0x0015: //m21 文字列の表示方法変更（置き換え）
				{
					addMode = 1;
				}
				break;
				case 0x0016: //m22 文字列の表示方法変更（追加）
				{
					addMode = 2;
				}
				break;
				case 0x0017: //m23 改行(メッセージ型）
				{
					// 対象であれば改行文字にする。
					if ( useLines )
					{
						buf.Append(MsgTextReturn);
					}
				}
				break;
				case 0x0002: //m02_message_fn フォント変更
				case 0x0004: //m04_message_ruby ルビ
				case 0x0008: //m08_message_sizechange フォント可変
				case 0x0010: //m10_message_markerchange マーカー変更？
				case 0x0011: //m11_message_sec 秒数変更
				case 0x0012: //m12_message_cf フォントサイズカウントする数値設定
				case 0x0013: //m13_message_syntax メッセージ管理スクリプト
				case 0x0014: //m20_message_rp リピート？
				{
					if ( nextCharCode == 1 )
					{
						indexOffset = i + 4;	// テキスト有用始点
						recTextMode = true;
						i += 2;
						continue;
					}
					else if ( nextCharCode == 2 )
					{
						recTextMode = false;
						i += 2;
						continue;
					}
				}
				break;
			}
		}
		msg = buf.ToString();

		
		//
		// 解放処理
		//
		buf.Length = 0;
		buf = null;
		bin = null;
		def = null;
		
		return true;
	}

	/// <summary>
	/// StringBuilderに色を追加
	/// </summary>
	/// <param name="str"></param>
	/// <param name="bin"></param>
	/// <param name="indexOffset"></param>
	/// <param name="indexLast"></param>
	private static void AppendColorHex(System.Text.StringBuilder str, byte[] data, ref int indexOffset, ref int indexLast)
	{
		// 色情報取得
		EarthUIColorInfo info = SingletonMonoBehaviour<msgMng>.instance.colorInfo;
		if ( info != null )
		{
			Color32 col;
			if ( info.GetColor( System.Text.Encoding.Unicode.GetString( data, indexOffset, indexLast - indexOffset ), out col) )
			{
				AppendColorHex(str, col);
			}
		}
	}
	private static void AppendColorHex(System.Text.StringBuilder str, Color color)
	{
		str.Append("[");
		str.Append( ColorToHex(color) );
		str.Append("]");
	}
	#endregion メッセージ取得
	#endregion メッセージ

	#region スクリーン座標系変換関連

	/// <summary>
	/// 正面から見たアースか
	/// </summary>
	/// <param name="position"></param>
	/// <returns></returns>
	public static bool IsFrontEarth(UnityEngine.Vector3 position)
	{
		const float angle = 0.875f;
		float degree = Vector3.Dot(position.normalized,
		Camera.main.transform.position.normalized);
		return degree >= angle;
	}

	/// <summary>
	/// 指定した座標に指定のポイントに合わせる
	/// </summary>
	/// <param name="point"></param>
	/// <param name="screen"></param>
	public static void FitToScreenPos(Transform trans, uiUtil.Point point, Vector3 pos)
	{
		if (trans != null)
		{
			Vector3 p = GetPointPos(trans, point);
			MoveScreenPos(trans, pos - p);
		}
	}

	/// <summary>
	/// 指定のスクリーンポイントに指定のポイントに合わせる
	/// </summary>
	/// <param name="point"></param>
	/// <param name="screen"></param>
	public static void FitToScreen(Transform trans, uiUtil.Point point, uiUtil.Point screenPoint)
	{
		FitToScreenPos(trans, point, GetScreenPos(screenPoint));
	}

	/// <summary>
	/// 座標を対象のポイントに合わせる
	/// </summary>
	/// <param name="point"></param>
	/// <param name="screen"></param>
	public static void FitToWidget(Transform trans1, uiUtil.Point point1, Transform trans2, uiUtil.Point point2)
	{
		if ( trans1 != null && trans2 != null )
		{
			FitToScreenPos(trans1, point1, GetPointPos(trans2, point2));
		}
	}

	/// <summary>
	/// 座標を取得
	/// </summary>
	/// <param name="trans"></param>
	/// <returns></returns>
	public static Vector3 GetPointPos(Transform trans, uiUtil.Point point)
	{
		if (trans == null) { return Vector3.zero; }

		EarthUISprite spr = trans.GetComponent<EarthUISprite>();
		if (spr != null)
		{
			return GetPointPos(spr, point);
		}

		UIWidget widget = trans.GetComponent<UIWidget>();
		if (widget != null)
		{
			return GetPointPos(widget, point);
		}

		return GetScreenPos(trans);
	}

	/// <summary>
	/// 座標を取得
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <returns></returns>
	public static Vector3 GetPointPos(Transform trans, string path, uiUtil.Point point)
	{
		if (trans == null) { return Vector3.zero; }
		return string.IsNullOrEmpty(path) ? GetPointPos(trans, point) : GetPointPos(trans.FindChild(path), point);
	}

	/// <summary>
	/// 座標を取得
	/// </summary>
	/// <param name="sprite"></param>
	/// <returns></returns>
	public static Vector3 GetPointPos(EarthUISprite sprite, uiUtil.Point point)
	{
		if (sprite == null) { return Vector3.zero; }

		Transform trans = sprite.transform;
		Vector3 p = trans.localPosition;
		Vector3 s = trans.localScale;
		Vector2 offset = sprite.pivotOffset;
		float addVal = 0.0f;

		// 横幅を設定
		switch (point)
		{
		case Point.TopLeft:
		case Point.Left:
		case Point.BottomLeft:
			addVal = 0.0f - offset.x;
			break;
		case Point.Top:
		case Point.Center:
		case Point.Bottom:
			addVal = 0.5f - offset.x;
			break;
		case Point.TopRight:
		case Point.Right:
		case Point.BottomRight:
			addVal = 1.0f - offset.x;
			break;
		}
		addVal *= (float)sprite.width;
		p.x += addVal * s.x;

		// 高さを設定
		switch (point)
		{
		case Point.TopLeft:
		case Point.Top:
		case Point.TopRight:
			addVal = 1.0f - offset.y;
			break;
		case Point.Left:
		case Point.Center:
		case Point.Right:
			addVal = 0.5f - offset.y;
			break;
		case Point.BottomLeft:
		case Point.Bottom:
		case Point.BottomRight:
			addVal = 0.0f - offset.y;
			break;
		}
		addVal *= (float)sprite.height;
		p.y += addVal * s.y;

		// ローカル座標系からスクリーン座標系に変換
		LocalPosToScreenPos(ref p, trans.parent);
		return p;
	}

	/// <summary>
	/// 座標を取得
	/// </summary>
	/// <param name="widget"></param>
	/// <returns></returns>
	public static Vector3 GetPointPos(UIWidget widget, uiUtil.Point point)
	{
		if (widget == null) { return Vector3.zero; }

		Transform trans = widget.transform;
		Vector3 p = trans.localPosition;

		// 横幅を設定
		switch (widget.pivot)
		{
		case UIWidget.Pivot.TopLeft:
		case UIWidget.Pivot.Left:
		case UIWidget.Pivot.BottomLeft:
		{
			switch (point)
			{
			case Point.Top:
			case Point.Center:
			case Point.Bottom:
				p.x += widget.width * 0.5f;
				break;
			case Point.TopRight:
			case Point.Right:
			case Point.BottomRight:
				p.x += widget.width;
				break;
			}
			break;
		}
		case UIWidget.Pivot.Top:
		case UIWidget.Pivot.Center:
		case UIWidget.Pivot.Bottom:
		{
			switch (point)
			{
			case Point.TopLeft:
			case Point.Left:
			case Point.BottomLeft:
				p.x -= widget.width * 0.5f;
				break;
			case Point.TopRight:
			case Point.Right:
			case Point.BottomRight:
				p.x += widget.width * 0.5f;
				break;
			}
			break;
		}
		case UIWidget.Pivot.TopRight:
		case UIWidget.Pivot.Right:
		case UIWidget.Pivot.BottomRight:
		{
			switch (point)
			{
			case Point.TopLeft:
			case Point.Left:
			case Point.BottomLeft:
				p.x -= widget.width;
				break;
			case Point.Top:
			case Point.Center:
			case Point.Bottom:
				p.x -= widget.width * 0.5f;
				break;
			}
			break;
		}
		}

		// 高さを設定
		switch (widget.pivot)
		{
		case UIWidget.Pivot.TopLeft:
		case UIWidget.Pivot.Top:
		case UIWidget.Pivot.TopRight:
		{
			switch (point)
			{
			case Point.Left:
			case Point.Center:
			case Point.Right:
				p.y -= widget.height * 0.5f;
				break;
			case Point.BottomLeft:
			case Point.Bottom:
			case Point.BottomRight:
				p.y -= widget.height;
				break;
			}
			break;
		}
		case UIWidget.Pivot.Left:
		case UIWidget.Pivot.Center:
		case UIWidget.Pivot.Right:
		{
			switch (point)
			{
			case Point.TopLeft:
			case Point.Top:
			case Point.TopRight:
				p.y += widget.height * 0.5f;
				break;
			case Point.BottomLeft:
			case Point.Bottom:
			case Point.BottomRight:
				p.y -= widget.height * 0.5f;
				break;
			}
			break;
		}
		case UIWidget.Pivot.BottomLeft:
		case UIWidget.Pivot.Bottom:
		case UIWidget.Pivot.BottomRight:
		{
			switch (point)
			{
			case Point.TopLeft:
			case Point.Top:
			case Point.TopRight:
				p.y += widget.height;
				break;
			case Point.Left:
			case Point.Center:
			case Point.Right:
				p.y += widget.height * 0.5f;
				break;
			}
			break;
		}
		}

		// ローカル座標系からスクリーン座標系に変換
		LocalPosToScreenPos(ref p, trans.parent);
		return p;
	}

	/// <summary>
	/// ゲームオブジェクトのスクリーン座標取得
	/// </summary>
	/// <param name="trans"></param>
	/// <returns></returns>
	public static Vector3 GetScreenPos(Transform trans)
	{
		if (trans == null) { return Vector3.zero; }

		Vector3 temp = trans.localPosition;
		LocalPosToScreenPos(ref temp, trans.parent);
		return temp;
	}

	/// <summary>
	/// ゲームオブジェクトのスクリーン座標取得
	/// </summary>
	/// <param name="trans"></param>
	/// <returns></returns>
	public static Vector3 GetScreenPos(Point point)
	{
		Vector3 temp = Vector3.zero;

		// 横幅を設定
		switch (point)
		{
		case Point.TopLeft:
		case Point.Left:
		case Point.BottomLeft:
			temp.x -= Screen.width * 0.5f;
			break;
		case Point.TopRight:
		case Point.Right:
		case Point.BottomRight:
			temp.x += Screen.width * 0.5f;
			break;
		}

		// 高さを設定
		switch (point)
		{
		case Point.TopLeft:
		case Point.Top:
		case Point.TopRight:
			temp.y += Screen.height * 0.5f;
			break;
		case Point.BottomLeft:
		case Point.Bottom:
		case Point.BottomRight:
			temp.y -= Screen.height * 0.5f;
			break;
		}
		return temp;
	}

	/// <summary>
	/// スクリーン座標を設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="pos"></param>
	public static void SetScreenPos(Transform trans, Vector3 pos)
	{
		if (trans == null) { return; }

		ScreenPosToLocalPos(ref pos, trans.parent);

		trans.localPosition = pos;
	}

	/// <summary>
	/// スクリーン座標系で移動
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="dpos"></param>
	public static void MoveScreenPos(Transform trans, Vector3 dpos)
	{
		if (trans == null) { return; }

		DivisionByParentScale(ref dpos, trans.parent);

		trans.localPosition += dpos;
	}

	/// <summary>
	/// ローカル座標系の座標をスクリーン座標系に変換
	/// </summary>
	/// <param name="pos"></param>
	/// <param name="parent"></param>
	public static void LocalPosToScreenPos(ref Vector3 pos, Transform parent)
	{
		pos = LocalPosToScreenPos(pos, parent);
	}
	public static Vector3 LocalPosToScreenPos(Vector3 pos, Transform transform)
	{
		while ( transform != null && transform.localScale.z > 0.01f )
		{
			// スクリーンスケールで値を作る
			pos.x *= transform.localScale.x;
			pos.y *= transform.localScale.y;

			// 座標足す
			pos.x += transform.localPosition.x;
			pos.y += transform.localPosition.y;

			transform = transform.parent;
		}
		return pos;
	}

	/// <summary>
	/// スクリーン座標系の座標をローカル座標系に変換
	/// </summary>
	/// <param name="pos"></param>
	/// <param name="parent"></param>
	public static void ScreenPosToLocalPos(ref Vector3 pos, Transform parent)
	{
		Vector3 basePos = Vector3.zero;
		Vector3 scale   = Vector3.one;
		ScreenPosToLocalPos(ref basePos, ref scale, parent);

		if ( scale.x == 0.0f || scale.y == 0.0f )
		{
			pos.Set(0.0f, 0.0f, 0.0f);
			return;
		}

		pos.x /= scale.x;
		pos.y /= scale.y;
		pos.x += basePos.x;
		pos.y += basePos.y;
	}
	private static void ScreenPosToLocalPos(ref Vector3 pos, ref Vector3 scale, Transform parent)
	{
		if ( parent != null && parent.GetComponent<UIRoot>() == null )
		{
			scale.Scale(parent.localScale);
			if ( scale.x == 0.0f || scale.y == 0.0f )
			{
				pos.Set(0.0f, 0.0f, 0.0f);
				return;
			}
			pos.x -= parent.localPosition.x / scale.x;
			pos.y -= parent.localPosition.y / scale.y;
			ScreenPosToLocalPos(ref pos, ref scale, parent.parent);
		}
	}

	/// <summary>
	/// 親のスケールで割る
	/// </summary>
	/// <param name="pos"></param>
	/// <param name="parent"></param>
	public static void DivisionByParentScale(ref Vector3 pos, Transform parent)
	{
		if ( parent != null && parent.GetComponent<UIRoot>() == null )
		{
			if ( parent.localScale.x == 0.0f || parent.localScale.y == 0.0f )
			{
				pos.x = 0.0f;
				pos.y = 0.0f;
				return;
			}
			pos.x /= parent.localScale.x;
			pos.y /= parent.localScale.y;
			DivisionByParentScale(ref pos, parent.parent);
		}
	}

	/// <summary>
	/// 親のスケールで足す
	/// </summary>
	/// <param name="pos"></param>
	/// <param name="parent"></param>
	public static void ScaleByParent(ref Vector3 pos, Transform parent)
	{
		if ( parent != null && parent.GetComponent<UIRoot>() == null )
		{
			if ( parent.localScale.x == 0.0f || parent.localScale.y == 0.0f )
			{
				pos.x = 0.0f;
				pos.y = 0.0f;
				return;
			}
			pos.x *= parent.localScale.x;
			pos.y *= parent.localScale.y;
			ScaleByParent(ref pos, parent.parent);
		}
	}

	/// <summary>
	/// 指定の高さに設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="y"></param>
	public static void SetLocalPositionY(this Transform trans, float y)
	{
		if (trans != null)
		{
			Vector3 pos = trans.localPosition;
			pos.y = y;
			trans.localPosition = pos;
		}
	}

	/// <summary>
	/// 指定の高さに設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="y"></param>
	public static void SetLocalPositionY(this Transform trans, string path, float y)
	{
		if (trans == null) { return; }
		if(string.IsNullOrEmpty(path))
		{
			SetLocalPositionY(trans, y);
		}
		else
		{
			SetLocalPositionY(trans.FindChild(path), y);
		}
	}

	/// <summary>
	/// 指定の横位置に設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="x"></param>
	public static void SetLocalPositionX(this Transform trans, float x)
	{
		if (trans != null)
		{
			Vector3 pos = trans.localPosition;
			pos.x = x;
			trans.localPosition = pos;
		}
	}

	/// <summary>
	/// 指定の横位置に設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="x"></param>
	public static void SetLocalPositionX(this Transform trans, string path, float x)
	{
		if (trans == null) { return; }
		if(string.IsNullOrEmpty(path))
		{
			SetLocalPositionX(trans, x);
		}
		else
		{
			SetLocalPositionX(trans.FindChild(path), x);
		}
	}
	#endregion スクリーン座標系変換関連

	#region 選択肢
	public enum Point
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}
	#endregion 選択肢

	#region リソースセッター

	/// <summary>
	/// リソース設定
	/// </summary>
	public static void SetResources(EarthUIResSetter info)
	{
		if (info != null)
		{
			{
				int i;
				int infoCount;

				// スプライト用
				List<EarthUIResSetter.SpriteInfo> spriteInfo = info.GetSpriteInfo();
				if (spriteInfo != null)
				{
					infoCount = spriteInfo.Count;
					for (i = 0; i < infoCount; ++i)
					{
						SetResource(spriteInfo[i]);
					}
				}

				// ラベル用
				List<EarthUIResSetter.LabelInfo> labelInfo   = info.GetLabelInfo();
				if (labelInfo != null)
				{
					infoCount = labelInfo.Count;
					for (i = 0; i < infoCount; ++i)
					{
						SetResource(labelInfo[i]);
					}
				}
			}
		}
	}

	/// <summary>
	/// リソース設定
	/// </summary>
	/// <param name="info"></param>
	public static void SetResource(EarthUIResSetter.SpriteInfo info)
	{
		if (info != null && info.ui != null)
		{
			if (!string.IsNullOrEmpty(info.spriteName))
			{
				SetSprite(info.ui, info.spriteName);
			}

			if (!string.IsNullOrEmpty(info.blinkName))
			{
				UnityEngine.Object blinkAsset = SingletonMonoBehaviour<nguiResourceMng>.instance.GetAsset(info.blinkName, eUIResType.SpriteBlink);
				if (blinkAsset != null)
				{
					info.ui.blinkTex = blinkAsset as Texture2D;
				}
			}
		}
	}

	/// <summary>
	/// リソース設定
	/// </summary>
	/// <param name="info"></param>
	public static void SetResource(EarthUIResSetter.LabelInfo info)
	{
		if (info != null && info.ui != null)
		{
			if (!string.IsNullOrEmpty(info.fontName))
			{
				if (info.trueType)
				{
					UnityEngine.Object fontAsset = SingletonMonoBehaviour<nguiResourceMng>.instance.GetAsset(info.fontName, eUIResType.Font);
					if (fontAsset != null)
					{
						info.ui.trueTypeFont = fontAsset as Font;
					}
				}
				else
				{
					UnityEngine.Object fontAsset = SingletonMonoBehaviour<nguiResourceMng>.instance.GetAsset(info.fontName, eUIResType.BitmapFont);
					if (fontAsset != null)
					{
						info.ui.bitmapFont = fontAsset as UIFont;
					}
				}
			}
		}
	}
	#endregion リソースセッター

	#region スキル

	#region 画像一覧
	public static readonly string[] SkillIconList = new string[]{ "button_skill01"
																, "button_skill02"
																, "button_skill03"
																, "button_skill04"
																, "button_skill05"
																, "button_skill06"
																, "button_skill07"
																};
	#endregion 画像一覧

	/// <summary>
	/// スキルのアイコン画像ファイル名取得
	/// </summary>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	/// <returns></returns>
	public static string GetSkillIconFilename(eSKILL_CATEGORY category, bool dark = false)
	{
		switch (category)
		{
		case eSKILL_CATEGORY.ATTACK:		return SkillIconList[0];// 攻撃(物理)
		case eSKILL_CATEGORY.SUPPORT:		return SkillIconList[1];// 補助(物理)
		case eSKILL_CATEGORY.MAGIC_ATTACK:	return SkillIconList[2];// 攻撃(魔法)
		case eSKILL_CATEGORY.MAGIC_SUPPORT:	return SkillIconList[3];// 補助(魔法)
		case eSKILL_CATEGORY.PASSIVE:		return SkillIconList[4];// パッシブ
		default:							return string.Empty;
		}
	}

	/// <summary>
	/// スキルのアイコン画像ファイル名取得
	/// </summary>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	/// <returns></returns>
	public static string GetSkillIconFilename(eBATTLE_SKILL_CATEGORY category, bool dark = false)
	{
		switch (category)
		{
		case eBATTLE_SKILL_CATEGORY.ATTACK:			return SkillIconList[0];// 攻撃(物理)
		case eBATTLE_SKILL_CATEGORY.SUPPORT:		return SkillIconList[1];// 補助(物理)
		case eBATTLE_SKILL_CATEGORY.MAGIC_ATTACK:	return SkillIconList[2];// 攻撃(魔法)
		case eBATTLE_SKILL_CATEGORY.MAGIC_SUPPORT:	return SkillIconList[3];// 補助(魔法)
		case eBATTLE_SKILL_CATEGORY.PASSIVE:		return SkillIconList[4];// パッシブ
		case eBATTLE_SKILL_CATEGORY.GUARD:			return SkillIconList[5];// ガード
		case eBATTLE_SKILL_CATEGORY.CLASS:			return SkillIconList[6];// クラス
		default:									return string.Empty;
		}
	}

	/// <summary>
	/// スキルのアイコン画像の読み込み
	/// </summary>
	/// <param name="loadPri"></param>
	public static void LoadSkillIcons(int loadPri)
	{
		for ( int i = SkillIconList.Length - 1; 0 <= i; --i )
		{
			SingletonMonoBehaviour<nguiSpriteMng>.instance.Load(SkillIconList[i], loadPri);
		}
	}

	/// <summary>
	/// スキルのアイコン画像の解放
	/// </summary>
	public static void UnloadSkillIcons()
	{
		for ( int i = SkillIconList.Length - 1; 0 <= i; --i )
		{
			SingletonMonoBehaviour<nguiSpriteMng>.instance.Unload(SkillIconList[i]);
		}
	}

	/// <summary>
	/// スキルのアイコン画像のロード確認
	/// </summary>
	/// <returns></returns>
	public static bool IsLoadedSkillIcons()
	{
		for ( int i = SkillIconList.Length - 1; 0 <= i; --i )
		{
			if ( !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(SkillIconList[i]) )
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// スキルのアイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillIcon(Transform trans, eSKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			string str = GetSkillIconFilename(category, dark);
			if (!string.IsNullOrEmpty(str))
			{
				SetSprite(trans, str);
			}
		}
	}
	/// <summary>
	/// スキルのアイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillIcon(Transform trans, string path, eSKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSkillIcon(trans, category, dark);
			}
			else
			{
				SetSkillIcon(trans.FindChild(path), category, dark);
			}
		}
	}

	/// <summary>
	/// スキルのアイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillIcon(Transform trans, eBATTLE_SKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			string str = GetSkillIconFilename(category, dark);
			if (!string.IsNullOrEmpty(str))
			{
				SetSprite(trans, str);
			}
		}
	}
	/// <summary>
	/// スキルのアイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillIcon(Transform trans, string path, eBATTLE_SKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSkillIcon(trans, category, dark);
			}
			else
			{
				SetSkillIcon(trans.FindChild(path), category, dark);
			}
		}
	}

	/// <summary>
	/// クラススキルのアイコン設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="dark"></param>
	public static void SetClassSkillIcon(Transform trans, string path, bool dark = false)
	{
		SetSkillIcon(trans, path, eBATTLE_SKILL_CATEGORY.CLASS, dark);
	}
	/// <summary>
	/// クラススキルのアイコン設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="dark"></param>
	public static void SetClassSkillIcon(Transform trans, bool dark = false)
	{
		SetSkillIcon(trans, eBATTLE_SKILL_CATEGORY.CLASS, dark);
	}

	#region ラベルカラー
	#region スキルラベルの色データ
	private static readonly Color32[] SkillLabelGradientB = new Color32[]
		{
			new Color32(0xff,0x80,0x80,0xff)
			,new Color32(0xff,0x80,0x80,0xff)
			,new Color32(0x8a,0x78,0xff,0xff)
			,new Color32(0x8a,0x78,0xff,0xff)
			,new Color32(0xff,0xbe,0x3a,0xff)
			,new Color32(0xff,0xbe,0x3a,0xff)
			,new Color32(0x80,0xff,0x86,0xff)
			,new Color32(0x80,0xff,0x86,0xff)
			,new Color32(0x80,0xbc,0xff,0xff)
			,new Color32(0x80,0xff,0x86,0xff)
			,new Color32(0xff,0x76,0xd2,0xff)
			,new Color32(0xff,0x76,0xd2,0xff)
		};
	private static readonly Color SkillLabelGradientT = Color.white;
	private static readonly Color32[] SkillLabelOutline = new Color32[]
		{
			new Color32(0x00,0x00,0x00,0x80)
			,new Color32(0xff,0x40,0x40,0x80)
			,new Color32(0x00,0x00,0x00,0x80)
			,new Color32(0x40,0x00,0xff,0x80)
			,new Color32(0x00,0x00,0x00,0x80)
			,new Color32(0x86,0x40,0x00,0x80)
			,new Color32(0x00,0x00,0x00,0x80)
			,new Color32(0x00,0xa0,0x18,0x80)
			,new Color32(0x00,0x00,0x00,0x80)
			,new Color32(0x00,0x6c,0xff,0x80)
			,new Color32(0x00,0x00,0x00,0x80)
			,new Color32(0xff,0x40,0x8c,0x80)
		};
	#endregion スキルラベルの色データ

	/// <summary>
	/// スキルの色を設定する
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillLabelColor(Transform trans, eSKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			EarthUILabel label = trans.GetComponent<EarthUILabel>();
			if (label != null)
			{
				int index = 0;
				switch (category)
				{
				case eSKILL_CATEGORY.ATTACK:		index = dark ?  1 :  0; break;	// 攻撃(物理)
				case eSKILL_CATEGORY.SUPPORT:		index = dark ?  3 :  2; break;	// 補助(物理)
				case eSKILL_CATEGORY.MAGIC_ATTACK:	index = dark ?  5 :  4; break;	// 攻撃(魔法)
				case eSKILL_CATEGORY.MAGIC_SUPPORT:	index = dark ?  7 :  6; break;	// 補助(魔法)
				case eSKILL_CATEGORY.PASSIVE:		index = dark ?  9 :  8; break;	// パッシブ
				}

				SetLabelGradient(label, SkillLabelGradientT, SkillLabelGradientB[index]);
				SetLabelOutlineColor(label, SkillLabelOutline[index]);
			}
		}
	}
	/// <summary>
	/// スキルの色を設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillLabelColor(Transform trans, string path, eSKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSkillLabelColor(trans, category, dark);
			}
			else
			{
				SetSkillLabelColor(trans.FindChild(path), category, dark);
			}
		}
	}

	/// <summary>
	/// スキルの色を設定する
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillLabelColor(Transform trans, eBATTLE_SKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			EarthUILabel label = trans.GetComponent<EarthUILabel>();
			if (label != null)
			{
				int index = 0;
				switch (category)
				{
				case eBATTLE_SKILL_CATEGORY.ATTACK:			index = dark ?  1 :  0; break;	// 攻撃(物理)
				case eBATTLE_SKILL_CATEGORY.SUPPORT:		index = dark ?  3 :  2; break;	// 補助(物理)
				case eBATTLE_SKILL_CATEGORY.MAGIC_ATTACK:	index = dark ?  5 :  4; break;	// 攻撃(魔法)
				case eBATTLE_SKILL_CATEGORY.MAGIC_SUPPORT:	index = dark ?  7 :  6; break;	// 補助(魔法)
				case eBATTLE_SKILL_CATEGORY.GUARD:			index = dark ?  9 :  8; break;	// ガード
				case eBATTLE_SKILL_CATEGORY.CLASS:			index = dark ? 11 : 10; break;	// クラス
				}

				SetLabelGradient(label, SkillLabelGradientT, SkillLabelGradientB[index]);
				SetLabelOutlineColor(label, SkillLabelOutline[index]);
			}
		}
	}
	/// <summary>
	/// スキルの色を設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillLabelColor(Transform trans, string path, eBATTLE_SKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSkillLabelColor(trans, category, dark);
			}
			else
			{
				SetSkillLabelColor(trans.FindChild(path), category, dark);
			}
		}
	}
	#endregion ラベルカラー

	#endregion スキルアイコン

	#region 敵スキル

	#region 画像一覧
	public static readonly string[] EnemySkillIconList = new string[]{ "button_enemy_skill01"
																	 };
	#endregion 画像一覧

	/// <summary>
	/// スキルのアイコン画像の読み込み
	/// </summary>
	/// <param name="loadPri"></param>
	public static void LoadEnemySkillIcons(int loadPri)
	{
		for ( int i = EnemySkillIconList.Length - 1; 0 <= i; --i )
		{
			SingletonMonoBehaviour<nguiSpriteMng>.instance.Load(EnemySkillIconList[i], loadPri);
		}
	}

	/// <summary>
	/// スキルのアイコン画像の解放
	/// </summary>
	public static void UnloadEnemySkillIcons()
	{
		for ( int i = EnemySkillIconList.Length - 1; 0 <= i; --i )
		{
			SingletonMonoBehaviour<nguiSpriteMng>.instance.Unload(EnemySkillIconList[i]);
		}
	}

	/// <summary>
	/// スキルのアイコン画像のロード確認
	/// </summary>
	/// <returns></returns>
	public static bool IsLoadedEnemySkillIcons()
	{
		for ( int i = EnemySkillIconList.Length - 1; 0 <= i; --i )
		{
			if ( !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(EnemySkillIconList[i]) )
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// スキルのアイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetEnemySkillIcon(Transform trans, bool dark = false)
	{
		if (trans != null)
		{
			SetSprite(trans, EnemySkillIconList[0]);
		}
	}
	#endregion 敵スキル

	#region スキルアイコン(Mini)

	#region 画像一覧
	public static readonly string[] SkillIconListMini = new string[]{ "yk_subtab_icons_3_1"
																	, "yk_subtab_icons_3_2"
																	, "yk_subtab_icons_3_3"
																	, "yk_subtab_icons_3_4"
																	, "yk_subtab_icons_3_5"
																	, "yk_subtab_icons_3_6"
																	, "yk_subtab_icons_3_7"
																	};
	#endregion 画像一覧

	/// <summary>
	/// スキルのアイコン画像の読み込み
	/// </summary>
	/// <param name="loadPri"></param>
	public static void LoadSkillIconsMini(int loadPri)
	{
		for ( int i = SkillIconListMini.Length - 1; 0 <= i; --i )
		{
			SingletonMonoBehaviour<nguiSpriteMng>.instance.Load(SkillIconListMini[i], loadPri);
		}
	}

	/// <summary>
	/// スキルのアイコン画像の解放
	/// </summary>
	public static void UnloadSkillIconsMini()
	{
		for ( int i = SkillIconListMini.Length - 1; 0 <= i; --i )
		{
			SingletonMonoBehaviour<nguiSpriteMng>.instance.Unload(SkillIconListMini[i]);
		}
	}

	/// <summary>
	/// スキルのアイコン画像のロード確認
	/// </summary>
	/// <returns></returns>
	public static bool IsLoadedSkillIconsMini()
	{
		for ( int i = SkillIconListMini.Length - 1; 0 <= i; --i )
		{
			if ( !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(SkillIconListMini[i]) )
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// スキルのアイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillIconMini(Transform trans, eSKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			switch (category)
			{
			case eSKILL_CATEGORY.ATTACK:		SetSkillIconMiniImpl(trans, 0, dark); break;	// 攻撃(物理)
			case eSKILL_CATEGORY.SUPPORT:		SetSkillIconMiniImpl(trans, 1, dark); break;	// 補助(物理)
			case eSKILL_CATEGORY.MAGIC_ATTACK:	SetSkillIconMiniImpl(trans, 2, dark); break;	// 攻撃(魔法)
			case eSKILL_CATEGORY.MAGIC_SUPPORT:	SetSkillIconMiniImpl(trans, 3, dark); break;	// 補助(魔法)
			case eSKILL_CATEGORY.PASSIVE:		SetSkillIconMiniImpl(trans, 4, dark); break;	// パッシブ
			}
		}
	}
	private static void SetSkillIconMiniImpl(Transform trans, int index, bool dark)
	{
		SetSprite(trans, SkillIconListMini[index]);
		SetSpriteColor(trans, dark ? Color.gray : Color.white);
	}
	/// <summary>
	/// スキルのアイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillIconMini(Transform trans, string path, eSKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSkillIconMini(trans, category, dark);
			}
			else
			{
				SetSkillIconMini(trans.FindChild(path), category, dark);
			}
		}
	}

	/// <summary>
	/// スキルのアイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillIconMini(Transform trans, eBATTLE_SKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			switch (category)
			{
			case eBATTLE_SKILL_CATEGORY.ATTACK:			SetSkillIconMiniImpl(trans, 0, dark); break;	// 攻撃(物理)
			case eBATTLE_SKILL_CATEGORY.SUPPORT:		SetSkillIconMiniImpl(trans, 1, dark); break;	// 補助(物理)
			case eBATTLE_SKILL_CATEGORY.MAGIC_ATTACK:	SetSkillIconMiniImpl(trans, 2, dark); break;	// 攻撃(魔法)
			case eBATTLE_SKILL_CATEGORY.MAGIC_SUPPORT:	SetSkillIconMiniImpl(trans, 3, dark); break;	// 補助(魔法)
			case eBATTLE_SKILL_CATEGORY.PASSIVE:		SetSkillIconMiniImpl(trans, 4, dark); break;	// パッシブ
			case eBATTLE_SKILL_CATEGORY.GUARD:			SetSkillIconMiniImpl(trans, 5, dark); break;	// ガード
			case eBATTLE_SKILL_CATEGORY.CLASS:			SetSkillIconMiniImpl(trans, 6, dark); break;	// クラス
			}
		}
	}
	/// <summary>
	/// スキルのアイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="category"></param>
	/// <param name="dark"></param>
	public static void SetSkillIconMini(Transform trans, string path, eBATTLE_SKILL_CATEGORY category, bool dark = false)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSkillIconMini(trans, category, dark);
			}
			else
			{
				SetSkillIconMini(trans.FindChild(path), category, dark);
			}
		}
	}

	/// <summary>
	/// クラススキルのミニアイコン設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="dark"></param>
	public static void SetClassSkillIconMini(Transform trans, string path, bool dark = false)
	{
		SetSkillIconMini(trans, path, eBATTLE_SKILL_CATEGORY.CLASS, dark);
	}
	/// <summary>
	/// クラススキルのミニアイコン設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="dark"></param>
	public static void SetClassSkillIconMini(Transform trans, bool dark = false)
	{
		SetSkillIconMini(trans, eBATTLE_SKILL_CATEGORY.CLASS, dark);
	}
	#endregion スキルアイコン(Mini)

	#region ステータスアップ状態矢印アイコン
	#region 画像一覧
	public static readonly string[] SkillIconListRank = new string[]{ "yk_skill_rank_text_0"
																	, "yk_skill_rank_text_1"
																	, "yk_skill_rank_text_2"
																	, "yk_skill_rank_text_3"
																	, "yk_skill_rank_text_4"
																	};
	#endregion 画像一覧

	/// <summary>
	/// スキルのアイコン画像の読み込み
	/// </summary>
	/// <param name="loadPri"></param>
	public static void LoadSkillIconsRank(int loadPri)
	{
		for ( int i = SkillIconListRank.Length - 1; 0 <= i; --i )
		{
			SingletonMonoBehaviour<nguiSpriteMng>.instance.Load(SkillIconListRank[i], loadPri);
		}
	}

	/// <summary>
	/// スキルのアイコン画像の解放
	/// </summary>
	public static void UnloadSkillIconsRank()
	{
		for ( int i = SkillIconListRank.Length - 1; 0 <= i; --i )
		{
			SingletonMonoBehaviour<nguiSpriteMng>.instance.Unload(SkillIconListRank[i]);
		}
	}

	/// <summary>
	/// スキルのアイコン画像のロード確認
	/// </summary>
	/// <returns></returns>
	public static bool IsLoadedSkillIconsRank()
	{
		for ( int i = SkillIconListRank.Length - 1; 0 <= i; --i )
		{
			if ( !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(SkillIconListRank[i]) )
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// 矢印アイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="rank"></param>
	/// <param name="dark"></param>
	public static void SetSkillIconRank(Transform trans, int rank, bool dark = false)
	{
		if (trans != null)
		{
			if ( rank < 0 || SkillIconListRank.Length <= rank )
			{
				return;
			}

			SetSprite(trans, SkillIconListRank[rank]);
			SetSpriteColor(trans, dark ? Color.gray : Color.white);
		}
	}
	/// <summary>
	/// 矢印アイコンを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="rank"></param>
	/// <param name="dark"></param>
	public static void SetSkillIconRank(Transform trans, string path, int rank, bool dark = false)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSkillIconRank(trans, rank, dark);
			}
			else
			{
				SetSkillIconRank(trans.FindChild(path), rank, dark);
			}
		}
	}
	#endregion ステータスアップ状態矢印アイコン

	#region 関数
	/// <summary>
	/// スプライトのマテリアルを読み込む
	/// </summary>
	/// <param name="spriteName"></param>
	/// <param name="loadPri"></param>
	/// <param name="renderType"></param>
	/// <returns></returns>
	public static System.Collections.IEnumerator LoadSpriteMaterial(ReturnValue<Material> returnMat, string spriteName, int loadPri, EarthUIWidget.eRenderType renderType)
	{
		Material mat = null;
		SingletonMonoBehaviour<nguiSpriteMng>.instance.Load(spriteName, loadPri);

		if ( !SingletonMonoBehaviour<nguiSpriteMng>.instance.IsLoaded(spriteName) )
		{
			yield return SingletonMonoBehaviour<nguiSpriteMng>.instance.WaitForLoad(spriteName);
		}

		Sprite spr = SingletonMonoBehaviour<nguiSpriteMng>.instance.Get(spriteName);
		if ( spr != null )
		{
			mat = EarthUISprite.LoadMaterial(false, spr, renderType, null);
			if ( mat != null )
			{
				// テクスチャ
				SetSpriteUV(mat, spr, "_MainTex", "_MaskTex");
			}
		}
		returnMat.output = mat;
	}
	public static void SetSpriteUV(Material mat, Sprite spr, string main, string mask)
	{
		if ( mat != null && spr != null )
		{
			Rect uv = EarthUISprite.GetUVRect(spr, Vector4.zero);

			Vector2 s = uv.size;
			Vector2 t = uv.min;

			if ( !string.IsNullOrEmpty(main) )
			{
				mat.SetTextureScale(main , s);
				mat.SetTextureOffset(main , t);
			}
			if ( !string.IsNullOrEmpty(mask) )
			{
				mat.SetTextureScale(mask , s);
				mat.SetTextureOffset(mask, t);
			}
		}
	}
	#endregion 関数

	#region スプライト
	#region スプライトオブジェクトの作成
	/// <summary>
	/// スプライトを作成
	/// </summary>
	/// <param name="parent"></param>
	/// <param name="sprite"></param>
	/// <returns></returns>
	public static EarthUISprite CreateSpriteObject(GameObject parent, Sprite sprite = null)
	{
		return ( parent != null ) ? EarthUISprite.Create(parent, sprite) : null;
	}

	/// <summary>
	/// スプライトを作成
	/// </summary>
	/// <returns></returns>
	public static EarthUISprite CreateSpriteObject(string name, GameObject parent, Sprite sprite = null)
	{
		EarthUISprite spr = CreateSpriteObject(parent, sprite);

		if ( spr != null )
		{
			spr.name = name;
		}

		return spr;
	}
	#endregion スプライトオブジェクトの作成

	#region スプライト(デバッグなし、ウィジェット変更あり)
	/// <summary>
	/// スプライト取得
	/// </summary>
	/// <param name="spriteName"></param>
	/// <returns></returns>
	public static Sprite GetSprite(string spriteName)
	{
		return (string.IsNullOrEmpty(spriteName))? null : SingletonMonoBehaviour<nguiSpriteMng>.instance.Get(spriteName);
	}

	/// <summary>
	/// スプライトを設定する
	/// </summary>
	/// <param name="spriteUI"></param>
	/// <param name="sprite"></param>
	public static void SetSprite(EarthUISprite spriteUI, Sprite sprite, bool nullCheck = true)
	{
		if (spriteUI == null) { return; }

		if (spriteUI.spriteRenderer != null)
		{
			if ( nullCheck )
			{
				if ( sprite == null )
				{
					// 指定がなかったら、ダミーのスプライト画像を取得する
					sprite = SingletonMonoBehaviour<nguiSpriteMng>.instance.dummyIcon;
				}
			}

			// 別のスプライトが登録されてるかも
			if ( spriteUI.spriteRenderer.sprite != sprite )
			{
				spriteUI.spriteRenderer.sprite = sprite;
				if ( spriteUI.gameObject.activeInHierarchy )
				{
					spriteUI.LateUpdate();
					spriteUI.ForceUpdate();
				}
				else
				{
					spriteUI.spriteRenderer.sprite = sprite;
				}
			}
		}
	}
	/// <summary>
	/// スプライトを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="sprite"></param>
	public static void SetSprite(this Transform trans, Sprite sprite, bool nullCheck = true)
	{
		if (trans != null)
		{
			SetSprite(trans.GetComponent<EarthUISprite>(), sprite, nullCheck);
		}
	}
	/// <summary>
	/// スプライトを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="sprite"></param>
	public static void SetSprite(this Transform trans, string path, Sprite sprite, bool nullCheck = true)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSprite(trans, sprite, nullCheck);
			}
			else
			{
				SetSprite(trans.FindChild(path), sprite, nullCheck);
			}
		}
	}

	/// <summary>
	/// スプライトを設定する
	/// </summary>
	/// <param name="spriteUI"></param>
	/// <param name="spriteName"></param>
	public static void SetSprite(EarthUISprite spriteUI, string spriteName)
	{
		SingletonMonoBehaviour<nguiSpriteMng>.instance.SetSprite(spriteUI, spriteName);
	}
	/// <summary>
	/// スプライトを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="spriteName"></param>
	public static void SetSprite(this Transform trans, string spriteName)
	{
		SingletonMonoBehaviour<nguiSpriteMng>.instance.SetSprite(trans, spriteName);
	}
	/// <summary>
	/// スプライトを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="spriteName"></param>
	public static void SetSprite(this Transform trans, string path, string spriteName)
	{
		SingletonMonoBehaviour<nguiSpriteMng>.instance.SetSprite(trans, path, spriteName);
	}

	/// <summary>
	/// 装飾文字のスプライトを設定する
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="category">装飾文字のカテゴリー</param>
	/// <param name="id">装飾文字のID</param>
	public static void ChangeDecorationTextureName(Transform trans, string path, FontDecoration.CategoryFileName category, string id)
	{
		SetSprite(trans, path, FontDecoration.GetSpriteName(category, id));
	}

	/// <summary>
	/// スプライト名が異なる時のみスプライトを設定する
	/// </summary>
	/// <param name="spriteUI"></param>
	/// <param name="spriteName"></param>
	public static void SetSpriteNameCheck(EarthUISprite spriteUI, string spriteName)
	{
		if ( spriteUI == null || string.IsNullOrEmpty(spriteName) ) { return; }

		if ( spriteName.CompareTo(EarthUISprite.GetSpriteInfoName(spriteUI.sprite2D)) != 0 )
		{
			SetSprite(spriteUI, spriteName);
		}
	}
	/// <summary>
	/// スプライト名が異なる時のみスプライトを設定する
	/// </summary>
	/// <param name="spriteUI"></param>
	/// <param name="spriteName"></param>
	public static void SetSpriteNameCheck(Transform trans, string spriteName)
	{
		if ( trans == null || string.IsNullOrEmpty(spriteName) ) { return; }

		EarthUISprite sp = trans.GetComponent<EarthUISprite>();
		if ( sp == null ) { return; }

		if ( spriteName.CompareTo(EarthUISprite.GetSpriteInfoName(sp.sprite2D)) != 0 )
		{
			SetSprite(sp, spriteName);
		}
	}

	/// <summary>
	/// スプライトのダミーアイコンを設定する
	/// </summary>
	/// <param name="spriteUI"></param>
	public static void SetSpriteDummy(EarthUISprite spriteUI)
	{
		if ( spriteUI != null )
		{
			SetSprite(spriteUI, SingletonMonoBehaviour<nguiSpriteMng>.instance.dummyIcon, false);
		}
	}
	/// <summary>
	/// スプライトのダミーアイコンを設定する
	/// </summary>
	/// <param name="spriteUI"></param>
	public static void SetSpriteDummy(GameObject obj)
	{
		if ( obj != null)
		{
			SetSpriteDummy(obj.GetComponent<EarthUISprite>());
		}
	}
	/// <summary>
	/// スプライトのダミーアイコンを設定する
	/// </summary>
	/// <param name="spriteUI"></param>
	public static void SetSpriteDummy(Transform trans)
	{
		if ( trans != null)
		{
			SetSpriteDummy(trans.gameObject);
		}
	}
	/// <summary>
	/// スプライトのダミーアイコンを設定する
	/// </summary>
	/// <param name="spriteUI"></param>
	public static void SetSpriteDummy(Transform trans, string path)
	{
		if ( trans != null)
		{
			if ( string.IsNullOrEmpty(path) )
			{
				SetSpriteDummy(trans);
			}
			else
			{
				SetSpriteDummy(trans.FindChild(path));
			}
		}
	}
	#endregion スプライト(デバッグなし、ウィジェット変更あり)

	#region カラー
	/// <summary>
	/// スプライトの色を変更
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="color"></param>
	public static void SetSpriteColor(EarthUISprite sprite, Color color)
	{
		if (sprite != null)
		{
			sprite.color = color;
		}
	}
	/// <summary>
	/// スプライトの色を変更
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="color"></param>
	public static void SetSpriteColor(Transform trans, Color color)
	{
		if (trans != null)
		{
			SetSpriteColor(trans.GetComponent<EarthUISprite>(), color);
		}
	}
	/// <summary>
	/// スプライトの色を変更
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="color"></param>
	public static void SetSpriteColor(Transform trans, string path, Color color)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSpriteColor(trans, color);
			}
			else
			{
				SetSpriteColor(trans.FindChild(path), color);
			}
		}
	}

	/// <summary>
	/// スプライトの色を変更
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="color"></param>
	public static void SetSpriteColor(EarthUISprite sprite, nguiColor color)
	{
		if (color != null)
		{
			SetSpriteColor(sprite, color.color);
		}
	}
	/// <summary>
	/// スプライトの色を変更
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="color"></param>
	public static void SetSpriteColor(Transform trans, nguiColor color)
	{
		if (color != null)
		{
			SetSpriteColor(trans, color.color);
		}
	}
	/// <summary>
	/// スプライトの色を変更
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="color"></param>
	public static void SetSpriteColor(Transform trans, string path, nguiColor color)
	{
		if (color != null)
		{
			SetSpriteColor(trans, path, color.color);
		}
	}
	#endregion カラー

	#region サイズ
	/// <summary>
	/// スプライトのサイズを変更
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void SetSpriteSize(EarthUISprite sprite, int width, int height)
	{
		if (sprite != null)
		{
			sprite.SetDimensions(width, height);
		}
	}
	/// <summary>
	/// スプライトのサイズを変更
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void SetSpriteSize(Transform trans, int width, int height)
	{
		if (trans != null)
		{
			SetSpriteSize(trans.GetComponent<EarthUISprite>(), width, height);
		}
	}
	/// <summary>
	/// スプライトのサイズを変更
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void SetSpriteSize(Transform trans, string path, int width, int height)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSpriteSize(trans, width, height);
			}
			else
			{
				SetSpriteSize(trans.FindChild(path), width, height);
			}
		}
	}
	/// <summary>
	/// スプライトのサイズを変更
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void SetSpriteSize(GameObject obj, int width, int height)
	{
		if (obj != null)
		{
			SetSpriteSize(obj.GetComponent<EarthUISprite>(), width, height);
		}
	}

	/// <summary>
	/// スプライトのサイズを規定のサイズにする
	/// </summary>
	/// <param name="sprite"></param>
	public static void SetSpriteSizeOriginal(EarthUISprite sprite)
	{
		if (sprite != null)
		{
			sprite.MakePixelPerfect();
		}
	}
	/// <summary>
	/// スプライトのサイズを規定のサイズにする
	/// </summary>
	/// <param name="sprite"></param>
	public static void SetSpriteSizeOriginal(Transform trans)
	{
		if (trans != null)
		{
			SetSpriteSizeOriginal(trans.GetComponent<EarthUISprite>());
		}
	}
	/// <summary>
	/// スプライトのサイズを規定のサイズにする
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	public static void SetSpriteSizeOriginal(Transform trans, string path)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSpriteSizeOriginal(trans);
			}
			else
			{
				SetSpriteSizeOriginal(trans.FindChild(path));
			}
		}
	}
	/// <summary>
	/// スプライトのサイズを規定のサイズにする
	/// </summary>
	/// <param name="obj"></param>
	public static void SetSpriteSizeOriginal(GameObject obj)
	{
		if (obj != null)
		{
			SetSpriteSizeOriginal(obj.GetComponent<EarthUISprite>());
		}
	}

	/// <summary>
	/// スプライトのサイズを変更
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void SetSpriteWidth(EarthUISprite sprite, int width)
	{
		if (sprite != null)
		{
			sprite.SetDimensions(width, sprite.height);
		}
	}
	/// <summary>
	/// スプライトのサイズを変更
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void SetSpriteWidth(Transform trans, int width)
	{
		if (trans != null)
		{
			SetSpriteWidth(trans.GetComponent<EarthUISprite>(), width);
		}
	}
	/// <summary>
	/// スプライトのサイズを変更
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="width"></param>
	/// <param name="height"></param>
	public static void SetSpriteWidth(Transform trans, string path, int width)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSpriteWidth(trans, width);
			}
			else
			{
				SetSpriteWidth(trans.FindChild(path), width);
			}
		}
	}
	/// <summary>
	/// スプライトのサイズを変更
	/// </summary>
	/// <param name="sprite"></param>
	/// <param name="height"></param>
	public static void SetSpriteHeight(EarthUISprite sprite, int height)
	{
		if (sprite != null)
		{
			sprite.SetDimensions(sprite.width, height);
		}
	}
	/// <summary>
	/// スプライトのサイズを変更
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="height"></param>
	public static void SetSpriteHeight(Transform trans, int height)
	{
		if (trans != null)
		{
			SetSpriteHeight(trans.GetComponent<EarthUISprite>(), height);
		}
	}
	/// <summary>
	/// スプライトのサイズを変更
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="height"></param>
	public static void SetSpriteHeight(Transform trans, string path, int height)
	{
		if (trans != null)
		{
			if (string.IsNullOrEmpty(path))
			{
				SetSpriteHeight(trans, height);
			}
			else
			{
				SetSpriteHeight(trans.FindChild(path), height);
			}
		}
	}
	#endregion サイズ
	#endregion スプライト

	#region スプライト操作系[注]EarthUISpriteInfoMngが必要
	/// <summary>
	/// スプライトの有無確認
	/// </summary>
	/// <param name="spriteName"></param>
	/// <returns></returns>
	public static bool ExistsSprite(string spriteName)
	{
		return ( string.IsNullOrEmpty(spriteName) ) ? false : ( !EarthUISingleton<EarthUISpriteInfoMng>.isInstance ) ? false : ( EarthUISingleton<EarthUISpriteInfoMng>.instance.GetInfo(spriteName) != null );
	}
	#endregion スプライト操作系

	#region タッチ

	/// <summary>
	/// 指のタッチ処理を確認
	/// </summary>
	/// <returns></returns>
	private static UICamera.MouseOrTouch GetTouchInfo()
	{
		return UICamera.GetTouch(1);
	}
	/// <summary>
	/// タッチ状態の確認
	/// 他のオブジェクトでタッチしていても状態は発火する
	/// </summary>
	/// <returns></returns>
	public static bool IsTouchNow(bool checkHit)
	{
		UICamera.MouseOrTouch t = GetTouchInfo();
		if ( t == null ) { return false; }

		if ( !t.pressStarted ) { return false; }

		return checkHit ? t.isOverUI : true;
	}

	/// <summary>
	/// タッチ状態の位置座標を取得
	/// </summary>
	/// <param name="pos"></param>
	/// <returns></returns>
	public static bool GetTouchPos(ref Vector2 pos)
	{
		if ( IsTouchNow(false) )
		{
			UICamera.MouseOrTouch t = GetTouchInfo();
			if ( t != null )
			{
				pos.Set(t.pos.x, t.pos.y);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// タッチ状態のオブジェクトを取得
	/// </summary>
	/// <param name="obj"></param>
	/// <returns></returns>
	public static bool GetTouchObject(ref GameObject obj)
	{
		if ( IsTouchNow(true) )
		{
			UICamera.MouseOrTouch t = GetTouchInfo();
			if ( t != null )
			{
				obj = t.pressed;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// ロングタップ検証処理の切り替え
	/// </summary>
	/// <param name="button"></param>
	/// <param name="valid"></param>
	public static void SetLongPressCheck(EarthUIButton button, bool valid)
	{
		if ( button == null ) { return; }
		button.longPressCheckValidation = valid;
	}

	/// <summary>
	/// ロングタップ検証処理の切り替え
	/// </summary>
	/// <param name="obj"></param>
	/// <param name="valid"></param>
	public static void SetLongPressCheck(GameObject obj, bool valid)
	{
		if ( obj == null ) { return; }
		SetLongPressCheck(obj.GetComponent<EarthUIButton>(), valid);
	}
	/// <summary>
	/// ロングタップ検証処理の切り替え
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="valid"></param>
	public static void SetLongPressCheck(Transform trans, bool valid)
	{
		if ( trans == null ) { return; }
		SetLongPressCheck(trans.GetComponent<EarthUIButton>(), valid);
	}
	/// <summary>
	/// ロングタップ検証処理の切り替え
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="valid"></param>
	public static void SetLongPressCheck(Transform trans, string path, bool valid)
	{
		if ( trans == null ) { return; }
		if ( string.IsNullOrEmpty(path) )
		{
			SetLongPressCheck(trans, valid);
		}
		else
		{
			SetLongPressCheck(trans.FindChild(path), valid);
		}
	}
	#endregion タッチ

	#region UI関連

	#region コライダー
	/// <summary>
	/// コライダーを追加し、当たり判定のサイズを合わせる
	/// </summary>
	/// <param name="trans"></param>
	public static void AddColliderAndFit(Transform trans)
	{
		if (trans != null)
		{
			UIWidget w = trans.GetComponent<UIWidget>();
			if (w != null && trans.GetComponent<BoxCollider>() == null)
			{
				trans.gameObject.AddComponent<BoxCollider>();
				w.ResizeCollider();
			}
		}
	}
	/// <summary>
	/// コライダーを追加し、当たり判定のサイズを合わせる
	/// </summary>
	/// <param name="trans"></param>
	public static void AddColliderAndFit(Transform trans, string path)
	{
		if (trans != null)
		{
			AddColliderAndFit(trans.FindChild(path));
		}
	}
	#endregion: コライダー

	#region ウィジェットアルファ調整
	/// <summary>
	/// ウィジェットのアルファの設定
	/// </summary>
	/// <param name="widget"></param>
	/// <param name="alpha"></param>
	public static void SetWidgetAlpha(UIWidget widget, float alpha)
	{
		if ( widget == null ) { return; }
		widget.alpha = alpha;
	}
	/// <summary>
	/// ウィジェットのアルファの設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="alpha"></param>
	public static void SetWidgetAlpha(Transform trans, string path, float alpha)
	{
		SetWidgetAlpha(uiUtil.FindComponent<UIWidget>(trans, path), alpha);
	}
	/// <summary>
	/// ウィジェットのアルファの設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="alpha"></param>
	public static void SetSidgetAlpha(Transform trans, float alpha)
	{
		SetWidgetAlpha(trans, (string)null, alpha);
	}
	#endregion ウィジェットアルファ調整

	#region ウィジェットDimensions
	/// <summary>
	/// ウィジェットのDimensionsの設定
	/// </summary>
	/// <param name="widget"></param>
	/// <param name="alpha"></param>
	public static void SetWidgetDimensions(UIWidget widget, int w, int h)
	{
		if ( widget == null ) { return; }
		widget.SetDimensions(w, h);
	}
	/// <summary>
	/// ウィジェットのDimensionsの設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="alpha"></param>
	public static void SetWidgetDimensions(Transform trans, string path, int w, int h)
	{
		SetWidgetDimensions(uiUtil.FindComponent<UIWidget>(trans, path), w, h);
	}
	/// <summary>
	/// ウィジェットのDimensionsの設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="alpha"></param>
	public static void SetWidgetDimensions(Transform trans, int w, int h)
	{
		SetWidgetDimensions(trans, (string)null, w, h);
	}
	#endregion ウィジェットDimensions

	#region ウィジェットDimensions参照取得
	/// <summary>
	/// ウィジェットのDimensionsの設定
	/// </summary>
	/// <param name="widget"></param>
	/// <param name="alpha"></param>
	public static Earth.Primitive.Point GetWidgetDimensions(EarthUIWidget widget)
	{
		if ( widget == null ) { return new Earth.Primitive.Point(0, 0); }
		return new Earth.Primitive.Point(widget.width, widget.height);
	}
	/// <summary>
	/// ウィジェットのDimensionsの設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="path"></param>
	/// <param name="alpha"></param>
	public static Earth.Primitive.Point GetWidgetDimensions(Transform trans)
	{
		if ( trans == null ) { return new Earth.Primitive.Point(0, 0); }
		return GetWidgetDimensions(trans.GetComponent<EarthUIWidget>());
	}
	/// <summary>
	/// ウィジェットのDimensionsの設定
	/// </summary>
	/// <param name="trans"></param>
	/// <param name="alpha"></param>
	public static Earth.Primitive.Point GetWidgetDimensions(Transform trans, string path)
	{
		if ( trans == null ) { return new Earth.Primitive.Point(0, 0); }
		if ( string.IsNullOrEmpty(path) )
		{
			return GetWidgetDimensions(trans.GetComponent<EarthUIWidget>());
		}
		return GetWidgetDimensions(trans.FindChild(path));
	}
	#endregion ウィジェットDimensions参照取得

	#region コライダー付きウィジェット
	/// <summary>
	/// コライダー付きのウィジェットを作成する
	/// </summary>
	/// <param name="w"></param>
	/// <param name="h"></param>
	/// <param name="name"></param>
	/// <returns></returns>
	public static EarthUIWidget CreateColliderWidget(int w, int h, string name = null)
	{
		if ( string.IsNullOrEmpty(name) )
		{
			name = "_colliderWidget";
		}
		GameObject go = new GameObject(name, typeof(EarthUIWidget), typeof(BoxCollider));
		EarthUIWidget widget = go.GetComponent<EarthUIWidget>();
		widget.SetDimensions(w, h);
		widget.ResizeCollider();
		return widget;
	}
	#endregion コライダー付きウィジェット

	#endregion UI関連
}
