/*
 * Manages up to five dropped treasure boxes, each with a model, a shadow, an optional appear
 * effect and a landing sound. Every per-slot array is indexed by the same slot number, and
 * uiList[i] is paired with box i. Init must run first because it creates the arrays. SetBox then
 * fills one slot per call, LoadUI and LoadEffect attach the item ids, and IsLoaded and IsLoadedUI
 * are polled. InitBox, PlayDropBox and PlayMoveBox stage each slot, PlayLandSE is polled until it
 * returns false, and Clear releases everything.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SubDropBox
{
	/// <summary>
	/// Sizes every per-slot array; slots beyond the five offsets set in Init would get a zero
	/// offset.
	/// </summary>
	public const int dropMax = 5;		//! 落とせるBOXの数
	/// <summary>
	/// Count of boxes SetBox has created, which is also the next free slot; PlayLandSE walks only
	/// this many slots.
	/// </summary>
	public int dropNum = 0;				//! 今落としている数

	public SubModel[] m_dropBox;
	/// <summary>
	/// Offsets added to a base position, one per slot, so several boxes spread out instead of
	/// overlapping.
	/// </summary>
	public Vector3[] dropPosList = new Vector3[dropMax];	// ドロップ位置
	private GameObject[] m_shadow;

	/// <summary>
	/// Holds the caller's list itself, so the RemoveAll in LoadUI changes the caller's list too.
	/// </summary>
	private List<string> uiList;		// ドロップ中のUI配列
	private string[] effectId;		// ドロップ中のエフェクト配列
	/// <summary>
	/// 0 not dropped, 1 falling countdown, 2 landing, 3 post-sound wait, 4 finished.
	/// </summary>
	private int[] seState;				//! SE再生状態
	private float[] waitSe;				//! SE再生用待機カウンタ
	public float delay = 0.3f;

	//===============================================================================
	//! 初期化
	//===============================================================================
	public void Init()	
	{
		//! 落とす位置を定義しておく
		dropPosList[0] = new Vector3( 0f, 0f, -2.0f );
		dropPosList[1] = new Vector3( 1.8f, 0f, 0.5f );
		dropPosList[2] = new Vector3( -1.8f, 0f, 0.5f );
		dropPosList[3] = new Vector3( 3.2f, 0f, 3.0f );
		dropPosList[4] = new Vector3( -3.2f, 0f, 3.0f );
		//! 複数個あるので箱も配列化してやる
		m_dropBox = new SubModel[dropMax];
		m_shadow = new GameObject[dropMax];
		dropNum = 0;

		// Entries stay null until LoadEffect fills them; a null entry means no appear effect or
		// rare sound.
		effectId = new string[dropMax];
		seState = new int[dropMax];
		waitSe = new float[dropMax];
	}

	//===============================================================================
	//! 後処理
	//===============================================================================
	public void Clear()
	{
		// Shadows are destroyed outright, while boxes get Clear then Unload; dropNum returns to 0
		// so the next SetBox starts at slot 0.
		for( int i = 0; i < dropMax; ++i )
		{
			if( m_shadow[i] != null )
			{
				UnityEngine.Object.Destroy( m_shadow[i] );
				m_shadow[i] = null;
			}
		}
		for( int i = 0; i < dropMax; ++i )
		{
			if( m_dropBox[i] != null )
			{
				m_dropBox[i].Clear();
				m_dropBox[i].Unload();
				m_dropBox[i] = null;
			}
		}
		dropNum = 0;
	}

	//========================================================
	//! 箱のデータをセットしてやる
	//! @param	id	箱のID
	//========================================================
	public void SetBox( string id )
	{
		// An empty id creates nothing and leaves dropNum unchanged.
		if( string.IsNullOrEmpty( id ) == true ) { return; }
		// The slot is captured before dropNum advances so the shadow below uses the same slot. At
		// most dropMax calls may follow each Init or Clear, because iNum indexes the arrays
		// unchecked.
		int iNum = dropNum;
		string filename,path;
		if( SubScene.GetFileInfo( id, out filename, out path ) == true )
		{
			m_dropBox[iNum] = new SubModel( SubModel.eType.TreasureBox, filename, path );

			//! 共通の事前情報を呼んだあと個別に補正
			Vector3 pos, rot, scale;
			SubPartyData.GetParam( SubModel.eType.TreasureBox
									, 1
									, out pos, out rot, out scale );
			// For example, slot 1 ends up at the common base position plus (1.8, 0, 0.5).
			pos += dropPosList[iNum];
			m_dropBox[iNum].defaultPos = pos;
			m_dropBox[iNum].defaultRot = rot;
			m_dropBox[iNum].defaultScale = scale;
			m_dropBox[iNum].Load();
			// dropNum only advances when the file lookup succeeds; otherwise the next call reuses
			// this slot.
			dropNum++;
		}

		// The shadow is built independently of the box, from a Resources prefab, and stays
		// inactive until PlayDropBox.
		if( Earth.Obj.File.GetInfo("shadow00", out filename, out path ) == true )
		{
			//! 共通の事前情報を呼んだあと個別に補正
			Vector3 pos, rot, scale;
			SubPartyData.GetParam( SubModel.eType.TreasureBox
									, 1
									, out pos, out rot, out scale );
			// Reassigns the same box defaults, slot offset included, only when the box above was created.
			pos += dropPosList[iNum];
			if( m_dropBox[iNum] != null )
			{
				m_dropBox[iNum].defaultPos = pos;
				m_dropBox[iNum].defaultRot = rot;
				m_dropBox[iNum].defaultScale = scale;
			}

			GameObject shadowPrefab = (GameObject)Resources.Load( "Shadow/shadow_00" );
			m_shadow[iNum] = GameObject.Instantiate( shadowPrefab ) as GameObject;
			m_shadow[iNum].SetActive(false);
		}
	}

	//========================================================
	//! BOXのUIを読んでやる
	//! @parma	boxList	落とすボックス
	//========================================================
	public void LoadUI( List<string> boxList )
	{
		// A null list keeps whatever uiList was set before.
		if( boxList == null ) { return; }
		uiList = boxList;
		//! 無い要素は空に居られたら困るのでRemoveしてやる
		uiList.RemoveAll( s => s == string.Empty );
		//! 読んでいく
		int maxCount = uiList.Count;
		for( int i = 0; i < maxCount; ++i )
		{
			// Every id is loaded under group 1, which IsLoadedUI checks.
			Earth.BattleUI.DropItem.Load( 1, uiList[i] );
		}
	}
	//! アイコンのロードが全部終わったかチェック
	public bool IsLoadedUI()
	{
		// With no list there is nothing to wait for, so loading counts as done.
		if( uiList == null ) { return true; }
		for( int i = 0; i < uiList.Count; ++i )
		{
			if( uiList[i] == null ) { continue; }
			// The check is on group 1 as a whole, so any non-null entry makes the result depend on
			// it alone; an empty list returns true.
			if( Earth.BattleUI.DropItem.IsLoaded( 1 ) == false )
			{
				return false;
			}
		}
		return true;
	}

	//! エフェクトのロード
	public void LoadEffect()
	{
		if( uiList == null ) { return; }
		for( int i = 0; i < uiList.Count; ++i )
		{
			// The uiList index is used as the slot index. Only these two ids get an effect; other
			// slots keep their previous entry.
			if( uiList[i] == "ITMG1503" )
			{
				// ゴールドレア
				effectId[i] = "ef_treasure_appear2";
			}
			else if( uiList[i] == "ITMG1502" )
			{
				// シルバーレア
				effectId[i] = "ef_treasure_appear1";
			}
		}
	}

	//! ドロップ箱用NPCの生成
	public void InitBox( SubParty party , Vector3 dropPos )
	{
		// Every slot is staged and hidden. seState goes back to 0 so PlayLandSE skips each slot
		// until PlayDropBox starts its countdown.
		for( int i = 0; i < dropMax; ++i )
		{
			if( m_dropBox[i] != null )
			{
				//! 箱のモデルのセットアップ
				party.CreateModel( m_dropBox[i] );
				m_dropBox[i].SetZoffset( 0.2f );
				m_dropBox[i].gameObject.SetActive( false );
				uiUtil.SetLayer( m_dropBox[i].gameObject, LayerMask.NameToLayer( "sub1_scene" ) );
			}
			// 影のセットアップ
			if( m_shadow[i] != null )
			{
				party.SetupModel( m_shadow[i] );
				m_shadow[i].gameObject.SetActive( false );
			}

			seState[i] = 0;
			waitSe[i] = GAMEDEFINE.TIME_WAIT_75;
		}
	}

	//===============================================================================
	//! ドロップを落とす
	//===============================================================================
	public void PlayDropBox( int num, Vector3 dropPos , SubParty party )
	{
		Vector3 vScale = new Vector3();

		if( m_dropBox[num] != null )
		{
			// A single drop lands exactly on dropPos; only multiple drops are spread by the slot
			// offsets.
			if( dropNum > 1 )
			{
				dropPos += dropPosList[num];
			}
			m_dropBox[num].transform.position = dropPos;
			// Alpha is set to 1 before activation, then dropped to 0 and animated toward 1, so the
			// box fades in.
			m_dropBox[num].anim.alpha = 1.0f;
			m_dropBox[num].gameObject.SetActive( true );
			m_dropBox[num].anim.alpha = 0.0f;
			m_dropBox[num].anim.PlayAlphaAnim( 1.0f, 3f );
			m_dropBox[num].anim.PlayAnim( SubModelAnimator.eTag.Attack );
			// SE再生用力ウンタON
			seState[num] = 1;
			// Starts the PlayLandSE countdown that ends in the landing sound.
			waitSe[num] = GAMEDEFINE.TIME_WAIT_100;
			m_dropBox[num].transform.localRotation = Quaternion.Euler( 0, 205f, 0 );
			vScale.Set( 1.0f, 1.0f, 1.0f );
			m_dropBox[num].transform.localScale = vScale;
			//! エフェクトが登録されていれば取りだす
			if( string.IsNullOrEmpty( effectId[num] ) == false )
			{
				//! パーティクルの再生
				party.effectManager.PlayEffect( effectId[num], dropPos, 1.0f, null, 0.2f );
				//! SEの再生
				SingletonMonoBehaviour<SoundMng>.instance.PlaySE("MISSION_BOX_RARE_1");
			}
		}

		// The shadow uses the same offset position as the box and is shown even when the slot has
		// no box.
		if( m_shadow[num] != null ) 
		{
			// ボックスの影の位置セット
			m_shadow[num].transform.position = dropPos;
			vScale.Set( 2f, 2f, 2f );
			m_shadow[num].transform.localScale = vScale;
			m_shadow[num].transform.Rotate( Vector3.zero );
			m_shadow[num].gameObject.SetActive(true);
		} 

	}

	//===============================================================================
	//! BOXをジャラジャラさせる
	//===============================================================================
	public void PlayMoveBox( int num , Vector3 dropPos )
	{
		// Slots without an item id create no icon.
		if( uiList == null ) { return; }
		if( uiList.Count <= num) { return; }
		if( string.IsNullOrEmpty( uiList[num] ) == false )
		{
			if( dropNum > 1 )
			{
				dropPos += dropPosList[num];
			}
			// The UI numbering starts at 1, so slot 0 becomes 1.
			int localNum = num + 1;
			Earth.BattleUI.DropItem.Create( 1, localNum, uiList[num], 1, dropPos );
		}
	}

	//===============================================================================
	//! 箱のロードが完了しているか
	//===============================================================================
	public bool IsLoaded()
	{
		// Empty slots count as loaded, so no boxes at all returns true.
		for( int i = 0; i < dropMax; ++i )
		{
			if( m_dropBox[i] != null && !m_dropBox[i].IsLoaded() )
			{
				return false;
			}
		}
		return true;
	}

	//===============================================================================
	//! ドロップが設定されているか
	//===============================================================================
	public bool IsDrop()
	{
		// True as soon as any slot holds a box.
		for( int i = 0; i < dropMax; ++i )
		{
			if( m_dropBox[i] != null )
			{
				return true;
			}
		}
		return false;
	}

	//===============================================================================
	//! アルファアニメーションを流す。
	//===============================================================================
	public void PlayAlphaAnim( float alp )
	{
		for( int i = 0; i < dropMax; ++i )
		{
			// Fades every slot, empty ones included; the overload skips null entries.
			PlayAlphaAnim( alp , i );
		}
	}

	//===============================================================================
	//! アルファアニメーションを流す。一体分
	//===============================================================================
	public void PlayAlphaAnim( float alp , int num )
	{
		if( m_dropBox[num] != null && m_dropBox[num].anim != null )
		{
			m_dropBox[num].anim.PlayAlphaAnim( alp, 0.5f );
		}
		// 影消去
		if( m_shadow[num] != null )
		{
			// Shadows are hidden immediately rather than faded along with the box.
			m_shadow[num].gameObject.SetActive( false );
		}
	}

	//===============================================================================
	//! ボックス表示のアクティブセット
	//===============================================================================
	public void SetActive( bool flag )
	{
		for( int i = 0; i < dropMax; ++i )
		{
			if( m_dropBox[i] != null && m_dropBox[i].gameObject != null )
			{
				m_dropBox[i].gameObject.SetActive( flag );
			}
			if( m_shadow[i] != null && m_shadow[i].gameObject != null )
			{
				m_shadow[i].gameObject.SetActive( flag );
			}
		}
	}

	//===============================================================================
	//! SE再生
	//===============================================================================
	public bool PlayLandSE()
	{
		// Call this every frame after dropping. It returns true while any of the first dropNum
		// slots has not reached state 4, and false when dropNum is 0.
		if( uiList == null ) { return false; }
		int finCount = 0;
		for( int i = 0; i < dropNum; ++i )
		{
			if( seState[i] == 0 ) { continue; }	//! 未再生状態
			if( seState[i] == 1 )	//! 落下して着陸する直前状態
			{
				// For example, a slot set to TIME_WAIT_100 by PlayDropBox moves to state 2 once
				// the battle deltas have used that time up.
				waitSe[i] -= EarthUtil.GetBattleDeltaTime();
				if( waitSe[i] < 0 )
				{
					seState[i] = 2;
				}
			}
			else if( seState[i] == 2 )	//! 着陸状態
			{
				// State 2 lasts one call, so the landing sound plays once. An empty id skips the
				// 1.5 second wait, leaving the already negative counter, so state 3 ends on the
				// next call.
				seState[i] = 3;
				//! UIn配列が空ならスルー
				if( string.IsNullOrEmpty( uiList[i] ) == false )
				{
					waitSe[i] = 1.5f;
					//! 音分けを作る
					// レアリティとUIの種類で音が変わる。
					switch( uiList[i] )
					{
						case "ITMG1500":	//! コモン
						case "ITMG1501":
						case "ITMG1502":
						case "ITMG1503":
						{
							//! SEの再生
							SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "LANDBOX" );
						}
						break;
						case "ITMG1506":	//! シャツ
						case "ITMG1507":	//! 包帯
						case "ITMG1508":	//! 服
						case "ITMG1509":	//! 十字架
						case "ITMG0001":	//! 袋
						{
							//! SEの再生
							SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "LANDBOX_CLOTH" );
						}
						break;
					}

				}
			}
			else if( seState[i] == 3 )	//! SE再生が終わった状態
			{
				waitSe[i] -= EarthUtil.GetBattleDeltaTime();
				if( waitSe[i] < 0 )
				{
					seState[i] = 4;
				}
			}
			else	//! 完全終了状態
			{
				// A slot that never dropped stays at state 0 and never counts here, so the method
				// keeps returning true.
				finCount++;
			}
		}
		return finCount < dropNum;
	}

	//===============================================================================
	//! ゴールドだけのドロップか調べる リストが無い場合はfalseを返す
	//===============================================================================
	public bool IsGoldOnly()
	{
		// Returns true only if every entry is one of these two ids; an empty list also returns
		// true.
		if( uiList == null ) { return false; }
		bool isGoldOnly = true;
		for( int i = 0; i < uiList.Count; ++i )
		{
			if( uiList[i] != "ITMG0001" && uiList[i] != "ITMG1509" )
			{
				isGoldOnly = false;
				break;
			}
		}
		return isGoldOnly;
	}
}
