using UnityEngine;
using System.Collections;

/// <summary>
/// チュートリアル：ポイント表示シーン基底クラス
/// </summary>
public abstract class euiTutorialPointBase : euiScene
{
	/// <summary>
	/// Load リソース基底
	/// </summary>
	protected nguiObject m_obj = null;
	/// <summary>
	/// 表示更新コルーチン
	/// </summary>
	private IEnumerator m_update = null;

	/// <summary>
	/// Derived classes supply the prefab name, one-time setup after load, per-display reset, and
	/// the per-frame placement; UpdatePoint may adjust pos in place.
	/// </summary>
	protected abstract string PrefabName { get; }
	protected abstract void Init();
	protected abstract void InitPoint();
	protected abstract void UpdatePoint( ref Vector3 pos );


	/// <summary>
	/// MAINコルーチン
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		// isInit stays false until Init has run, so every DispPointCoroutine waits on it before
		// touching the loaded object.
		isInit = false;

		// メインデータロード
		Load();
		while( IsLoaded() == false ){ yield return null; }

		Init();

		isInit = true;
	}


	/// <summary>
	/// 終了
	/// </summary>
	protected override void FinalizeScene()
	{
		// The follow coroutine is stopped before the resource is unloaded so it never runs against
		// a released object.
		StopUpdate();
		// リソースのUNLOAD
		Unload();
	}


	#region Obj

	/// <summary>
	/// リソースロード
	/// </summary>
	public void Load()
	{
		// Calling Load twice keeps the first request rather than loading the prefab again.
		if ( m_obj == null )
		{	// リソースロード
			m_obj = LoadObject ( PrefabName );
		}
	}


	/// <summary>
	/// リソース削除
	/// </summary>
	public void Unload()
	{
		if( m_obj != null )
		{
			m_obj.Unload();
			m_obj = null;
		}
	}

	/// <summary>
	/// ロード完了を判定
	/// </summary>
	/// <returns><c>true</c>, if loaded was ised, <c>false</c> otherwise.</returns>
	public bool IsLoaded()
	{
		// With nothing requested this reports loaded, so SceneMain does not wait forever when Load
		// produced no object.
		if( m_obj != null )
		{
			if (m_obj.isLoaded == false) return false;
		}
		return true;
	}

	/// <summary>
	/// 指定表示スイッチ
	/// </summary>
	/// <param name="visible">表示する場合<c>true</c></param>
	protected override void SetVisible( bool visible )
	{
		if( m_visible != visible )
		{
			m_visible = visible;
			UpdateVisible();
		}
	}

	/// <summary>
	/// 表示更新
	/// </summary>
	protected void UpdateVisible()
	{
		// Hiding also ends the follow coroutine, so a later show stays inactive until a DispPoint
		// call starts a new one.
		if( m_visible == false )
		{
			StopUpdate();
		}

		// The marker is active only while visible and a follow coroutine is running.
		uiUtil.SetActive( m_obj, ( m_visible && IsUpdate() ) );
	}

	/// <summary>
	/// 描画が実行されているか
	/// </summary>
	/// <returns><c>true</c>is Display,<c>false</c>is not Display.</returns>
	public override bool IsActive()
	{
		return uiUtil.IsActive( m_obj );
	}

	/// <summary>
	/// 表示開始
	/// </summary>
	/// <param name="update">Update.</param>
	protected void StartUpdate( IEnumerator update )
	{
		// Only one follow coroutine exists at a time; starting a new target replaces the old one.
		StopUpdate();

		m_update = update;
		CoroutineMng.Start( m_update );
	}

	/// <summary>
	/// 表示終了
	/// </summary>
	protected void StopUpdate()
	{
		if( m_update != null )
		{
			CoroutineMng.Stop( m_update );
			m_update = null;
		}
	}

	/// <summary>
	/// 表示更新が行われているか
	/// </summary>
	/// <returns><c>true</c>is Display Update,<c>false</c>is not Display Update.</returns>
	public bool IsUpdate()
	{
		return ( m_update != null );
	}

	#endregion


	#region ポイント表示

	/// <summary>
	/// ポイント描画指示
	/// </summary>
	/// <param name="pos">位置情報</param>
	public void DispPoint( Vector3 pos )
	{
		// m_visible is set directly instead of through SetVisible, so UpdateVisible is not run and
		// the old coroutine is not stopped here.
		m_visible = true;

		InitPoint();

		StartUpdate( DispPointCoroutine( pos ) );
	}

	/// <summary>
	/// ポイント描画コルーチン
	/// </summary>
	/// <param name="pos">位置情報</param>
	private IEnumerator DispPointCoroutine( Vector3 pos )
	{
		while( isInit == false )
		{
			yield return null;
		}

		if( m_obj != null && m_obj.transform != null )
		{
			while( true )
			{
				// The loaded object can be unloaded while this runs; the loop ends and hides the
				// marker instead of touching it.
				if( m_obj == null ) { break; }
				if( m_obj.transform == null ){ break; }

				UpdatePoint( ref pos );


				yield return null;
			}
		}

		// Reached only when the object is gone, since the loop above never ends otherwise.
		DispOff();
	}



	/// <summary>
	/// ポイント描画指示（オブジェクトトランスフォーム単体指示）
	/// </summary>
	/// <param name="obj">追従対象オブジェクト</param>
	/// <param name="ui">If set to <c>true</c> UI.UI画面の場合TRUE、地図などワールド座標での場合FALSE</param>
	/// <param name="fitOnce">チュートリアル側で都度位置更新する場合はfalse、一度だけの場合はtrue</param>
	public void DispPoint( GameObject obj, bool ui, bool fitOnce  )
	{
		m_visible = true;

		InitPoint();

		if (obj != null) DispPoint( obj.transform, ui, fitOnce );

	}



	/// <summary>
	/// ポイント描画指示（オブジェクトトランスフォーム単体指示）
	/// </summary>
	/// <param name="trans">追従対象オブジェクトのトランスフォームパラメータ</param>
	/// <param name="ui">If set to <c>true</c> UI.UI画面の場合TRUE、地図などワールド座標での場合FALSE</param>
	/// <param name="fitOnce">チュートリアル側で都度位置更新する場合はfalse、一度だけの場合はtrue</param>
	public void DispPoint( Transform trans, bool ui, bool fitOnce )
	{
		m_visible = true;
		InitPoint();

		if (trans != null)
		{
			Vector3 pos = new Vector3();

			if(fitOnce )
			{
				// fitOnce takes one position now and then keeps showing it at that fixed spot.
				pos = ui ? uiUtil.GetScreenPos( trans ) : nguiMng.instance.PositionW2U( trans.position );
				DispPoint( pos );
			}
			else
			{
				StartUpdate( DispPointCoroutine( trans, ui ) );
			}
		}
	}

	/// <summary>
	/// ポイント描画指示（オブジェクトトランスフォーム単体指示）
	/// </summary>
	/// <param name="trans">追従対象オブジェクトのトランスフォームパラメータ</param>
	/// <param name="ui">If set to <c>true</c> UI.UI画面の場合TRUE、地図などワールド座標での場合FALSE</param>
	/// <param name="fitOnce">チュートリアル側で都度位置更新する場合はfalse、一度だけの場合はtrue</param>
	/// <param name="camera">カメラ指定</param>
	public void DispPoint(Transform trans, bool ui, bool fitOnce, Camera camera )
	{
		m_visible = true;
		InitPoint();

		if (trans != null)
		{
			Vector3 pos = new Vector3();

			if(fitOnce )
			{
				pos = ui ? uiUtil.GetScreenPos( trans ) : nguiMng.instance.PositionW2U( trans.position, camera  );
				DispPoint( pos );
			}
			else
			{
				StartUpdate( DispPointCoroutine( trans, ui, camera ) );
			}
		}
	}

	/// <summary>
	/// ポイント描画コルーチン（オブジェクトトランスフォーム単体）
	/// </summary>
	/// <param name="trans">追従対象オブジェクトのトランスフォームパラメータ</param>
	/// <param name="ui">If set to <c>true</c> UI.UI画面の場合TRUE、地図などワールド座標での場合FALSE</param>
	/// <param name="camera">カメラ指定、nullの場合指定なし</param>
	private IEnumerator DispPointCoroutine( Transform trans, bool ui , Camera camera = null)
	{
		while( isInit == false )
		{
			yield return null;
		}

		// The sprite is read once; its alpha tells whether the followed UI element is fully
		// visible.
		EarthUISprite spr = null;
		if( ui == true )
		{
			if ( trans != null )
			{
				spr = trans.GetComponent <EarthUISprite>();
			}
		}

		float alpha = 1f;

		while ( trans != null )
		{
			if( m_obj == null ) { break; }
			if( m_obj.transform == null ){ break; }

			Vector3 pos;
			if( ui == false )
			{
				if( camera != null )
				{
					pos = nguiMng.instance.PositionW2U( trans.position, camera );
				}
				else
				{
					pos = nguiMng.instance.PositionW2U( trans.position );
				}
			}
			else
			{
				pos = spr == null ? uiUtil.GetScreenPos( trans ) : uiUtil.GetPointPos( spr, uiUtil.Point.Center );
				// A sprite without a draw call counts as alpha 0, so the marker hides until it is
				// drawn.
				alpha = spr == null ? 1f : spr.drawCall != null ? spr.finalAlpha : 0;
			}

			// Only a fully opaque target shows the marker; any fading value, such as 0.5, hides it
			// for that frame.
			if( alpha == 1f )
			{
				UpdatePoint( ref pos );
			}
			else
			{
				uiUtil.SetActive( m_obj, false );
			}

			yield return null;
		}

		DispOff();
	}

	/// <summary>
	/// ポイント描画指示（objビルトインデータ単体指示）
	/// </summary>
	/// <param name="map">追従対象objビルトインデータ、UI画面の場合nullの場合があるので、位置情報取得不可の場合非表示</param>
	/// <param name="fitOnce">チュートリアル側で都度位置を更新する場合はfalse、一度だけの場合はtrue</param>
	public void DispPoint( objMap map, bool fitOnce )
	{
		m_visible = true;

		InitPoint();

		if (map != null)
		{

			if(fitOnce )
			{
				Vector3 pos = nguiMng.instance.PositionW2U( EarthUtil.NWH2XYZ(map.pos) );
				DispPoint( pos );
			}
			else
			{
				StartUpdate( DispPointCoroutine( map ) );
			}
		}
	}

	/// <summary>
	/// ポイント描画コルーチン
	/// </summary>
	/// <param name="map">追従対象objビルトインデータ、UI画面の場合nullの場合があるので、位置情報取得不可の場合非表示</param>
	private IEnumerator DispPointCoroutine( objMap map )
	{
		while( isInit == false )
		{
			yield return null;
		}

		objUnit unit = null;
		euiMapObj label = null;

		while ( map != null )
		{
			if( m_obj == null ) { break; }
			if( m_obj.transform == null ){ break; }

			// The unit is looked up by id every frame because it may appear or vanish while the
			// map loads or scrolls.
			unit = objMng.instance.GetUnit(map.id);
			label = unit == null ? null : unit.GetLabel();


			bool disp = false;
			Vector3 pos;

			// A unit with a label is tracked by its on-screen label; one without is placed from
			// its map position.
			if ( label != null)
			{	// UI
				disp = label.IsDisp();
				if (disp == true)
				{
					pos = uiUtil.GetScreenPos( label.trans );
					UpdatePoint( ref pos );
				}
			}
			else if( unit != null )
			{	// 地図
				disp = unit.isDraw;
				if (disp == true)
				{
					pos = nguiMng.instance.PositionW2U( EarthUtil.NWH2XYZ(map.pos) );
					UpdatePoint( ref pos );
				}
			}

			// The marker is hidden when the unit is missing or not drawn, and shown again once
			// UpdatePoint runs.
			if( !disp )
			{
				uiUtil.SetActive( m_obj, false );
			}

			yield return null;
		}

		DispOff();
	}

	#endregion
}
