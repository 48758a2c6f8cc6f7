/*
 * Builds a multiplayer food effect panel that lists up to nine effect labels computed from the
 * shared baggage foods. Load starts loading the panel prefab and three arrow sprites; after
 * SceneMain waits for the prefab, Init positions the panel and sets its header. SetVisible starts
 * DispWait, which waits for isInit, then calls UpdateFoodSetEffect and plays the open animation.
 * UpdateFoodSetEffect gathers messages for special foods, for ordinary food skills and, when a set
 * id is found, for the set's own foods, then writes them into the labels in order. SetEffectList
 * turns each skill's plus and minus values into percentage or point messages and sets an arrow
 * icon for each row.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Earth.Multi;

public class euiMultiFoodSetEffect : euiScene
{
    #region 

	/// <summary>
	/// Panel prefab handle; Init copies its transform into mTrans.
	/// </summary>
	nguiObject m_SetEffectUi;

	UnityEngine.Transform mTrans;

	/// <summary>
	/// Non-null only while DispWait is pending, so SetVisible can stop it on hide and never starts
	/// two.
	/// </summary>
	IEnumerator m_DispWaitCor;

	/// <summary>
	/// Filled in Load and indexed by duplicationCnt - 2, so counts 2, 3 and 4 map to entries 0, 1
	/// and 2.
	/// </summary>
	string[] ArrowSpr;

	List<string> m_nguiSpriteList = new List<string>();	//!< 外部から登録されるスプライト一覧.

	public Transform cachedTransform { get { return mTrans; } }
	#endregion

	#region 内部処理

	/// <summary>
	/// Releases the prefab and every sprite listed in m_nguiSpriteList.
	/// </summary>
	protected override void FinalizeScene()
	{
		Unload();
	}

	protected override IEnumerator SceneMain()
	{
		// 初期化待ち.
		m_transform.localScale = new Vector3( uiUtil.screenScale, uiUtil.screenScale, uiUtil.screenScale );
		// Keeps DispWait waiting until Init has run.
		isInit = false;

		Load();

		// ロード待ち.
		if( !m_SetEffectUi.isLoaded )
			yield return WaitLoadObject( m_SetEffectUi );

		// On a load error Init is skipped, so mTrans stays null and UpdateFoodSetEffect returns
		// early.
		if( m_SetEffectUi.isError )
		{
			// 読み込みエラー.
			EndScene();

		yield break;
		}

		Init();

		// 初期化完了.
		isInit = true;
	}

	protected override void SetVisible( bool visible )
	{
		// Repeated calls with an unchanged state do nothing.
		if( m_visible == visible )
			return;
		m_visible = visible;

		if( visible )
		{
			ChangeLoadPriority( m_SetEffectUi );

			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			// 表示開始待ちコルーチン中断.
			if (m_DispWaitCor != null)
			{
				// Stopping the pending DispWait keeps an early hide from later triggering the
				// update and open animation.
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}

			// 即非表示.
			DispOffWait();
		}
	}

	IEnumerator DispWait()
	{
		while (!isInit)
			yield return null;

		//食材情報更新
		UpdateFoodSetEffect();

		// Open表示
		uiUtil.PlayAnim( m_SetEffectUi.transform, "open" );

		// Cleared so the next show starts a fresh DispWait.
		m_DispWaitCor = null;
	}

	// 閉じた表示開始
	void DispOffWait()
	{
		// Close表示
		uiUtil.PlayAnim( m_SetEffectUi.transform, "close" );
		uiUtil.SetActive( m_SetEffectUi, false );
	}

	public override bool IsActive()
	{
		return uiUtil.IsActive( m_SetEffectUi );
	}
	#endregion

	#region input event
	#endregion

	#region privateメソッド

	// UIロード
	void Load()
	{
		// ここでロード開始しておく.
		if (m_SetEffectUi == null)
			m_SetEffectUi = LoadObject("Starting_Confirm04_UI");

		ArrowSpr = new string[] { "Food_Set_Up_001",
									"Food_Set_Up_002",
									"Food_Set_Up_003",
								};
		// Each arrow sprite is requested once and recorded for Unload.
		for (int i = 0; i < ArrowSpr.Length; ++i)
		{
			LoadSpriteAndAddList(ArrowSpr[i]);
		}
	}
	void Unload()
	{
		DestroyObject( ref m_SetEffectUi );
        UnloadSprites(ref m_nguiSpriteList);
	}

	/// <summary>
	/// Ignores null, empty and already-listed names; otherwise it requests the sprite with the
	/// argument 10 and records it.
	/// </summary>
	private void LoadSpriteAndAddList(string spritename)
	{
		if (string.IsNullOrEmpty(spritename))
			return;

		if (m_nguiSpriteList == null)
			m_nguiSpriteList = new List<string>();

		//すでに存在する場合は、無視
		if (m_nguiSpriteList.Contains(spritename))
			return;

		LoadSprite(spritename, 10);
		m_nguiSpriteList.Add(spritename);
	}
	// UIの初期化
	void Init()
	{
		m_SetEffectUi.Instantiate( gameObject );

		UnityEngine.Transform trans = mTrans = m_SetEffectUi.transform;
		uiUtil.SetActive( trans, false );

		// Unlike the select panel, this one sits at the centre.
		trans.localPosition = new Vector3(0f, 0f);

		// ラベル設定
		uiUtil.SetLabelMsg(trans, "Offset/Paper4/Head_Set/Head Label", "SYS_DUNGEON_FOOD_EFFECT");

		// アニメーション.
		uiUtil.InitAnim( trans, new string[] {
			"idle_out", "open", "close"
		} );
	}
	/// <summary>
	/// Returns early before Init or when the baggage list is null. Each effectList entry pairs a
	/// message with a flag that is true for rows coming from a food set, and that flag colours the
	/// row green.
	/// </summary>
	public void UpdateFoodSetEffect()
	{
		if (mTrans == null)
			return;

		var foodList = Earth.Multi.Scene.GetBaggageFood();	//投符する食材
		if (foodList == null)
			return;

		// 効果情報.
		var effectList = new List<KeyValuePair<msgInfo, bool>>();

		//ここのロジックは、食材セットの効果部分と、コピー－ペーストして修正しているから、どこかのロジックを変えたら、こちらのロジックも修正が必要

		List<string> baggageFoods = new List<string>(foodList);
		if (baggageFoods != null)
		{
			//エフェクトをbuf
			//元々含まれていないものは、ボトムがあがった場合を想定しているので仕方がない
			baggageFoods.RemoveAll(MatchNullLable);
			var foodIds = SubPartyCookingUtil.GetCookingListToFoodSkillIds(baggageFoods);
			// Each special food adds one white message taken from its master entry. These rows do
			// not advance the arrow index used by SetEffectList.
			foreach(var sid in foodIds.specialFoodIds)
			{
				var fMaster = SingletonMonoBehaviour<dbFoodMaster>.instance.Get(sid);
				if (fMaster != null)
				{
					var msgInfo = new msgInfo(fMaster.invokeMsgId, eMsgKind.NORMAL);
					effectList.Add(new KeyValuePair<msgInfo, bool>(msgInfo, false));
				}
			}
			var foodCalcData = SubPartyCookingUtil.GetCalcMultiFoodState(foodIds.nomalSkillIds);
			// effectCnt is the arrow row reached after the ordinary skills, so the set's arrow
			// rows continue from there.
			var effectCnt = SetEffectList(foodCalcData, ref effectList, 0, false);	//セットしたエフェクトの数を返す

			//食材のセットがあったばあいは、別処理をして、エフェクトに反映する
			if (!baggageFoods.Contains(null))
			{
				string foodSetId = SingletonMonoBehaviour<dbFoodSetMast>.instance.GetSetFoodId(baggageFoods, EarthUtil.NowUnixTime());
				if (!string.IsNullOrEmpty(foodSetId))
				{
					entityFoodMaster foodMast = SingletonMonoBehaviour<dbFoodMaster>.instance.Get(foodSetId);
					if (foodMast != null)
					{
						List<string> setFoods = new List<string>();
						// The set's effective food list, with nulls removed, goes through the same
						// calculation, and its rows are added with isSet true.
						setFoods.AddRange(foodMast.effective);
						setFoods.RemoveAll(MatchNullLable);

						//食材情報
						//←食材データからセットデータにとってきて、セットデータから食材データにしているのがちょっとアホなんだけど
						//　今回実装上個別食材になにか硬合されるわけではないため、効果情報を計算するデータ型にするためにやっている。
						//　個別情報が格納されるようになったら、name/valueをつかってもろもろの情報を元のFoodをとってきて、とかできる

						//食材セットの情報は設定できない
						var setFoodData = SubPartyCookingUtil.GetCalcMultiFoodState(setFoods);

						SetEffectList(setFoodData, ref effectList, effectCnt, true);	//追加分だから、返り血は利用しないでいい
					}
				}
			}
		}


		//この情報からラベル表示を更新する
		if (mTrans != null)
		{
			UnityEngine.Transform effectParents = mTrans.Find("Offset/Paper4/Effect_Set");
			if (effectParents != null)
			{
				UnityEngine.Transform child = null;
				int i = 0;
				// l walks label names 1 to 9 while i = l - 1 indexes effectList. With three
				// entries, effect1 to effect3 are shown and effect4 to effect9 are hidden; missing
				// labels are skipped.
				for (int l = 1; l <= 9; ++i, ++l)
				{
					child = effectParents.FindChild(string.Format("effect{0}_Label", l));
					if (child == null)
						continue;

					if (i >= effectList.Count)
					{
						uiUtil.SetActive(child, false);
					}
					else
					{
						uiUtil.SetActive(child, true);
						uiUtil.SetLabel(child, effectList[i].Key);
						uiUtil.SetLabelColor(child, effectList[i].Value? UnityEngine.Color.green:UnityEngine.Color.white);
					}

				}
			}
		}

	}


	/// <summary>
	/// 判定：LINQ置き換え
	/// </summary>
	static bool MatchNullLable(string str)
	{
		// Predicate for List.RemoveAll that matches null entries.
		return (str == null ? true : false);
	}

	/// <summary>
	/// Only trans is null-checked; writes always target mTrans. A count above 1 shows the row's
	/// arrow image, so a count of 3 uses ArrowSpr[1]; a lower count hides it.
	/// </summary>
	void UpdateArrowSpr(UnityEngine.Transform trans, int idx, int duplicationCnt)
	{
		if (trans == null)
			return;

		if (duplicationCnt > 1)
		{
			uiUtil.SetActive(mTrans, "Offset/Food_Icon_Set/Food_Up_Img" + idx, true);
			uiUtil.SetSprite(mTrans, "Offset/Food_Icon_Set/Food_Up_Img" + idx, ArrowSpr[duplicationCnt - 2]);
		}
		else
		{
			uiUtil.SetActive(mTrans, "Offset/Food_Icon_Set/Food_Up_Img" + idx, false);
		}

	}

	/// <summary>
	/// idx rises by one per skill and marks that skill's arrow row, while each of the four checks
	/// can add a message. A single skill can therefore add up to four rows to effectList, and later
	/// checks overwrite the same arrow row.
	/// </summary>
	int SetEffectList(Dictionary<int, SubPartyCookingUtil.MultiFoodStateValuePMSet> foodCalcData, ref List<KeyValuePair<msgInfo, bool>> effectList, int idx, bool isSet)
	{

		foreach (var skillId in foodCalcData.Keys)
		{
			// 効果値設定.
			//	※	設定されている効果値の内容に関わらず、
			//	　	常に増減両方のメッセージが設定される
			var p = foodCalcData[skillId].plus;
			var m = foodCalcData[skillId].minus;

			++idx;
			int value;
			//Rates
			value = (int)(((p.rate * p.multiRateRate) * 10000f));	// 個数指定

			if (value > 10000)
			{
				string labelId = SubPartyCookingUtil.PlusRatePref + skillId.ToString("D4");
				int rate = (value * 100 + 10000 - 1) / 10000;	// x100(%表示)
				var msgInfo = new msgInfo(labelId, eMsgKind.NORMAL);
				msgInfo.InsertMsg("point", (object)rate);

				effectList.Add(new KeyValuePair<msgInfo, bool>(msgInfo, isSet));

				UpdateArrowSpr(mTrans, idx, p.duplicationCnt);
			}

			// The minus message depends only on m.rate < 1.0, not on value. For example, rate 0.75
			// with multiplier 1 gives (10000 - 7500) = 2500, which rounds up to 25.
			value = (int)((10000 - (int)(m.rate * 10000f)) * m.multiRateRate);	// 個数指定
			if (m.rate < 1.0f)
			{

				string labelId = SubPartyCookingUtil.MinusRatePref + skillId.ToString("D4");
				int rate = (value * 100 + 10000 - 1) / 10000;	// x100(%表示)
				var msgInfo = new msgInfo(labelId, eMsgKind.NORMAL);
				msgInfo.InsertMsg("point", (object)rate);

				effectList.Add(new KeyValuePair<msgInfo, bool>(msgInfo, isSet));

				UpdateArrowSpr(mTrans, idx, m.duplicationCnt);
			}


			//Arguments
			value = (int)(p.add * p.multiAddRate * 10000f);	// 個数指定
			if (value > 0)
			{
				string labelId = null;
				// Ids below PASSIVE_SERVER_CONTENT, and id 904, use the plain prefix; all other
				// ids use the rate prefix.
				if (skillId < GAMEDEFINE.PASSIVE_SERVER_CONTENT || skillId == 904/*回避=s_anFoodSkillList[3]*/)	//回避だけスキル側が全体パーセントだ
				{
					labelId = SubPartyCookingUtil.PlusPref + skillId.ToString("D4");
				}
				else
				{
					labelId = SubPartyCookingUtil.PlusRatePref + skillId.ToString("D4");
				}
				var point = (value + 10000 - 1) / 10000;
				var msgInfo = new msgInfo( labelId, eMsgKind.NORMAL);
				msgInfo.InsertMsg("point", (object)point);
				effectList.Add(new KeyValuePair<msgInfo, bool>(msgInfo, isSet));

				UpdateArrowSpr(mTrans, idx, p.duplicationCnt);
			}

			value = (int)(m.add * m.multiAddRate * 10000f);	// 個数指定
			if (value > 0)
			{
				string labelId = null;
				if (skillId < GAMEDEFINE.PASSIVE_SERVER_CONTENT || skillId == 904/*回避=s_anFoodSkillList[3]*/)	//回避だけスキル側が全体パーセントだ
				{
					labelId = SubPartyCookingUtil.MinusPref + skillId.ToString("D4");
				}
				else
				{
					labelId = SubPartyCookingUtil.MinusRatePref + skillId.ToString("D4");
				}
				var point = (value + 10000 - 1) / 10000;
				var msgInfo = new msgInfo( labelId, eMsgKind.NORMAL);
				msgInfo.InsertMsg("point", (object)point);
				effectList.Add(new KeyValuePair<msgInfo, bool>(msgInfo, isSet));

				UpdateArrowSpr(mTrans, idx, m.duplicationCnt);
			}

		}
		//end foreach

		//ここでidxが9以下だったら、Spriteを外す必要がある
		for (int l = idx + 1; l < 9+1; ++l)
		{
			UpdateArrowSpr(mTrans, l, 0);
		}

		// Returns the starting idx plus the number of skills processed.
		return idx;
	}
	#endregion

}
