using UnityEngine;
using Earth.Battle;
using Earth.BattleUI;

namespace Earth.BattleUI.EnemyStatus
{
	/// <summary>
	/// ターゲット UI の位置情報を更新するコンポーネント
	/// </summary>
	public class EnemyStatusViewPositionUpdater : MonoBehaviour
	{
		/// <summary>
		/// ターゲット UI の追従先 transfrom
		/// </summary>
		[System.NonSerialized] public Transform followTrans;

		/// <summary>
		/// ターゲット UI の transfrom
		/// </summary>
		private Transform viewTrans;

		/// <summary>
		/// ターゲット UI の window widget
		/// </summary>
		private EarthUIWidget windowWidget;

		/// <summary>
		/// バトルカメラ
		/// </summary>
		private Camera partyCamera;

		/// <summary>
		/// ターゲット UI の表示位置の調整値
		/// </summary>
		[System.NonSerialized] public Vector3 offset       = Vector3.zero;

		/// <summary>
		/// ターゲットの存在チェックを行うかどうか
		/// </summary>
		[System.NonSerialized] public bool    checkValidFollow = true;

		/// <summary>
		/// 表示エリアとして指定された矩形範囲
		/// </summary>
		private Bounds                        bounds     = new Bounds();

		/// <summary>
		/// 起動イベント
		/// </summary>
		void Start()
		{
			// Start runs after Initialize only if Initialize was called in the same frame as
			// AddComponent; otherwise the missing camera, widget or transforms fail the check and
			// the component removes itself.
			if(CheckValid() == false)
			{
				DestroyOwn();
			}
		}

		/// <summary>
		/// ターゲットUIの情報を初期化
		/// </summary>
		/// <param name="partyNum">ターゲットUIの指すパーティ番号</param>
		/// <param name="followTrans">ターゲットUIの追従先transfrom</param>
		/// <param name="viewTrans">ターゲットUIの配置transfrom</param>
		/// <param name="windowWidget">ターゲットUIのwindow widget</param>
		/// <param name="offset">ターゲットUIの表示位置の調整値</param>
		/// <param name="bounds">表示エリアとして指定された矩形範囲</param>
		public void Initialize(int partyNum, Transform followTrans, Transform viewTrans, EarthUIWidget windowWidget, Vector3 offset = default(Vector3), Bounds bounds = default(Bounds))
		{
			// An unknown party number leaves partyCamera null, which makes CheckValid fail on the
			// next Update and destroys this component.
			SubParty sp = SubPartyMng.instance.Get(partyNum);
			if(sp != null)
			{
				partyCamera = sp.GetCamera();
			}
			this.followTrans = followTrans;
			this.viewTrans = viewTrans;
			this.windowWidget = windowWidget;
			this.offset = offset;
			this.bounds = bounds;
			this.enabled = true;
		}

		/// <summary>
		/// 更新イベント
		/// </summary>
		void Update()
		{
			if(this.enabled == false)
			{
				return;
			}
			// CheckValid runs before NullCheck, so a vanished follow target destroys the component
			// only while checkValidFollow is true; when it is false, NullCheck just skips the
			// frame and the component stays alive.
			if(CheckValid() == false)
			{
				DestroyOwn();
				return;
			}
			if(NullCheck() == false)
			{
				return;
			}

			viewTrans.localPosition = battlePosToScreenPos(followTrans.position) + this.offset;
		}

		/// <summary>
		/// バトルの座標をスクリーン座標へ変換
		/// </summary>
		/// <param name="pos">バトルの座標</param>
		/// <returns>変換後のスクリーン座標</returns>
		private Vector3 battlePosToScreenPos(Vector3 pos)
		{
			// ビューポート座標（0.0~1.0の正規化された座標）に変換し
			// ウインドウの大きさに合わせて位置調整
			float w = windowWidget.width;
			float h = windowWidget.height;
			// Viewport x and y run from 0 to 1. With a widget 200 wide and 100 high, viewport
			// (0.5, 1.0) gives (0, 0): horizontally centred, vertically anchored to the widget's
			// top edge.
			pos = partyCamera.WorldToViewportPoint(pos);
			// Subtracting half the width centres x on the widget. Subtracting the full height
			// makes y run from -h at the bottom to 0 at the top.
			pos.x = pos.x * w - (w / 2);
			pos.y = pos.y * h - h;

			// ローカル座標に変換
			pos = uiUtil.LocalPosToScreenPos(pos, windowWidget.transform);
			return pos;
		}

		/// <summary>
		/// ターゲットUIの情報のnullチェック
		/// </summary>
		/// <returns>true:問題なし false:Nullあり</returns>
		private bool NullCheck()
		{
			// 追従先
			if(followTrans == null)
			{
				return false;
			}
			// バトルカメラ
			if(partyCamera == null)
			{
				return false;
			}
			// ウインドウ
			if(windowWidget == null)
			{
				return false;
			}
			// 表示位置
			if(viewTrans == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// ターゲットUIの情報の存在チェック
		/// </summary>
		/// <returns>true:問題なし false:指定のターゲットが存在しない</returns>
		private bool CheckValid()
		{
			bool ret = true;

			// バトルカメラ
			if(partyCamera == null)
			{
				ret = false;
			}
			// 追従先
			if(checkValidFollow && followTrans == null)
			{
				ret = false;
			}
			// ウインドウ
			if(windowWidget == null)
			{
				ret = false;
			}
			// 表示位置
			if(viewTrans == null)
			{
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// ターゲットUIを削除
		/// </summary>
		private void DestroyOwn()
		{
			Destroy(this);
		}

		/// <summary>
		/// ターゲットUIの座標調整
		/// </summary>
		public void UpdateOffset()
		{
			// A default Bounds has zero center and size, so no display area was given and the
			// offset is left as it is.
			if(bounds != default(Bounds))
			{
				// The offset is taken in here so that the crop measures the position as shown.
				viewTrans.localPosition = battlePosToScreenPos(followTrans.position) + this.offset;

				Vector3 cropPos = viewTrans.localPosition;
				// CalcCropScreenPos moves cropPos inside the area sized by bounds.size times the
				// UI screen scale. The amount it moved is added to the offset, so a repeated call
				// on a view already inside adds nothing.
				Earth.Battle.WindowRect.CalcCropScreenPos(ref cropPos, bounds.size * uiUtil.screenScale);
				this.offset += cropPos - viewTrans.localPosition;

				// This reapplies the position with the adjusted offset so that the view moves this
				// frame instead of waiting for the next Update.
				viewTrans.localPosition = battlePosToScreenPos(followTrans.position) + this.offset;
			}
		}

		/// <summary>
		/// Update returns early while the component is disabled, so the view holds its last
		/// position and is not destroyed even if its target goes away.
		/// </summary>
		public void EnemyStatusViewUpdaterSetDisable()
		{
			this.enabled = false;
		}

	}

}
