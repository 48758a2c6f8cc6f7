/*
 * Plays the coroutine that reveals newly added buildings on the base screen. StartAddMiddle hides
 * the top menu and BaseMng's children, fades each new middle's frame and slot to zero through
 * SetupAlpha, and gathers them behind the upper object in a move list. It then raises that list
 * one building per step, plays smoke and camera shake, and fades the miki models in through
 * repeated SetMatParam calls. Finally it fades frames and slots in, starts NPC animations,
 * restores the UI, marks plant entities running and calls the optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
//--------------------------------------------------
// 箱庭設定画面の建物追加
//--------------------------------------------------
public class BaseAddSlot : MonoBehaviour
{
	//----------------------------
	// [社内]レセプション用後処理コールバック
	//----------------------------
	public delegate void CB_GrowthFinish();

	//----------------------------
	// [ORIGINAL]Resetableクラス
	//----------------------------
	public class ResetableUtil : Resetable 
	{
		/// <summary>
		/// Both scene hooks reset the shared static targetPosition to zero, so its value does not
		/// carry across scenes.
		/// </summary>
		public override void OnStartScene_Impl() 
		{
			targetPosition = Vector3.zero;	// ターゲットポジション
		}
		public override void OnEndScene_Impl() 
		{
			targetPosition = Vector3.zero;	// ターゲットポジション
		}
	};

	//----------------------------
	// [ORIGINAL]建物追加
	//----------------------------
	const string slot_format = "00";						// スロットフォーマット
	const float base_slot_pos_y	= 3213.0f;					// ベーススロットのY座標
	const float base_slot_height = 890.0f;					// ベーススロットの高さ
	/// <summary>
	/// Finds the frame renderer under the middle object and the background renderer under the slot,
	/// and zeroes the alpha of both colors so they start invisible. Returns false if a child or
	/// renderer is missing, leaving the outputs null or only partly set.
	/// </summary>
	private bool SetupAlpha( GameObject obj_middle , GameObject obj_slot , out MeshRenderer renderer_frame , out MeshRenderer renderer_bg )
	{
		renderer_frame = null;
		renderer_bg = null;

		Transform child_frame = obj_middle.transform.FindChild( "offset_miki/base_k_00" );
		Transform child_bg = obj_slot.transform.FindChild( "offset/offset_bg/base_k_01" );
		if( child_frame == null || child_bg == null )
		{
			return false;
		}

		renderer_frame = child_frame.GetComponent<MeshRenderer>();
		renderer_bg = child_bg.GetComponent<MeshRenderer>();
		if( renderer_frame == null || renderer_bg == null )
		{
			return false;
		}
		renderer_frame.material.SetColor( "_SubColor" , new Color( 1.0f , 1.0f , 1.0f , 0.0f ) ); 
		renderer_bg.material.SetColor( "_Color" , new Color( 1.0f , 1.0f , 1.0f , 0.0f ) ); 
		
		return true;
	}
	/// <summary>
	/// Hides the frame through its _SubColor alpha and the whole slot through SetObjectAlpha2, then
	/// appends both. Nothing is appended on failure, so frame and bg entries stay paired by index
	/// in the caller's slot order.
	/// </summary>
	private bool SetupAlpha( GameObject obj_middle , GameObject obj_slot , List<MeshRenderer> frame , List<GameObject> bg )
	{
		MeshRenderer _frame = null;
		Transform child_frame = obj_middle.transform.FindChild( "offset_miki/base_k_00" );
		if( child_frame == null )
		{
			return false;
		}

		_frame = child_frame.GetComponent<MeshRenderer>();
		if( _frame == null )
		{
			return false;
		}
		_frame.material.SetColor( "_SubColor" , new Color( 1.0f , 1.0f , 1.0f , 0.0f ) ); 
		GraphicsUtil.SetObjectAlpha2( obj_slot , 0 );
		
		frame.Add( _frame );
		bg.Add( obj_slot );

		return true;
	}
	// カメラブレ変更
	BaseCameraShake StartCamShake( Camera camera )
	{
		if( camera == null )
		{
			return null;
		}
		BaseCameraShake shake = camera.gameObject.GetComponent< BaseCameraShake >();
		if( shake == null )
		{
			shake = camera.gameObject.AddComponent< BaseCameraShake >();
			
		}
		return shake;
	}
	// ターゲットポジション
	public static Vector3 targetPosition = Vector3.zero;
	// 拠点のユサギをユサギコントローラーに指定
	private void InitUsagiRoute( GameObject middle )
	{
		BaseNpcBuilder[] builders = middle.transform.GetComponentsInChildren<BaseNpcBuilder>();
		foreach( BaseNpcBuilder builder in builders )
		{
			builder.InitAnim();
		}
	}


	//----------------------------
	// ミキ、ミキキ操作
	//----------------------------
	// ミキ、ミキキ操作
	private void SetMatParam( int slot_no , int add_num , List<MeshRenderer> renderer_frame , int mode , float zoffset , Color color_miki )
	{
		int current_no = add_num - 1;
		foreach( MeshRenderer frame in renderer_frame )
		{
			// C# remainder keeps the sign: slot_no 0 with current_no 0 gives -1 % 3 = -1 and id 0,
			// which is skipped as well.
			int usagi_id = (slot_no + current_no - 1) % 3 + 1;
			if( usagi_id <= 1 )
			{
                current_no--;
				continue;	// ミキは描画しない
			}
			string usagi_name = "base_miki" + usagi_id.ToString( slot_format );
			Transform obj_miki = null;
			switch( mode )
			{
			case 0:
				obj_miki = frame.transform.parent.FindChild( usagi_name + "/" + usagi_name );
				obj_miki.parent.gameObject.SetActive( true );			// ミキ
				break;
			case 1:
				obj_miki =frame.transform.parent.FindChild( "base_miki01" ); 
				obj_miki.gameObject.SetActive( false );					// ミキ
				obj_miki = frame.transform.parent.FindChild( usagi_name + "/" + usagi_name ) ;
				break;
			default:
				obj_miki =frame.transform.parent.FindChild( "base_miki01" ); 
				if( obj_miki != null )  { obj_miki.gameObject.SetActive( true ); }				// ミキ
				obj_miki = frame.transform.parent.FindChild( usagi_name + "/" + usagi_name ) ;
				if( obj_miki != null )  { obj_miki.parent.gameObject.SetActive( false ); }     // ミキ
				break;
			}
			if( obj_miki != null )
			{
				SkinnedMeshRenderer mr = obj_miki.GetComponent< SkinnedMeshRenderer >();
				if( mr != null )
				{
					GraphicsUtil.SetObjectAlpha( obj_miki.gameObject , color_miki.a );
					foreach( Material mat in mr.materials )
					{
						// Unity suffixes per-renderer material copies from materials with "
						// (Instance)", so the name is compared in that form.
						if( mat.name.CompareTo( "base_g04 (Instance)" ) == 0 )
						{
							mat.SetFloat("_ZOffset", zoffset );
						}
					}
				}
			}
			current_no--;
		}
	}
	
	// ミキ、ミキキ操作
	// 成長用
	public IEnumerator StartAddMiddle( Transform root , Camera camera , int slot_no , int add_num , UnityEngine.Object prefab_koubou = null , CB_GrowthFinish cb_fin = null )
	{
		// 回転対象
		GameObject middle = null;
		GameObject slot = null;

		List<MeshRenderer> renderer_frame = new List<MeshRenderer>();
		List<GameObject> renderer_bg = new List<GameObject>();
	
		List<GameObject> moveList = new List<GameObject>();
		List<GameObject> slotList = new List<GameObject>();

		GameObject upper_obj = GameObject.Find ( "base_ALL_upper" );		// 煙

        GameObject effect_smoke_1_copy = null;// 煙
        GameObject effect_smoke_2_copy = null;// 煙

		// On the first growth one fewer building moves; with add_num 1 this gives 0, which picks
		// the one-shot sound now and the new-building sound after the move.
		int move_num = SingletonMonoBehaviour< dbPlantUser >.instance.IsFirstGrowth() ? add_num - 1 : add_num ;		// 移動する建物数(最初の成長時は建物数から1つ分差し引き)

		// 上部UIをオフにする(FIND_OFFも呼ばれてしまうので注意!!!!)
		nguiMng.instance.DispOffScene< euiTopMenu >();

		BaseMng base_mng = GetComponent< BaseMng >();

		// 建物追加時の煙の一番上のトランスフォームを取得
		Transform trans_middle_top = root.FindChild( "offset/koubou/base_ALL_middle[" + ( slot_no == 0 ? 1 : slot_no ).ToString( slot_format ) + "]" );

		List<GameObject> active_list = null;
		if( base_mng != null )
		{
			// The returned list is passed back to ActiveTrueChild at the end to restore the same
			// children.
			active_list = base_mng.ActiveFalseChild();
		}
		
		// The upper object is index 0 of moveList, so every move step raises it.
		moveList.Add( upper_obj );
		// Slots are visited from the highest number down, so moveList[1] is the top new building
		// and the frame and bg lists share the order SetMatParam relies on.
		for( int i = add_num-1 ; i >=0 ; i -- )
		{
			Transform trans_middle = root.FindChild( "offset/koubou/base_ALL_middle[" + (slot_no + i).ToString( slot_format ) + "]" );
			Transform trans_slot = trans_middle.FindChild( "offset_koubou/base_koubou[" + (slot_no + i).ToString( slot_format ) + "]" );

			middle = trans_middle.gameObject;
			slot = trans_slot.gameObject;
			middle.SetActive( false );
			if( !SetupAlpha( middle , slot , renderer_frame, renderer_bg ) )
			{
				// Stops the coroutine before any effect or move if a slot lacks its frame
				// renderer.
				yield break;
			}
			
			moveList.Add( middle );
		}
		
		// ミキ設定
		SetMatParam( slot_no , add_num , renderer_frame , 2 , 1.0f , new Color( 1.0f , 1.0f , 1.0f , 1.0f ) );

		if( base_mng != null ) { base_mng.ChangeUsagiMotion( true ); }

		// カメラブレ変更
		BaseCameraShake camera_shake = StartCamShake( camera );
		
		foreach( GameObject obj in moveList )
		{
			Transform miki = obj.transform.FindChild( "offset_miki/base_k_00" );
			if( miki != null )
			{
				miki.gameObject.SetActive( false );			// ミキ
			}
		}
		foreach( GameObject obj in slotList )
		{
			obj.SetActive( false );
		}
		// Slots stay inactive through the move and are reactivated only after the miki fade; their
		// character groups wait until the final pause.
		foreach( GameObject obj in renderer_bg )
		{
			obj.SetActive( false );
		}
		foreach( GameObject obj in renderer_bg )
		{
			uiUtil.SetActive( obj.transform , "offset/char" , false );
		}

		// 煙設定
		// 建物追加時の煙(テクスチャ　effectbuilder)
		if(upper_obj != null && trans_middle_top != null)
		{
			// Builds smoke under the top middle object; the first clone shows during the move and
			// the second replaces it afterwards.
			BaseEffectBuilder eftBuilder = uiUtil.FindComponent< BaseEffectBuilder >(upper_obj.transform , null);
			if(eftBuilder != null)
			{
				eftBuilder.SetPrentData(trans_middle_top.transform);
				eftBuilder.BuildEffect();
				
				effect_smoke_1_copy = eftBuilder.m_createList.Find(x => x.name == "ef_smoke_tree01(Clone)");
		        effect_smoke_2_copy = eftBuilder.m_createList.Find(x => x.name == "ef_smoke_tree02(Clone)");

				effect_smoke_1_copy.SetActive(true);
		        effect_smoke_2_copy.SetActive(false);

				GraphicsUtil.ReplaceShaders(effect_smoke_1_copy, false);
				GraphicsUtil.ReplaceShaders(effect_smoke_2_copy, false);
				
				GraphicsUtil.SetRenderQueueOffset(effect_smoke_1_copy, 100);
				GraphicsUtil.SetRenderQueueOffset(effect_smoke_2_copy, 100);
			}
		}
		
		// With no building to move, the sound starts now rather than after the wait.
		if( move_num <= 0 )
		{
			SingletonMonoBehaviour< SoundMng >.instance.PlaySEOneShotBySec( "HOME_GLOW" , 2.2f , 800 );
		}
		
		yield return new WaitForSeconds( 3.0f );

		// 建物が移動する時はSEを再生する
		if( move_num > 0 )
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "HOME_GLOW" , -1.0f , -1.0f );
		}

		foreach( GameObject obj in moveList )
		{
			obj.SetActive( true );
		}
		foreach( GameObject obj in slotList )
		{
			obj.SetActive( true );
		}

		// ミキ、ミキキ移動時は、ミキ、ミキキは非表示
		foreach( GameObject obj in moveList )
		{
			Transform miki = obj.transform.FindChild( "offset_miki/base_k_00" );
			if( miki != null )
			{
				miki.gameObject.SetActive( false );			// ミキ
			}
		}
		foreach( GameObject obj in slotList )
		{
			obj.SetActive( false );
		}

		//------------------
		// 建物移動
		//-----------------
		{
			float startTime = 0f;
			// The first step lasts 5 seconds with ease-in; afterwards during is 1 second and
			// motion is linear.
			float during = 5f;			// 移動時間(2件目以降は1秒)

			float start = 0f;
			float end = 885.0f;
			float result = 0f;
			float[] listPos = new float[moveList.Count];
			int list_count = 0;
			// Step i raises moveList[0..i] by 885 from the heights recorded at its start; with
			// three entries and move_num 2, step 0 raises only the upper object while both middles
			// stretch, and step 1 also raises moveList[1].
			for( int i= 0 ; i < move_num ; i ++ )
			{
				// startポジション格納
				startTime = 0f;
				list_count = moveList.Count;
				for( int j= 0 ; j < list_count ; j ++ )
				{
					listPos[j] = moveList[j].transform.localPosition.y;
				}
				
				bool moving = true;
				while( moving )
				{
					// Clamping and drawing one last frame at exactly during makes each step end at
					// the full 885 offset.
					if( startTime >= during )
					{
						startTime = during;
						moving = false;
					}
					for( int list_no = 0 ; list_no < list_count ; list_no ++ )
					{
						GameObject obj_move = moveList[ list_no ];
						// 移動比例
						if( list_no <= i )
						{
							Vector3 pos = obj_move.transform.localPosition;
							start = 0f;
							if( i == 0 )
							{
								result = Easing.CalcEaseIn( startTime , start , end , during );
							}
							else
							{
								result = Easing.CalcLinear( startTime , start , end , during );	
							}
							pos.y = result + listPos[list_no];
						
							obj_move.transform.localPosition = pos;
						}
						else
						{
							// 建物追加演出用 建物下のスケーリング
							Vector3 scale = obj_move.transform.localScale;
							// Uses the result computed earlier this frame for index 0, which
							// always moves, so scale y runs from 20/885 ≈ 0.023 up to 905/885 ≈
							// 1.023.
							scale.y = (result + 20 ) / end;	// 表示位置と当たり位置の関係で少し調整
							obj_move.transform.localScale = scale;
						}
					}
					
	            	yield return null;
					startTime += Time.deltaTime;
				}
				during = 1.0f;
			}
		}
		
		// カメラブレ
		camera_shake.startBigShake = true;

		// 成長演出用のSE再生
		if( move_num <= 0 )
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE( "HOME_NEW_BUILDING" , -1.0f , -1.0f );
		}

		// 煙
		if(effect_smoke_1_copy != null && effect_smoke_2_copy != null)
		{
			effect_smoke_1_copy.SetActive(false);
			effect_smoke_2_copy.SetActive(true);
		}
		// Reactivates the frame objects hidden earlier; their _SubColor alpha stays zero until the
		// later fade.
		foreach( MeshRenderer frame in renderer_frame )
		{
			frame.gameObject.SetActive( true );
		}
		
		float startAlphaTime = 0f;
		float during_alpha = 0f;

		float startAlpha = 0f;
		float end_alpha = 1.0f;
		float alpha = 0f;
		bool playEasing = true;
		Color color_miki = new Color( 1.0f , 1.0f , 1.0f , 0.0f );
		
		// end_alpha serves as both the target alpha and the one-second duration; the clamped last
		// pass applies full alpha before mode 1 hides base_miki01.
		while( playEasing )
		{
			if( startAlphaTime >= end_alpha )
			{
				startAlphaTime = during_alpha = end_alpha;
				playEasing = false;
			}
			alpha = Easing.CalcEaseIn( during_alpha , startAlpha , end_alpha , end_alpha );
			
			color_miki.a = alpha;
			SetMatParam( slot_no , add_num , renderer_frame , 0 , 0.95f , color_miki );
			
	        yield return new WaitForEndOfFrame();
			startAlphaTime += Time.deltaTime;
			during_alpha = startAlphaTime;
		}
		SetMatParam( slot_no , add_num , renderer_frame , 1 , 1.0f , color_miki );



		// ミキ、ミキキ移動時は、ミキ、ミキキは非表示
		foreach( GameObject obj in moveList )
		{
			Transform miki = obj.transform.FindChild( "offset_miki/base_k_00" );
			if( miki != null )
			{
				miki.gameObject.SetActive( true );			// ミキ
			}
		}
		foreach( GameObject obj in slotList )
		{
			obj.SetActive( true );
		}
		// Slots come back still at zero alpha from SetupAlpha, ready for the fade below.
		foreach( GameObject obj in renderer_bg )
		{
			obj.SetActive( true );
		}
		
		//-----------
		// 背景、建物孵化
		// 背景のalpha値設定
		{
			float startTime = 0f ;
			float current = 0f;
			float during = 1.0f;
			float start = 0f;
			float end = 1.0f;
			bool play_easing = true;
			float alpha_value = 0f;
			
			Color color_frame = new Color( 1.0f , 1.0f , 1.0f , 0.0f );
			Color color_bg = new Color( 1.0f , 1.0f , 1.0f , 0.0f );
			
			// One-second ease-in raising frame _SubColor alpha and slot alpha together, through
			// both SetObjectAlpha2 and SetObjectAlpha.
			while( play_easing )
			{
				if( startTime >= during )
				{
					startTime = current = during;
					play_easing = false;
				}
				alpha_value = Easing.CalcEaseIn( current , start , end , during );
				color_frame.a = alpha_value;
				color_bg.a = alpha_value;
				
				foreach( MeshRenderer frame in renderer_frame )
				{
					frame.material.SetColor( "_SubColor" , color_frame );
				}
				foreach( GameObject bg in renderer_bg )
				{
					GraphicsUtil.SetObjectAlpha2( bg , alpha_value );
				}
				foreach( GameObject bg in renderer_bg )
				{
					GraphicsUtil.SetObjectAlpha( bg , alpha_value );
				}
				
				yield return new WaitForEndOfFrame();
				startTime += Time.deltaTime;
				current = startTime;
			}
		}
		
		// 煙を消去
		if(effect_smoke_1_copy != null && effect_smoke_2_copy != null)
		{
			// The smoke clones belong to the effect builder's list and are destroyed once the fade
			// is done.
			UnityEngine.Object.Destroy(effect_smoke_1_copy);
	        UnityEngine.Object.Destroy(effect_smoke_2_copy);
			effect_smoke_1_copy = null;
		    effect_smoke_2_copy = null;
		}
		
		yield return new WaitForSeconds( 1.0f );
		
		// 背景のalpha値設定
		//-----------------
		foreach( GameObject bg in renderer_bg )
		{
			uiUtil.SetActive( bg.transform , "offset/char" , true );
		}
		foreach( GameObject bg in renderer_bg )
		{
			InitUsagiRoute( bg.transform.FindChild( "offset/char" ).gameObject );
		}
		//-----------------
		//-----------------
		// ボタン復活
		//-----------------
		if( base_mng != null && active_list != null ) { base_mng.ActiveTrueChild( active_list ); }
		//-----------------
		// 最初の1件完了後のDB通知
		//-----------------
		dbUser user = SingletonMonoBehaviour< dbUser >.instance;
		// Clears user flag 30 and saves before the UI is given back.
		user.userFlags.Set( 30 , false );
		user.SaveGeneralText();

		//-----------------
		// ユサギから非表示に変更
		//-----------------
		if( base_mng != null ) { base_mng.ChangeUsagiMotion( true ); }

		// 上部UIを表示
		nguiMng.instance.DispScene< euiTopMenu >();

		// 生成中状態から解放
		for( int no = slot_no ; no < slot_no + add_num ; no ++ )
		{
			// Enitityの取得に失敗した時は最初の1件なので、処理しない
			var entity = SingletonMonoBehaviour< dbPlantUser >.instance.Get( no );
			// Slot numbers without an entity are skipped; the others leave the building state
			// through SetStateRun.
			if( entity == null ) { continue; }		// 最初の1件は無視

			entity.SetStateRun();
		}

		//--------------------
		// レセプション用後処理
		//--------------------
		if( cb_fin != null )
		{
			cb_fin();
		}
	}
}
