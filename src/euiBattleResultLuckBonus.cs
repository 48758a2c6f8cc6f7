/*
 * Runs the luck bonus step of a battle result as one coroutine that drives a fixed sequence.
 * SceneMain loads the layout, builds one luck record per party slot from member and battle data or
 * random test data, sums the luck of distinct users, adds the party rate and flat bonus, and shows
 * the total and the box count. It lays out one treasure box per reward item and, at each step,
 * waits on eventWait, which animation events and both button handlers clear. Boxes appear, open,
 * hide and scatter their items into the effect scene before the panel closes and FinalizeScene
 * releases everything.
 */
#define UI_UNIT_TEST

using System;
using UnityEngine;
using UnityEngine.Extentions;
using Earth.BattleUI.ResultLuckBonusInternal;
using Earth.BattleUI.ResultInternal;
using Earth.PartyUI.Extentions;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ラックボーナス UI.
/// </summary>
public class euiBattleResultLuckBonus : euiScene
{
	public static readonly float RESULT_LUCK_UI_Y = 40.0f;
	/// <summary>
	/// Pause between consecutive item effects in DoScatterEffect.
	/// </summary>
	private const float	TreasureOpenIntervalSecond = 0.3f;

	/// <summary>
	/// ボタンモード.
	/// </summary>
	private enum ButtonMode 
	{
		Next = 0,
		GetRewards = 1,
	}

	/// <summary>
	/// パーティ番号.
	/// </summary>
	public int partyNum = 1;

	/// <summary>
	/// 宝箱・アイテムのリスト.
	/// </summary>
	public List<infoItem2> rewardItemList;
	
	/// <summary>
	/// この画面閉じたときのDelegate.
	/// </summary>
	public Action onCloseUIAction;

	//---------

	/// <summary>
	/// ラックボーナス画面UI.
	/// </summary>
	private nguiObject luckBonusUI;

	/// <summary>
	/// その直下のトランスフォーム.
	/// </summary>
	private UnityEngine.Transform rootTrans;

	/// <summary>
	/// ボタンオブジェクト.
	/// </summary>
	private UnityEngine.Transform buttonTrans;

	/// <summary>
	/// 待つかどうか.
	/// </summary>
	private bool eventWait = false;

	// [DEBUG] use test data.
	private bool useTestData = false;
	
	/// <summary>
	/// メンバー欄表示用UIクラス.
	/// </summary>
	private MemberInfoView[] memberInfoViews = new MemberInfoView[ GAMEDEFINE.PARTY_MEMBER_MAX ];

	/// <summary>
	/// ラック情報のリスト.
	/// </summary>
	private MemberLuckInfo[] memberLuckInfos = new MemberLuckInfo[ GAMEDEFINE.PARTY_MEMBER_MAX ];
	
	/// <summary>
	/// 宝箱.
	/// </summary>
	private List< euiBattleTreasureBox > treasureBoxList = new List< euiBattleTreasureBox >();

	/// <summary>
	/// シーンメイン.
	/// </summary>
	protected override IEnumerator SceneMain()
	{
		// A rerun after initialisation returns at once, so the sequence plays only once per scene.
		if ( this.isInit )
		{
			yield break;
		}

		this.m_transform.localScale = Vector3.one * uiUtil.screenScale;
		
		// ロード.
		this.luckBonusUI = this.LoadObject("Multi_Result_Luck_UI");
		
		// ロード待ち.
		if ( this.luckBonusUI.isLoaded == false )
		{
			yield return this.WaitLoadObject(this.luckBonusUI);
		}
		
		// 画面がない.
		if ( this.luckBonusUI.isError )
		{
			this.EndScene();
			yield break;
		}

		// パーティ情報取得.
		float partyLuckRate = 0.0f;
		// Both stay zero with test data, so test totals carry no party bonus.
		int partyLuckAdd = 0;
		if ( useTestData )
		{
			SetTestData();
		}
		else
		{
			SubParty party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(partyNum);
			if ( party == null )
			{
				this.EndScene();
				yield break;
			}
			
			// Slot order is 1-based and the arrays 0-based, so slot N fills index N-1; every slot
			// gets a record even when empty.
			int order = 1;
			int idx = 0;
			while ( order <= GAMEDEFINE.PARTY_MEMBER_MAX )
			{
				entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(this.partyNum, order);
				SubChara battleMember = party.GetMember(order);
				
				this.memberLuckInfos[idx] = new MemberLuckInfo(this.CreateMemberProperty(member, order), this.CreateWorkProperty(battleMember));
				
				++order;
				++idx;
			}

			// A user in several slots counts once: the first slot keeps its luck and later slots
			// with the same userid are marked invalid, e.g. ids A, B, A leave slot 3 out of the
			// sum.
			List<string> addedUserList = new List<string>();
			for ( int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; ++i )
			{
				if ( addedUserList.Contains( memberLuckInfos[i].userid ) )
				{
					// 指定ユーザーIDがすでに追加してあるなら、そのメンバーの値は加算しない.
					memberLuckInfos[i].SetValid( false );
				}
				else
				{
					addedUserList.Add( memberLuckInfos[i].userid );
				}
			}
			
			partyLuckRate = party.GetPartyInvoke(SubParty.ePartyInvoke.LuckRate);
			// The rate is a multiplier on member luck; the flat bonus is rounded up to a whole
			// number.
			partyLuckAdd = Mathf.CeilToInt(party.GetPartyInvoke(SubParty.ePartyInvoke.LuckAdd));
		}

		// 初期セットアップ.
		this.rootTrans = this.luckBonusUI.Instantiate(this.m_transform).transform;
		// Every animation event is routed to OnAnimEvent, which releases eventWait; the root stays
		// inactive until opened.
		this.rootTrans.InitAnim( null, new string[]{ "open", "close", "idle_out", "idle" } );
		this.rootTrans.RegisterAnimCallBack (this.OnAnimEvent);
		this.rootTrans.SetActive(false);

		this.rootTrans.SetLocalPositionY( RESULT_LUCK_UI_Y );

		
		// One Btn_Next object serves both button modes; Btn_Ok stays hidden.
		this.buttonTrans = this.rootTrans.FindTransform("Offset/Btn_Next");
		this.rootTrans.SetActive("Offset/Btn_Ok", false);
		this.rootTrans.SetActive("Offset/Btn_Next", false);

		// メンバー.
		for (int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; ++i)
		{
			this.memberInfoViews[i] = new MemberInfoView(this, this.rootTrans, this.memberLuckInfos[i]);
		}
		
		// ラック計算.

		int totalLuck = 0;
		int totalMemberLuck = 0;
		int totalAdditionalLuck = 0;
		int decidedBoxNum = 0;

		List<string> luckAddedUserList = new List<string>();
		for ( int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; ++i )
		{
			if ( memberLuckInfos[i].isValid == false )
			{
				continue;
			}
			
			luckAddedUserList.Add( memberLuckInfos[i].userid );
			totalMemberLuck += memberLuckInfos[i].luck;
		}
		
		// E.g. valid luck 250, rate 0.1 and flat bonus 3 give ceil(25) + 3 = 28 extra and a total
		// of 278.
		totalAdditionalLuck = Mathf.CeilToInt(totalMemberLuck * partyLuckRate) + partyLuckAdd;
		totalLuck = totalMemberLuck + totalAdditionalLuck;
		// Each full 100 luck earns one box, so 278 gives 2, capped at LUCKBONUS_TREASURE_MAX; this
		// count is only displayed, while the boxes built below follow rewardItemList.
		decidedBoxNum = totalLuck / 100;
		decidedBoxNum = Mathf.Min( decidedBoxNum, GAMEDEFINE.LUCKBONUS_TREASURE_MAX );
		
		// The base figure excludes the party bonus, which gets its own label only when positive.
		this.rootTrans.SetLabelNum("Offset/EXP_window/EXP_Label01/EXP_Label02", totalMemberLuck);
		
		// プラスがあるなら、プラスの表示.
		if ( totalAdditionalLuck > 0 )
		{
			this.rootTrans.SetLocalPositionX("Offset/EXP_window/EXP_Label01", -224.0f);
			this.rootTrans.SetActive("Offset/EXP_window/Food_Luck_Plus", true);
			this.rootTrans.SetLabelNum("Offset/EXP_window/Food_Luck_Plus/Label_Num01/Label_Num02", totalAdditionalLuck);
		}

		// 宝箱数. 

		if ( decidedBoxNum > 0 )
		{
			SingletonMonoBehaviour<msgMng>.instance.InsertMsg("num", decidedBoxNum);
			this.rootTrans.SetLabelMsg("Offset/Info_Reward/Head01_Label/Head02_Label", "SYS_Tool_NUM_5");
		}
		else
		{
			this.rootTrans.SetActive("Offset/Info_Reward/Head01_Label", false);
			this.rootTrans.SetActive("Offset/Info_Reward/Luck_None_Label", true);
			this.rootTrans.SetLabelMsg("Offset/Info_Reward/Luck_None_Label", "SYS_BTL_RESULT_GET_TREASURE");
		}
		
		// 中身.

		if ( this.rewardItemList != null )
		{
			// A null list shows neither boxes nor the empty label; an empty list shows the label.
			if ( this.rewardItemList.Count == 0 )
			{
				this.rootTrans.SetActive("Offset/Info_Reward/Box_None_Label", true);
				this.rootTrans.SetLabelMsg("Offset/Info_Reward/Box_None_Label", "SYS_BTL_RESULT_LUCKBONUS_NONE");
			}
			else
			{
				this.rootTrans.SetActive("Offset/Info_Reward/Box_None_Label", false);
				
				// An extra node lets the whole row be raised 20 units and scaled to 90% at once.
				var scalingNode = new GameObject("scalingNode");
				var rewardRoot = this.rootTrans.FindTransform("Offset/Info_Reward");
				uiUtil.SetParent( scalingNode.transform, rewardRoot );
				scalingNode.SetTransformIdentity();

				var boxRoot = scalingNode.transform;
				boxRoot.localPosition = new Vector3(0.0f, 20.0f);
				boxRoot.localScale = Vector3.one * 0.9f;

				// Boxes sit 128 units apart centred on zero: 3 items give x = -128, 0, 128, and 2
				// items give -64 and 64.
				float boxLeftPos = -(128.0f * (rewardItemList.Count - 1) / 2);
				int effectRenderQueue = this.renderQueue + 100;
				for ( int i = 0; i < rewardItemList.Count; ++i )
				{
					euiBattleTreasureBox boxUI = this.AddLayout<euiBattleTreasureBox>(boxRoot);
					boxUI.Load(euiBattleTreasureBox.Property.Identity(rewardItemList[i], effectRenderQueue));
					boxUI.trans.localPosition = new Vector3(boxLeftPos + 128.0f * i, 0.0f);

					this.treasureBoxList.Add(boxUI);
				}

				// Each box is waited on in list order, and only boxes that loaded without error
				// are initialised.
				for ( int i = 0; i < this.treasureBoxList.Count; ++i )
				{
					while ( !this.treasureBoxList[i].isLoaded )
					{
						yield return null;
					}

					if ( !this.treasureBoxList[i].isError )
					{
						this.treasureBoxList[i].Init();
					}
				}
			}
		}
		
		this.isInit = true;
	
		// 開始イベント.

		this.eventWait = true;
		// eventWait was raised first so the event from opening can clear it; the loop below waits
		// for that.
		this.Disp();

		while ( this.eventWait )
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);

		// 宝箱.

		for ( int i = 0; i < this.treasureBoxList.Count; ++i )
		{
			this.treasureBoxList[i].Disp();

			yield return new WaitForSeconds(0.2f);
		}

		yield return new WaitForSeconds(1.0f);

		// 「次へ」を表示.
		this.eventWait = true;
		this.ShowButton(ButtonMode.Next);

		// 選択待ち.
		while ( this.eventWait )
		{
			yield return null;
		}

		// With no boxes, opening and scattering are skipped and the panel closes right after Next.
		if ( this.treasureBoxList.Count == 0 )
		{
			this.eventWait = true;
			this.DispOff();
			
			while ( this.eventWait )
			{
				yield return null;
			}

			this.EndScene();
			yield break;
		}

		// 宝箱オープン.

		for ( int i = 0; i < this.treasureBoxList.Count; ++i )
		{
			this.treasureBoxList[i].OpenBox();
			
			yield return new WaitForSeconds(0.1f);
		}

		yield return new WaitForSeconds(1.0f);
		
		// 「報酬をみる」表示.
		this.eventWait = true;
		this.ShowButton(ButtonMode.GetRewards);

		// 選択待ち.
		while ( this.eventWait )
		{
			yield return null;
		}
		
		// 宝箱非表示.

		for ( int i = 0; i < this.treasureBoxList.Count; ++i )
		{
			this.treasureBoxList[i].DispOff();
		}
		
		// それぞれのアイテム画面へ飛ぶエフェクト、次の画面へ.

		List<ScatterItem> tmpList = new List<ScatterItem>();

		// The reward for box i is rewardItemList[i], which holds because one box was built per
		// item in order.
		for ( int i = 0; i < this.treasureBoxList.Count; ++i )
		{
			UnityEngine.Transform targetTrans = this.treasureBoxList[i].trans;
			ScatterItem item = new ScatterItem.Builder(targetTrans, this.rewardItemList[i]).activeChangeAction(targetTrans, this.ScatterLayoutDispChangeAction).Build();
			tmpList.Add(item);
		}

		if ( tmpList.Count > 0 )
		{
			yield return StartCoroutine( this.DoScatterEffect( tmpList ) );

			yield return new UnityEngine.WaitForSeconds(1.0f);
		}

		// UI終了.

		this.eventWait = true;
		// Closing uses the same handshake, so EndScene runs only after the close animation
		// signals.
		this.DispOff();
		
		while ( this.eventWait )
		{
			yield return null;
		}

		this.EndScene();
	}


	/// <summary>
	/// 終了.
	/// </summary>
	protected override void FinalizeScene()
	{
		// ロード.
		this.UnloadObject(ref this.luckBonusUI);
		
		// メンバー.
		for ( int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; ++i )
		{
			// Views are disposed before the arrays are dropped, and the close callback runs after
			// everything is released.
			if ( this.memberInfoViews[i] != null )
			{
				this.memberInfoViews[i].Dispose();
				this.memberInfoViews[i] = null;
			}
		}
		this.memberInfoViews = null;
		this.memberLuckInfos = null;
		
		// 宝箱.
		for ( int i = 0; i < this.treasureBoxList.Count; ++i )
		{
			this.treasureBoxList[i].Unload();
			this.treasureBoxList[i] = null;
		}
		this.treasureBoxList = null;
		
		this.isInit = false;

		if ( this.onCloseUIAction != null )
		{
			this.onCloseUIAction();
		}
	}
	
	/// <summary>
	/// Visibleをセットする.
	/// </summary>
	protected override void SetVisible(bool visible)
	{
		// Plays open or close, whose events release eventWait, and toggles each member row.
		this.rootTrans.PlayAnim(visible ? "open" : "close");

		for ( int i = 0; i < this.memberInfoViews.Length; ++i )
		{
			if ( this.memberInfoViews[i] == null )
			{
				continue;
			}
			
			this.memberInfoViews[i].active = visible;
		}
	}
	
	/// <summary>
	/// メンバー情報ディクショナリの作成.
	/// </summary>
	private Dictionary<string, object> CreateMemberProperty(entityMember member, int defaultOrder)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();

		string memberName = null;
		string memberJobName = null;
		Sprite memberSprite = null;
		string memberId = null;
		// An empty slot keeps its slot order, level 1, zero luck and null name, job, face and user
		// id.
		int	 memberOrder = defaultOrder;
		int memberLevel = 1;
		int memberLuck = 0;

		// アクティブメンバーなら.
		if ( member != null )
		{
			memberName = member.name;
			memberJobName = Earth.Class.GetShortNameMsgId(member.classid);
			memberSprite = member.faceImage;
			memberId = member.userid;
			memberOrder = member.partyorder;
			memberLevel = member.GetLevel();
			workObject obj = member.CreateWorkEquipParamData();
			memberLuck = obj.luck;
		}
		
		properties["name"] = memberName;
		properties["jobName"] = memberJobName;
		properties["faceSprite"] = memberSprite;
		properties["userid"] = memberId;
		properties["order"] = memberOrder;
		properties["level"] = memberLevel;
		properties["luck"] = memberLuck;
		
		return properties;
	}
	
	private Dictionary<string, object> CreateWorkProperty(SubChara chara)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>();

		// Battle luck is 0 when the slot has no battle character or work object.
		int luck = 0;
		// アクティブメンバーなら.
		if ( chara != null )
		{
			workObject w = chara.GetWorkObject();
			if ( w != null )
			{
				luck = w.luck;
			}
		}
		
		properties["luck"] = luck;
		
		return properties;
	}
	
	/// <summary>
	/// アイテム獲得演出フロー.
	/// </summary>
	private IEnumerator DoScatterEffect(List<ScatterItem> workList)
	{
		// Without an existing effect scene nothing is animated and the flow returns at once.
		euiScatterEffect scatterEffect = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiScatterEffect>();
		if ( scatterEffect == null )
		{
			yield break;
		}
		
		// お金描画.

		List<ScatterItem> currencies = workList.FindAll( ScatterItem.HasGold );
		// Gold items play first, then gems, then the rest; currency with a zero amount is hidden
		// but spawns no effect.
		currencies.AddRange( workList.FindAll( ScatterItem.HasGem ) );
		
		if ( currencies != null && currencies.Count > 0 )
		{
			for ( int i = 0; i < currencies.Count; ++i )
			{
				currencies[i].SetActive(false);
				
				if ( currencies[i].itemNum > 0 )
				{
					euiScatterEffect.Desc desc = euiScatterEffect.GenerateDesc.Item.Generate(
						currencies[i].itemType,
						currencies[i].from,
						null,
						currencies[i].itemId,
						currencies[i].itemNum,
						null,
						null,
						null,
						null,
						null);
					
					desc.behaviourType = BulletGenerator.BehaviourType.ItemHispeed;
					scatterEffect.CreateFromUI(desc);
					
					yield return new WaitForSeconds(TreasureOpenIntervalSecond);
				}
			}
		}

		// お金以外.
		
		workList.RemoveAll( ScatterItem.HasGold );
		// This removes currencies from the caller's list, leaving only other items.
		workList.RemoveAll( ScatterItem.HasGem );

		if ( workList.Count > 0 )
		{
			for ( int i = 0; i < workList.Count; ++i )
			{
				workList[i].SetActive(false);

				// Invalid items are still hidden, just not animated.
				if ( workList[i].IsValid() == false )
				{
					continue;
				}

				euiScatterEffect.Desc desc = euiScatterEffect.GenerateDesc.Item.Generate(
					workList[i].itemType,
					workList[i].from,
					null,
					workList[i].itemId,
					workList[i].itemNum,
					null,
					null,
					null,
					null,
					null);
				
				desc.behaviourType = BulletGenerator.BehaviourType.ItemHispeed;

				if ( workList[i].IsUnique )
				{
					desc.SetUnique(workList[i].UniqueItem);
				}

				scatterEffect.CreateFromUI(desc);
				
				yield return new WaitForSeconds(TreasureOpenIntervalSecond);
			}
		}

		// 描画終了待ち.

		while ( scatterEffect.playingCount != 0 )
		{
			yield return 0;
		}
		
		// After every flying effect ends, this also waits for the item get animation.
		while ( Earth.ScatterEffectItem.IsPlayAnimGet() )
		{
			yield return 0;
		}
	}
	
	private void ScatterLayoutDispChangeAction(UnityEngine.Transform targetTrans, bool active)
	{
		// Without a layout component the box's visibility is left unchanged.
		euiLayoutBase layout = targetTrans.FindComponent<euiLayoutBase>();
		if ( layout == null )
		{
			return;
		}

		if ( active )
		{
			layout.Disp();
		}
		else
		{
			layout.DispOff();
		}
	}
	
	/// <summary>
	/// ボタンの表示.
	/// </summary>
	private void ShowButton(ButtonMode mode)
	{
		// Both handlers release eventWait and hide the button, so each press advances SceneMain
		// one step.
		switch ( mode )
		{
		// 次へ.
		case ButtonMode.Next:
			euiButton.AddTouchEvent(this.buttonTrans, this.OnTouchNext);
			this.buttonTrans.SetLabelMsg("Label", "SYS_NEXT");
			break;
		// 報酬をみる.
		case ButtonMode.GetRewards:
			euiButton.AddTouchEvent(this.buttonTrans, this.OnTouchGetRewards);
			this.buttonTrans.SetLabelMsg("Label", "SYS_REWARD_OPEN");
			break;
		}
		this.buttonTrans.SetActive(true);
	}
	
	/// <summary>
	/// ボタンの非表示.
	/// </summary>
	private void HideButton()
	{
		this.buttonTrans.SetActive(false);
	}

	private void OnAnimEvent(GameObject sender, string tag)
	{
		// Any tag releases the wait; SceneMain relies on this for the open and close steps.
		this.eventWait = false;
	}
	
	/// <summary>
	/// ボタンハンドラ. 次へ.
	/// </summary>
	private void OnTouchNext(GameObject sender)
	{
		this.eventWait = false;
		this.HideButton();
	}
	
	/// <summary>
	/// ボタンハンドラ. 報酬をみる.
	/// </summary>
	private void OnTouchGetRewards(GameObject sender)
	{
		this.eventWait = false;
		this.HideButton();
	}

	/// <summary>
	/// テストデータを使うか?.
	/// </summary>
	[System.Diagnostics.Conditional( "UI_UNIT_TEST" )]
	public void UseTestData(bool flag)
	{
		this.useTestData = flag;
	}
	
	[System.Diagnostics.Conditional( "UI_UNIT_TEST" )]
	private void SetTestData()
	{
		var dummyData = SingletonMonoBehaviour<dbMember>.instance.Get(0);

		int order = 1;
		int idx = 0;
		while ( order <= GAMEDEFINE.PARTY_MEMBER_MAX )
		{
			MemberLuckInfo info = new MemberLuckInfo();
			info.order = order;
			// playerNumber is -1 to 3 with 0 remapped to 1, and integer Random.Range excludes its
			// maximum, so level is 1 to 98 and luck 0 to 99.
			info.playerNumber = UnityEngine.Random.Range(-1, 4);
			if ( info.playerNumber == 0 )
			{
				info.playerNumber = 1;
			}
			info.level = UnityEngine.Random.Range(1, 99);
			info.luck = UnityEngine.Random.Range(0, 100);
			info.additionalLuck = UnityEngine.Random.Range(0, 25);
			info.name = string.Format("テスト {0:00}", order);
			info.jobName = Earth.Class.GetShortNameMsgId((eCLASS)UnityEngine.Random.Range(0, 7));
			info.faceSprite = dummyData.faceImage;
			// Slots with -1 get a random id from 5 to 9 and are invalid; players use their number
			// as id, so repeats share one.
			info.userid = info.playerNumber > 0 ? info.playerNumber.ToString() : UnityEngine.Random.Range(5, 10).ToString();
			info.isValid = info.playerNumber > 0;

			this.memberLuckInfos[idx] = info;
			
			++order;
			++idx;
		}
		
		// Same pass as the live path, so a repeated player number counts once.
		List<string> addedUserList = new List<string>();
		for ( int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; ++i )
		{
			if ( addedUserList.Contains( memberLuckInfos[i].userid ) )
			{
				// 指定ユーザーIDがすでに追加してあるなら、そのメンバーの値は加算しない.
				memberLuckInfos[i].SetValid( false );
			}
			else
			{
				addedUserList.Add( memberLuckInfos[i].userid );
			}
		}

	}
}
