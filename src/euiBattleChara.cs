/*
 * Drives one party member's panel on the battle screen: the character info block with HP and exp
 * gauges and two rows of status icons, a scrolling reel of up to 11 skill buttons, scroll arrows,
 * skill and heal effects, an equipment icon and a dimming fade. Load requests the parts, isLoaded
 * and isError poll them, and Init then instantiates and lays them out from the heights it is
 * given. UpdateMember fills the name, stats and reel. Touch permission, alive state, pause, AI
 * mode and result mode are kept as flags that the properties combine, and each setter pushes its
 * result into the buttons, list, arrows and fade. SetResultMode strips the panel down to what the
 * result screen uses, and Unload releases the rest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Earth.Util;
using Earth.Battle;
using Earth.Util.Extentions;
using Earth.SpriteUtil;
using LuaEvent = Earth.Battle.LuaEvent;

/// <summary>
/// バトル画面に表示する１キャラ分のＵＩを制御
/// </summary>
public class euiBattleChara : euiLayout
{
	/// <summary>
	/// Size of the CreateSkills slot array. UpdateMemberSkill reads slots 0-1 as protector skills
	/// and slots 2-4 as class skills.
	/// </summary>
	public static readonly int addSkillNum = 5;
	/// <summary>
	/// Every skill button array is allocated at this length, so the reel can never hold more than
	/// 11 buttons.
	/// </summary>
	public static readonly int SkillNumMax = 11;
	/// <summary>
	/// Reel layout in the panel's local units. Init derives the list clip rectangle, reelCenterY,
	/// the arrow offsets and the fade size from these and the skillListHeight passed to it.
	/// </summary>
	private const float SkillListX = 0f;
	private const float SkillListY = -239f;
	private const float SkillListW = 116f;
	private const float SkillBtnH = 110f;
	private const float SkillListPaddingY = 10f;

	private const int ItemIconSize = 70;	// 行動固有アイテムのアイコンサイズ

	/// <summary>
	/// Both status icon rows are centred by shifting them left by half of euiIconStatus.IconMax
	/// icons of this size. Row A sits StatusIconAY above the character info, and row B sits
	/// StatusIconBY above the HP gauge.
	/// </summary>
	private const int StatusIconSize = 32;
	private const float StatusIconAY = 15f;
	private const float StatusIconBY = 30f;
	private const int StatusIconDepth = 50;

	/// <summary>
	/// Depth given to the HP gauge. GaugeExpY places the exp gauge below the HP offset node.
	/// </summary>
	private const int GaugeDepth = 30;
	private const float GaugeExpY = -115f;

	/// <summary>
	/// Height of the arrow object, subtracted from the clipped list height when Init places the two
	/// arrows.
	/// </summary>
	private const float ArrowHeight = 230f;

	/// <summary>
	/// Length of one ShakeCharaInfo shake, in seconds.
	/// </summary>
	private const float ShakeTimeMax = 0.5f;

	/// <summary>
	/// SkillBtnDScale is the scale a button loses for each slot of distance from the reel centre,
	/// and SkillBtnScaleMax is the scale of the centred button. The three skill effects are scaled
	/// to SkillBtnScaleMax so they match a centred button. DoUseCombineSkillAction also waits
	/// SkillBtnDScale seconds.
	/// </summary>
	private const float SkillBtnDScale = 0.3f;
	private const float SkillBtnScaleMax = 1.1f;

	/// <summary>
	/// Child path of the face sprite, shared by UpdateMemberImage and GetMemberImage.
	/// </summary>
	private const string PathMemberImage = "Offset/Chara_Info/Pr_Chara/Face_Img";
	/// <summary>
	/// The two states passed to setupCharaSelectFromState. Valid enables the info collider and
	/// plays idle2, and Invalid disables it and plays idle.
	/// </summary>
	private const int SelectCharaStateValid = 1;
	private const int SelectCharaStateInvalid = 0;

	// スキル発動時に出すエフェクト用テクスチャ
	private static readonly string[] SkillTouchTexture =
	{
		"button_skill01_discharge",
		"button_skill02_discharge",
		"button_skill03_discharge",
		"button_skill04_discharge",
		"button_skill06_discharge",
		"button_skill07_discharge"
	};

	/// <summary>
	/// Indexed in step with SkillTouchTexture, so both arrays must keep the same length and order.
	/// SetupSkillEffectImage picks one index for the texture and the colour.
	/// </summary>
	private static readonly Color32[] SkillTouchColor =
	{
		new Color32(255, 40, 0, 255),
		new Color32(78, 54, 255, 255),
		new Color32(255, 144, 0, 255),
		new Color32(0, 255, 44, 255),
		new Color32(0, 148, 255, 255),
		new Color32(255, 0, 64, 255),
	};

	/// <summary>
	/// Two-digit format for the multiplayer player number. PlayerNpcIcon is used for NPC members
	/// and for players whose number is unknown.
	/// </summary>
	private const string PlayerIconFormat = "bt_ope_icon{0:00}";
	private const string PlayerNpcIcon = "bt_ope_icon05";

	/// <summary>パーティー内の順番</summary>
	public int partyOrder { get; private set; }

	/// <summary>スキルリールの中心Y座標</summary>
	public static float reelCenterY { get; private set; }

	/// <summary>
	/// Reel slot of the centred button, counted from 1 as GetCenterSkillButton expects. Init
	/// centres whichever list item has this index.
	/// </summary>
	private int m_centerIndex = 2;
	/// <summary>
	/// Result of work.CanUseItem from the last status change. It is reset to true when the member
	/// comes back to life.
	/// </summary>
	private bool m_canUseItem = true;
	/// <summary>
	/// Cached alive flag. The isAlive getter prefers the live hp when the two differ.
	/// </summary>
	private bool m_alive = true;
	/// <summary>
	/// Starts at SkillNumMax so loops bounded by ValidSkillCount reach every button before
	/// UpdateMemberSkill counts them. The unload paths reset it to this value.
	/// </summary>
	private int m_validSkillCount = SkillNumMax;
	/// <summary>ステータス異常/死亡以外で行動可能か</summary>
	public bool canAction = true;
	/// <summary>
	/// Backing fields for canTouchSkillButton, extCanTouchSkillButton and canTouchSkillList. Each
	/// setter ANDs its input with isAlive and !m_result before storing it.
	/// </summary>
	private bool m_canTouchButton = false;
	private bool m_extCanTouchSkillButton = true;
	private bool m_canTouchList = false;
	/// <summary>
	/// Set by Pause and cleared by Resume. The auto-use and auto-move coroutines wait while it is
	/// true, and requestArrowDisp ignores calls while it is set.
	/// </summary>
	private bool m_pause = false;
	/// <summary>
	/// True once SetResultMode runs. The touch setters and autoPlaySkillList then always store
	/// false, and UpdateVisible treats the member as absent.
	/// </summary>
	private bool m_result = false;
	/// <summary>
	/// Backing field for autoPlaySkillList. While true, the list stays untouchable even if
	/// m_canTouchList allows touch.
	/// </summary>
	private bool m_autoPlaySkillList = false;

	/// <summary>
	/// Each of these wraps a loaded prefab whose gameObject stays null until Init instantiates it.
	/// </summary>
	private nguiObject m_objChara = null;
	private euiIconStatus m_iconStatusA = null;
	private euiIconStatus m_iconStatusB = null;
	private euiBattleSkillButton[] m_skillButtons = null;
	private nguiObject m_objArrow = null;
	private nguiObject m_objFrameBack = null;

	/// <summary>
	/// m_gaugeExp is created by Load only when the member belongs to the local user, or when no
	/// member is found yet.
	/// </summary>
	private euiGauge m_gaugeHP = null;
	private euiGauge m_gaugeExp = null;

	/// <summary>
	/// Dimming overlay drawn over the skill list. The Fade methods choose its colour and level.
	/// </summary>
	private euiBattleFade m_fade = null;

	/// <summary>
	/// Effects parented to the list panel: charge glow, touch ready, skill start. m_efHeal sits on
	/// the face image instead.
	/// </summary>
	private nguiObject m_efSkillCharge = null;
	private nguiObject m_efSkillTouch = null;
	private nguiObject m_efSkillUse = null;
	private nguiObject m_efHeal = null;

	/// <summary>
	/// Scrolling list that holds the skill buttons. It is created once per load by CreateSkillList,
	/// and Init only clears it on later calls.
	/// </summary>
	private SkillListPanel m_listSkill = null;

	/// <summary>
	/// Loaders for the six discharge textures, in SkillTouchTexture order.
	/// </summary>
	private nguiLoaderBase[] m_skillTouchTextures = null;

	/// <summary>
	/// Running shake coroutine and the seconds elapsed in it.
	/// </summary>
	private IEnumerator m_shakeCor = null;
	private float m_shakeTime = 0f;

	/// <summary>
	/// Member currently shown. Null means an empty slot, which hides the info and reel.
	/// </summary>
	private entityMember m_member = null;
	/// <summary>
	/// Exp value the exp gauge animates from. OnEndExpUpdate advances it to the member's current
	/// exp.
	/// </summary>
	private int m_expPrev = 0;
	private IEnumerator m_expUpdate = null;

	/// <summary>
	/// The up and down arrow transforms, and the visibility UpdateArrowVisible last chose for them,
	/// kept so Resume can restore them after Pause hid them.
	/// </summary>
	private Transform m_arrowU = null;
	private Transform m_arrowD = null;
	private bool m_arrowVisibleU = false;
	private bool m_arrowVisibleD = false;

	/// <summary>
	/// Scratch vector for OnMoveListItem. Only its x and y are ever written.
	/// </summary>
	private Vector3 temp_btnScale;

	#region Data:Field
	// 隙間を埋める用、スキル生成用束縛
	private euiBattleWindow windowUI;
	/// <summary>
	/// Info node found once in Init. It carries the touch event and the BoxCollider that
	/// setupCharaSelectFromState toggles.
	/// </summary>
	private Transform m_charaInfo;
	/// <summary>
	/// Component added by Init that recolours the character and HP gauge from the member's HP.
	/// </summary>
	private BattleCharaColorUpdater colorUpdater = null;
	/// <summary>
	/// Last black and red dim levels. Zero means that dim is off, and FadeIn uses these to decide
	/// what to restore.
	/// </summary>
	private float m_fadeBlack;
	private float m_fadeRed;
	/// <summary>
	/// Charge carried over from a continue. While set, SetSkill and SetSkillOrbInfo copy each
	/// slot's charged time, and UpdateMemberSkill clears it at the end.
	/// </summary>
	private CharaUIContinueData? continueData = null;
	#endregion Data:Field

	#region Skill:SkillListGenerate
	/// <summary>
	/// Skill orbs gathered from protector and class data, stored by slot.
	/// </summary>
	private class CreateSkills
	{
		public infoSkillOrb[] skills = new infoSkillOrb[addSkillNum];
		
		/// <summary>
		/// Indexes at or past the array length are ignored, so the sixth class entry and beyond
		/// never get stored.
		/// </summary>
		public void Set(int index, infoSkillOrb skill)
		{
			if (index < skills.Length) {
				skills[index] = skill;
			}
		}

		/// <summary>
		/// Returns null for an index past the array length.
		/// </summary>
		public infoSkillOrb Get(int index)
		{
			if (index < skills.Length) {
				return skills[index];
			}
			return null;
		}

		/// <summary>
		/// True only for an in-range slot that holds an orb.
		/// </summary>
		public bool HasValid(int index)
		{
			if (index < skills.Length && skills[index] != null)
			{
				return true;
			}
			return false;
		}
	}
	/// <summary>
	/// Built on the first UpdateMemberSkill and kept until the instance is destroyed.
	/// </summary>
	private CreateSkills createSkills = null;
	#endregion

	/// <summary>有効なスキルの数</summary>
	private int ValidSkillCount { get { return m_validSkillCount; } }

	#region Skill:Bounce
	/// <summary>
	/// スキルページ跳ね返り用セーブオブジェクト
	/// もし復帰したら、中身の初期化有効かも
	/// </summary>
	/// <param name="tmpData"></param>
	#region ContinueMethod
	public void SetContinueData(ref CharaUIContinueData tmpData) {
		// Stored as a nullable value. The next UpdateMemberSkill reads it when the skills are
		// assigned.
		continueData = tmpData;
	}
	public void UnSetContinueData() {
		continueData	= null;
	}
	/// <summary>
	/// Captures each button's realTime by button index so SetContinueData can restore the charge in
	/// the same slots later.
	/// </summary>
	public CharaUIContinueData StoreCharaUIContinueData()
	{
		// An unloaded panel returns the identity data, so nothing is restored from it.
		CharaUIContinueData result = CharaUIContinueData.Identity();
		if(isEnable == false) {
			return result;
		}

		for (int i = 0; i < m_skillButtons.Length; i++)
		{
			// 溜まっている秒数を取得して格納
			result.skillGaugeChargedTime[i] = m_skillButtons[i].realTime;
		}

		return result;
	}
	#endregion
	#endregion
	#region Load
	/// <summary>
	/// 読み込み開始
	/// </summary>
	public void Load(int order)
	{
		// Set before the buttons are created, because each button receives partyOrder at creation.
		partyOrder = order;

		// Each part is created only while its field is null, so a second Load after a partial
		// unload recreates only what was released.
		if (m_objChara == null)
		{
			m_objChara = LoadObject("Battle_Chara_UI");
		}

		if (m_iconStatusA == null)
		{
			m_iconStatusA = AddLayout<euiIconStatus>();
			m_iconStatusA.Load();
		}

		if (m_iconStatusB == null)
		{
			m_iconStatusB = AddLayout<euiIconStatus>();
			m_iconStatusB.Load();
		}

		if (m_skillButtons == null)
		{
			// All 11 buttons are created whether or not the member has that many skills. Empty
			// ones are removed from the list later.
			m_skillButtons = new euiBattleSkillButton[SkillNumMax];
			for (int i = 0; i < SkillNumMax; ++i)
			{
				m_skillButtons[i] = AddLayout<euiBattleSkillButton>();
				m_skillButtons[i].partyOrder = partyOrder;
				m_skillButtons[i].Load();
			}
		}

		if (m_objArrow == null)
		{
			m_objArrow = LoadObject("Battle_Arrow_UI");
		}

		if (m_objFrameBack == null)
		{
			m_objFrameBack = LoadObject("Battle_Frame_Back_UI");
		}

		if (m_gaugeHP == null)
		{
			m_gaugeHP = AddLayout<euiGauge>();
			m_gaugeHP.Load(euiGauge.GaugeType.HP);
		}

		// The exp gauge is created only for the local user's own member, and only once.
		bool showExp = (m_gaugeExp == null);
		// Only the local party is looked up here, and only to decide whether an exp gauge is
		// needed.
		entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember((int)eMISSION_PARTY_NUM.MY, partyOrder);
		if (member != null && showExp)
		{
			showExp = (member.userid == SingletonMonoBehaviour<dbUser>.instance.GetUserCode());
		}
		// showExp stays true when no member exists, so the gauge is then still created.
		if (showExp)
		{
			m_gaugeExp = AddLayout<euiGauge>();
			m_gaugeExp.Load(euiGauge.GaugeType.EXP);
		}

		if (m_efSkillCharge == null)
		{
			m_efSkillCharge = LoadObject("ef_SkillShine");
		}

		if (m_efSkillTouch == null)
		{
			m_efSkillTouch = LoadObject("ef_SkillReady");
		}

		if (m_efSkillUse == null)
		{
			m_efSkillUse = LoadObject("ef_SkillStart");
		}

		if (m_efHeal == null)
		{
			m_efHeal = LoadObject("ef_heal01");
		}

		if (m_skillTouchTextures == null)
		{
			// One loader per texture name, in the same order, so index i matches
			// SkillTouchTexture[i] and SkillTouchColor[i].
			m_skillTouchTextures = new nguiLoaderBase[SkillTouchTexture.Length];
			// The touch textures are loaded only to keep them cached. Each loader is released once
			// loaded, and SetupSkillEffectImage later fetches the asset by name.
			m_skillTouchTextures[0] = SingletonMonoBehaviour<nguiResourceMng>.instance.Load(SkillTouchTexture[0], eUIResType.Texture, loadPriority);
			m_skillTouchTextures[1] = SingletonMonoBehaviour<nguiResourceMng>.instance.Load(SkillTouchTexture[1], eUIResType.Texture, loadPriority);
			m_skillTouchTextures[2] = SingletonMonoBehaviour<nguiResourceMng>.instance.Load(SkillTouchTexture[2], eUIResType.Texture, loadPriority);
			m_skillTouchTextures[3] = SingletonMonoBehaviour<nguiResourceMng>.instance.Load(SkillTouchTexture[3], eUIResType.Texture, loadPriority);
			m_skillTouchTextures[4] = SingletonMonoBehaviour<nguiResourceMng>.instance.Load(SkillTouchTexture[4], eUIResType.Texture, loadPriority);
			m_skillTouchTextures[5] = SingletonMonoBehaviour<nguiResourceMng>.instance.Load(SkillTouchTexture[5], eUIResType.Texture, loadPriority);
			// The callback runs when each texture finishes loading.
			for (int i = m_skillTouchTextures.Length - 1; 0 <= i; --i)
			{
				m_skillTouchTextures[i].RegisterCallBackOnLoaded(OnLoadedTexture);
			}
		}

		if (m_fade == null)
		{
			m_fade = AddLayout<euiBattleFade>();
			m_fade.Load();
		}
	}

	/// <summary>
	/// Load-completion callback for the touch textures. The base loader is cast to nguiLoader for
	/// Release.
	/// </summary>
	private void OnLoadedTexture(nguiLoaderBase loader)
	{
		if(loader != null)
		{
			SingletonMonoBehaviour<nguiResourceMng>.instance.Release(loader as nguiLoader);
		}
	}
	#endregion

	#region Unload
	/// <summary>
	/// 開放
	/// </summary>
	public override void Unload()
	{
		// Per-member parts go through the shared routine first. The gauges, effects, touch
		// textures and main objects that UnloadForResult also touches are released here
		// afterwards.
		UnloadExceptCommons();	// メンバー個別をまとめると不具合が出るので変更

		if (m_gaugeHP != null)
		{
			m_gaugeHP.Unload();
			m_gaugeHP = null;
		}
		if (m_gaugeExp != null)
		{
			m_gaugeExp.Unload();
			m_gaugeExp = null;
		}

		// Effects and textures are released after the per-member parts, so no stopped coroutine is
		// left holding them.
		UnloadObject(ref m_efSkillCharge);
		UnloadObject(ref m_efSkillTouch);
		UnloadObject(ref m_efSkillUse);
		UnloadObject(ref m_efHeal);

		if (m_skillTouchTextures != null)
		{
			for (int i = m_skillTouchTextures.Length - 1; 0 <= i; --i)
			{
				if (m_skillTouchTextures[i] != null)
				{
					SingletonMonoBehaviour<nguiResourceMng>.instance.Unload(m_skillTouchTextures[i]);
				}
			}
			m_skillTouchTextures = null;
		}

		// The character, arrow and back-frame objects are unloaded only here and in
		// UnloadForResult.
		UnloadObject(ref m_objChara);
		UnloadObject(ref m_objArrow);
		UnloadObject(ref m_objFrameBack);

		if (m_fade != null)
		{
			m_fade.Unload();
		}

		// The base class unload runs last, after every child part has been released.
		base.Unload();
		return;
	}

	/// <summary>
	/// コモン以外のメンバー個別の開放
	/// </summary>
	private void UnloadExceptCommons()
	{
		// Coroutines are stopped before the buttons and list they work on are unloaded.
		FinalizeQuickChargeEffect();

		UnloadItemIconSprites();
		UnloadPlayerIcon();
		StopShakeCharaInfo();
		StopSetItemIcon();
		StopAutoUseSkill();
		StopAutoMoveSkillButton();

		if (m_skillButtons != null)
		{
			for (int i = 0; i < SkillNumMax; ++i)
				if (m_skillButtons[i] != null) {
					m_skillButtons[i].Unload();
				}
			m_skillButtons = null;
			// The counts are reset together with the buttons. beforeCheckSkillCount 0 makes the
			// first UpdateSkillList after a reload rebuild the list instead of skipping.
			m_validSkillCount = SkillNumMax;
			beforeCheckSkillCount = 0;
		}
		if (m_listSkill != null)
		{
			m_listSkill.Unload();
			m_listSkill = null;
		}
		// The item icon is a child of the list panel unloaded above, so only the reference is
		// dropped. The next Init creates a new icon.
		m_itemIcon = null;
		if (m_iconStatusA != null)
		{
			m_iconStatusA.Unload();
			m_iconStatusA = null;
		}
		if (m_iconStatusB != null)
		{
			m_iconStatusB.Unload();
			m_iconStatusB = null;
		}
		// Dropping the info node and the member makes the next Init register its touch event
		// again, and makes the next UpdateMember take a fresh exp baseline.
		m_charaInfo = null;
		m_member = null;
		UnSetContinueData(); // 継続データ削除
		StopWaitLoad();
	}
	#endregion

	#region LoadState
	/// <summary>
	/// True when every part that exists has loaded. Null parts are skipped, so after a partial
	/// unload this reports only on what remains.
	/// </summary>
	public override bool isLoaded
	{
		get
		{
			if (m_objChara != null && !m_objChara.isLoaded)
			{
				return false;
			}
			if (m_iconStatusA != null && !m_iconStatusA.isLoaded)
			{
				return false;
			}
			if (m_iconStatusB != null && !m_iconStatusB.isLoaded)
			{
				return false;
			}
			if (m_skillButtons != null)
			{
				for (int i = 0; i < SkillNumMax; ++i)
				{
					if (m_skillButtons[i] != null && !m_skillButtons[i].isLoaded)
					{
						return false;
					}
				}
			}
			if (m_objArrow != null && !m_objArrow.isLoaded)
			{
				return false;
			}
			if (m_objFrameBack != null && !m_objFrameBack.isLoaded)
			{
				return false;
			}
			if (m_gaugeHP != null && !m_gaugeHP.isLoaded)
			{
				return false;
			}
			if (m_gaugeExp != null && !m_gaugeExp.isLoaded)
			{
				return false;
			}
			if (m_efSkillCharge != null && !m_efSkillCharge.isLoaded)
			{
				return false;
			}
			if (m_efSkillTouch != null && !m_efSkillTouch.isLoaded)
			{
				return false;
			}
			if (m_efSkillUse != null && !m_efSkillUse.isLoaded)
			{
				return false;
			}
			if (m_efHeal != null && !m_efHeal.isLoaded)
			{
				return false;
			}
			if (m_skillTouchTextures != null)
			{
				for (int i = m_skillTouchTextures.Length - 1; 0 <= i; --i)
				{
					if (m_skillTouchTextures[i] != null && !m_skillTouchTextures[i].isLoaded)
					{
						return false;
					}
				}
			}
			// The item sprite is checked only while an item id is set.
			if (!string.IsNullOrEmpty(m_itemId) && !IsLoadedSprite(m_itemId))
			{
				return false;
			}
			if (m_fade != null && !m_fade.isLoaded)
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// True as soon as any existing part, including the item sprite, reports an error.
	/// </summary>
	public override bool isError
	{
		get
		{
			if (m_objChara != null && m_objChara.isError)
			{
				return true;
			}
			if (m_iconStatusA != null && m_iconStatusA.isError)
			{
				return true;
			}
			if (m_iconStatusB != null && m_iconStatusB.isError)
			{
				return true;
			}
			if (m_skillButtons != null)
			{
				for (int i = 0; i < SkillNumMax; ++i)
				{
					if (m_skillButtons[i] != null && m_skillButtons[i].isError)
					{
						return true;
					}
				}
			}
			if (m_objArrow != null && m_objArrow.isError)
			{
				return true;
			}
			if (m_objFrameBack != null && m_objFrameBack.isError)
			{
				return true;
			}
			if (m_gaugeHP != null && m_gaugeHP.isError)
			{
				return true;
			}
			if (m_gaugeExp != null && m_gaugeExp.isError)
			{
				return true;
			}
			if (m_efSkillCharge != null && m_efSkillCharge.isError)
			{
				return true;
			}
			if (m_efSkillTouch != null && m_efSkillTouch.isError)
			{
				return true;
			}
			if (m_efSkillUse != null && m_efSkillUse.isError)
			{
				return true;
			}
			if (m_efHeal != null && m_efHeal.isError)
			{
				return true;
			}
			if (m_skillTouchTextures != null)
			{
				for (int i = m_skillTouchTextures.Length - 1; 0 <= i; --i)
				{
					if (m_skillTouchTextures[i] != null && m_skillTouchTextures[i].isError)
					{
						return true;
					}
				}
			}
			if (!string.IsNullOrEmpty(m_itemId) && IsErrorSprite(m_itemId))
			{
				return true;
			}
			if (m_fade != null && m_fade.isError)
			{
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Passes one priority to every part that is still loading, including the touch textures and
	/// the item sprite.
	/// </summary>
	public override void ChangeLoadPriority(int pri)
	{
		uiUtil.ChangeLoadPriority(m_objChara, pri);
		if (m_iconStatusA != null)
		{
			m_iconStatusA.ChangeLoadPriority(pri);
		}
		if (m_iconStatusB != null)
		{
			m_iconStatusB.ChangeLoadPriority(pri);
		}
		if (m_skillButtons != null)
		{
			for (int i = 0; i < SkillNumMax; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					m_skillButtons[i].ChangeLoadPriority(pri);
				}
			}
		}
		uiUtil.ChangeLoadPriority(m_objArrow, pri);
		uiUtil.ChangeLoadPriority(m_objFrameBack, pri);
		if (m_gaugeHP != null)
		{
			m_gaugeHP.ChangeLoadPriority(pri);
		}
		if (m_gaugeExp != null)
		{
			m_gaugeExp.ChangeLoadPriority(pri);
		}
		uiUtil.ChangeLoadPriority(m_efSkillCharge, pri);
		uiUtil.ChangeLoadPriority(m_efSkillTouch, pri);
		uiUtil.ChangeLoadPriority(m_efSkillUse, pri);
		uiUtil.ChangeLoadPriority(m_efHeal, pri);
		if (m_skillTouchTextures != null)
		{
			for (int i = m_skillTouchTextures.Length - 1; 0 <= i; --i)
			{
				if (m_skillTouchTextures[i] != null)
				{
					SingletonMonoBehaviour<nguiResourceMng>.instance.ChangePriority(m_skillTouchTextures[i] as nguiLoader, pri);
				}
			}
		}
		if (!string.IsNullOrEmpty(m_itemId))
		{
			euiLayoutBase.ChangeSpriteLoadPriority(m_itemId, pri);
		}
		if (m_fade != null)
		{
			m_fade.ChangeLoadPriority(pri);
		}
	}
	#endregion

	#region Init
	/// <summary>
	/// 初期化
	/// </summary>
	public void Init(euiBattleWindow windowUI, float charaInfoHeight, float skillListHeight)
	{
		// Kept for skill orders, active-frame updates, the party number and the info touch
		// handler.
		this.windowUI = windowUI;
		// Cleared so a panel re-initialised after a result shows and accepts touch again.
		m_result = false;

		if (m_objChara != null)
		{
			// Instantiation, animation setup and the event callback run only the first time. Later
			// Init calls reuse the object.
			if (m_objChara.gameObject == null)
			{
				m_objChara.Instantiate(m_transform);
				uiUtil.InitAnim(m_objChara.transform, new string[] { "idle_out", "open", "close", "idle", "idle2" });
				uiUtil.RegisterAnimCallBack(m_objChara.transform, OnAnimEvent);
			}
			if (m_objChara.gameObject != null)
			{
				Transform offset = m_objChara.transform.FindChild("Offset");
				if (offset != null)
				{
					// The info node is located once. Its touch handler goes to windowUI, and
					// EndSelectChara starts it unselectable.
					if (m_charaInfo == null)
					{
						m_charaInfo = offset.FindChild("Chara_Info");
						euiButton.AddTouchEvent(m_charaInfo, windowUI.OnTouchCharaInfo);
						EndSelectChara();
					}
					if (m_charaInfo != null)
					{
						Transform hpOffset = m_charaInfo.FindChild("St_HP_Offset");
						if (hpOffset != null)
						{
							// The HP values come from the party windowUI shows, which may differ
							// from the local party used in Load.
							entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember(windowUI.partyNum, partyOrder);
							if (m_gaugeHP != null)
							{
								// The gauge is reset and then set from the member without
								// animation, so it opens already showing the current HP.
								m_gaugeHP.Init(0, 1, 1, null, -1f);
								euiGaugeUtil.SetValueHP(m_gaugeHP, member, false, 1);
								uiUtil.SetParent(m_gaugeHP.trans, hpOffset);
								uiUtil.SetDepth(m_gaugeHP.trans, GaugeDepth);
								m_gaugeHP.trans.localPosition = new Vector3(0f, 4f);
								// Added to the gauge object only when it is missing.
								NGUITools.AddMissingComponent<BattleEffectPauseListener>(m_gaugeHP.gameObject);
								// Frame step for the HP gauge. HpGaugeCalculateAction scales it by
								// battle speed.
								m_gaugeHP.RegisterGaugeCalculateAction(HpGaugeCalculateAction);
								m_gaugeHP.Disp();
								if (m_iconStatusB != null)
								{
									// Row B is parented to the HP gauge so it follows the gauge.
									// Row A is parented to the info node below.
									uiUtil.SetParent(m_iconStatusB.trans, m_gaugeHP.trans);
									m_iconStatusB.trans.localPosition = new Vector3(-StatusIconSize * euiIconStatus.IconMax / 2f, StatusIconBY);
									m_iconStatusB.iconSize = StatusIconSize;
									m_iconStatusB.iconDepth = StatusIconDepth;
									m_iconStatusB.Disp();
								}
							}
							if (m_gaugeExp != null)
							{
								// The exp gauge is filled now but hidden. SetResultMode shows it
								// on the result screen.
								m_gaugeExp.Init(0, 1, 1, "CHARACTER_EXP_BARUP", GAMEDEFINE.TIME_MIN_EXP_SE_PLAYTIME);
								euiGaugeUtil.SetValueExp(m_gaugeExp, member, false);
								uiUtil.SetParent(m_gaugeExp.trans, hpOffset);
								m_gaugeExp.trans.localPosition = new Vector3(0f, GaugeExpY);
								m_gaugeExp.DispOff();
							}
						}
						if (m_iconStatusA != null)
						{
							uiUtil.SetParent(m_iconStatusA.trans, m_charaInfo);
							m_iconStatusA.trans.localPosition = new Vector3(-StatusIconSize * euiIconStatus.IconMax / 2f, StatusIconAY);
							m_iconStatusA.iconSize = StatusIconSize;
							m_iconStatusA.iconDepth = StatusIconDepth;
							m_iconStatusA.Disp();
						}
						// The heal effect goes under the face image, drawn StatusIconDepth queues
						// above the scene, and starts hidden until EffectHeal.
						Transform charaImage = m_charaInfo.FindChild("Pr_Chara");
						if (charaImage != null && m_efHeal != null)
						{
							if (m_efHeal.gameObject == null)
							{
								m_efHeal.Instantiate(charaImage);
								EffectUtil.SetRenderQueue(m_efHeal.transform, scene.renderQueue + StatusIconDepth);
								EffectUtil.CreateNewMaterial(m_efHeal.transform);
							}
							SetEffectActive(m_efHeal, false);
						}
					}

					// AddMissingComponent reuses an existing updater on re-Init. It is pointed at
					// the character root and the HP gauge's Gauge_UI child.
					colorUpdater = NGUITools.AddMissingComponent<BattleCharaColorUpdater>(gameObject);
					Transform hpGauge = null;
					if (m_gaugeHP != null)
					{
						hpGauge = m_gaugeHP.trans.FindChild("Gauge_UI");
					}
					colorUpdater.InitializeUpdater(m_objChara.transform, hpGauge);

					// The reel sprite is resized to the requested list height, and reelCenterY is
					// computed here. The clip rectangle and back frame below read reelCenterY, so
					// this must run first.
					Transform reel = offset.FindChild("Reel_Info/Reel");
					if (reel != null)
					{
						EarthUISprite reelSprite = reel.GetComponent<EarthUISprite>();
						if (reelSprite != null)
						{
							float reelScaleY = reel.localScale.y;
							// This centres the reel under the skill list. Example: with
							// skillListHeight 400, sprite height 300 and scale 1, reelCenterY is
							// -239 - (400 - 300) / 2 = -289.
							reelCenterY = SkillListY - (skillListHeight - reelSprite.height * reelScaleY) / 2f;
							int reelHeight = reelSprite.height;
							// The sprite height is divided by its Y scale, so the scaled height
							// matches skillListHeight. A zero scale gives height 0 instead of
							// dividing by zero.
							reelSprite.height = (reelScaleY != 0f) ? Mathf.RoundToInt(skillListHeight / reelScaleY) : 0;
							EarthUISprite emptyWindow = uiUtil.FindComponent<EarthUISprite>(offset, "Empty_Frame/Window");
							if (emptyWindow != null)
							{
								// The empty frame grows by the same number of pixels the reel
								// grew, so both stay the same length.
								emptyWindow.height += reelSprite.height - reelHeight;
							}
							// 自分の操作キャラには選択枠を出す
							if (Multi.Enable && SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara(Index.GetIndex(partyOrder, false)))
							{
								Transform select = offset.FindChild("Select");
								if (select != null)
								{
									uiUtil.SetActive(select, true);
									EarthUISprite selectSprite = select.GetComponent<EarthUISprite>();
									if (selectSprite != null)
									{
										float selectScaleY = select.localScale.y;
										// The select frame covers the character info (less 5 px)
										// plus the reel, both expressed in the frame's unscaled
										// units.
										selectSprite.height = (selectScaleY != 0f) ? Mathf.RoundToInt((charaInfoHeight - 5f) / selectScaleY + reelSprite.height) : 0;
									}
								}
							}
						}
					}
				}
				// The character object is left inactive after layout. UpdateVisible plays its open
				// animation when the panel is shown.
				uiUtil.SetActive(m_objChara.gameObject, false);
			}
		}

		// The list is created once per load. Later calls empty it and add the buttons again.
		if (m_listSkill == null)
		{
			nguiListInfo listInfo = new nguiListInfo();
			listInfo.xNum = 1;
			// The clip rectangle is centred on reelCenterY and trimmed by the 10 px padding so
			// buttons do not draw over the reel edges.
			listInfo.clipRange = new Vector4(SkillListX, reelCenterY, SkillListW, skillListHeight - SkillListPaddingY);
			listInfo.softness = Vector2.zero;
			listInfo.pivot = UIWidget.Pivot.TopLeft;
			listInfo.addPos = eNguiListAddPos.BottomRight;
			listInfo.sortByIndex = true;
			listInfo.fitItem = true;
			// The list renders StatusIconDepth queues above the scene.
			m_listSkill = CreateSkillList("SkillList", m_transform, listInfo, scene.renderQueue + StatusIconDepth);
		}
		else
		{
			m_listSkill.RemoveAll();
		}

		// Item whose index equals m_centerIndex, fitted to the centre after layout.
		nguiListItem centerItem = null;
		if (m_skillButtons != null)
		{
			// Every button gets the same slot size, 116 x 110 units.
			Bounds bounds = new Bounds(Vector3.zero, new Vector3(SkillListW, SkillBtnH));
			for (int i = 0; i < SkillNumMax; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					// isInit is read before Init runs, so firstInit is true only on a button's
					// first Init.
					bool firstInit = !m_skillButtons[i].isInit;
					m_skillButtons[i].Init(windowUI);
					// On a re-Init, buttons with no skill are left out of the list. On the first
					// Init every button is added, because skillOrbId is not yet assigned.
					if (m_skillButtons[i].skillOrbId == 0L && !firstInit)
					{
						continue;
					}
					nguiListItem item = m_listSkill.Add(m_skillButtons[i].gameObject, bounds, 0);
					if (item.index == m_centerIndex)
					{
						centerItem = item;
					}
				}
			}
		}
		// Positions are recalculated before fitting, so the centre item's final position is known.
		// The fit is not animated.
		m_listSkill.Reposition();
		if (centerItem != null)
		{
			m_listSkill.FitItemToCenter(centerItem, false);
		}
		// The list starts hidden, and UpdateVisible shows it once a member exists.
		m_listSkill.DispOff();

		if (m_listSkill != null && m_listSkill.panel != null)
		{
			Transform panelTrans = m_listSkill.panel.transform;
			// The item icon, effects, fade and arrow root are all children of the list panel, and
			// each gets an nguiListItemFixed component.
			if (m_itemIcon == null)
			{
				m_itemIcon = EarthUISprite.Create(panelTrans.gameObject, (Sprite)null);
				m_itemIcon.depth = euiBattleSkillButton.ItemIconDepth;
				m_itemIcon.gameObject.AddComponent<nguiListItemFixed>();
				// The icon coroutine polls until an item id is set, so starting it here with no id
				// is harmless.
				StartSetItemIcon();
			}

			// The three skill effects render in the front window's default queue, in front of the
			// reel.
			int frontRenderQueue = euiSceneRenderQueue.GetDefault<euiBattleWindowFront>();
			if (m_efSkillCharge != null && m_efSkillCharge.gameObject == null)
			{
				m_efSkillCharge.Instantiate(panelTrans);
				EffectUtil.SetRenderQueue(m_efSkillCharge.transform, frontRenderQueue);
				EffectUtil.SetScale(m_efSkillCharge.transform, SkillBtnScaleMax);
				EffectUtil.CreateNewMaterial(m_efSkillCharge.transform);
				m_efSkillCharge.gameObject.AddComponent<nguiListItemFixed>();
			}
			if (m_efSkillTouch != null && m_efSkillTouch.gameObject == null)
			{
				m_efSkillTouch.Instantiate(panelTrans);
				EffectUtil.SetRenderQueue(m_efSkillTouch.transform, frontRenderQueue);
				EffectUtil.SetScale(m_efSkillTouch.transform, SkillBtnScaleMax);
				EffectUtil.CreateNewMaterial(m_efSkillTouch.transform);
				m_efSkillTouch.gameObject.AddComponent<nguiListItemFixed>();
			}
			if (m_efSkillUse != null && m_efSkillUse.gameObject == null)
			{
				m_efSkillUse.Instantiate(panelTrans);
				EffectUtil.SetRenderQueue(m_efSkillUse.transform, frontRenderQueue);
				EffectUtil.SetScale(m_efSkillUse.transform, SkillBtnScaleMax);
				EffectUtil.CreateNewMaterial(m_efSkillUse.transform);
				m_efSkillUse.gameObject.AddComponent<nguiListItemFixed>();
			}

			if (m_fade != null)
			{
				// The fade is 2 units wider than the list (118 against 116) and 2 taller than the
				// clipped height. Example: with skillListHeight 400 it is 118 x 392.
				Vector2 fadeSize = new Vector2(118f, skillListHeight - SkillListPaddingY + 2f);
				m_fade.Init(Vector3.zero, fadeSize, panelTrans);
				m_fade.depth = euiBattleSkillButton.FadeDepth;
				m_fade.gameObject.AddComponent<nguiListItemFixed>();
			}

			if (m_objArrow != null)
			{
				if (m_objArrow.gameObject == null)
				{
					// Arrows get their own root under the list panel, created only the first time.
					Transform arrowRoot = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject("Arrow", scene.layer).transform;
					uiUtil.SetParent(arrowRoot, panelTrans);
					arrowRoot.gameObject.AddComponent<nguiListItemFixed>();
					m_objArrow.Instantiate(arrowRoot);

					// Each arrow sits at the clipped list edge. Example: with skillListHeight 400,
					// arrowY is (400 - 10 - 230) / 2 = 80, so the up arrow is at +81 and the down
					// arrow at -81.
					float arrowY = (skillListHeight - SkillListPaddingY - ArrowHeight) / 2f;
					Transform arrowOffset = m_objArrow.transform.FindChild("Offset/Arrow_Offset1");
					if (arrowOffset != null)
					{
						arrowOffset.localPosition = new Vector3(0f, arrowY + 1f);
						m_arrowU = arrowOffset.FindChild("Arrow");
					}
					arrowOffset = m_objArrow.transform.FindChild("Offset/Arrow_Offset2");
					if (arrowOffset != null)
					{
						arrowOffset.localPosition = new Vector3(0f, -arrowY - 1f);
						m_arrowD = arrowOffset.FindChild("Arrow");
					}
					uiUtil.SetDepth(m_objArrow.transform, euiBattleSkillButton.ArrowDepth);
					uiUtil.InitAnim(m_objArrow.transform, new string[] { "idle_out", "open", "close" });
					uiUtil.RegisterAnimCallBack(m_objArrow.transform, OnAnimEvent);
				}
				// Arrows start inactive. requestArrowDisp shows them once the list becomes
				// touchable.
				uiUtil.SetActive(m_objArrow, false);
			}
		}

		if (m_itemIcon != null)
		{
			uiUtil.SetActive(m_itemIcon.gameObject, false);
		}

		// All three skill effects start hidden on every Init, including re-Init.
		SetEffectActive(m_efSkillCharge, false);
		SetEffectActive(m_efSkillTouch, false);
		SetEffectActive(m_efSkillUse, false);

		if (m_fade != null)
		{
			m_fade.Disp();
		}

		// The back frame is placed on the reel centre when first instantiated. canTouchSkillButton
		// turns it on later.
		if (m_objFrameBack != null)
		{
			if (m_objFrameBack.gameObject == null)
			{
				m_objFrameBack.Instantiate(m_transform);
				m_objFrameBack.transform.localPosition = new Vector3(0f, reelCenterY);
			}
			if (m_objFrameBack.gameObject != null)
			{
				uiUtil.SetActive(m_objFrameBack.gameObject, false);
			}
		}

		// Runs last, so any quick-charge runner left from a previous Init is finalized before a
		// new one replaces it.
		InitializeQuickChargeEffect();
	}

	private float HpGaugeCalculateAction(float force, int frameRate)
	{
		// HP gauge speed scales with battle speed and is spread across frames. Example: with force
		// 60, speed 2 and 30 fps, the step is 4 per frame.
		return force * SingletonMonoBehaviour<system>.instance.speedBattleTrue / frameRate;
	}

	/// <summary>
	/// The panel object's layer is derived from the render queue so the list draws in the right
	/// camera layer. colliderDepth 0 is set on every new panel.
	/// </summary>
	private SkillListPanel CreateSkillList(string name, Transform parent, nguiListInfo info, int renderQueue)
	{
		int layer = euiRenderQueue.ToLayer(renderQueue);
		GameObject panelObject = SingletonMonoBehaviour<nguiMng>.instance.CreateGameObject(name, layer);
		uiUtil.SetParent(panelObject.transform, parent);
		SkillListPanel panel = panelObject.AddComponent<SkillListPanel>();
		panel.Settings(info, renderQueue);
		panel.colliderDepth = 0;
		return panel;
	}
	#endregion

	#region SkillList
	/// <summary>
	/// リストの項目が移動した
	/// </summary>
	public void OnMoveListItem(nguiListItem item, float dis)
	{
		// Buttons shrink linearly with their distance from the centre. At dis 0 the scale is 1.1,
		// at dis 1 it is 0.8, and at dis 2 it is 0.5.
		temp_btnScale.x = -SkillBtnDScale * dis + SkillBtnScaleMax;
		// Width and height share one value, so buttons shrink uniformly.
		temp_btnScale.y = temp_btnScale.x;
		item.trans.localScale = temp_btnScale;

		// Only an item within half a slot of the centre counts as centred. Only that button may be
		// touched, and only while the member is alive and button touch is allowed.
		bool isCenter = Mathf.Abs(dis) < 0.5f;
		if (isCenter)
		{
			centerIndex = item.index;
		}
		isCenter = isCenter && isAlive && m_canTouchButton;
		if (m_skillButtons != null)
		{
			// Only the first ValidSkillCount buttons are searched. The loop stops at the button
			// that owns the moved item.
			for (int i = 0; i < ValidSkillCount; ++i)
			{
				if (m_skillButtons[i] != null && m_skillButtons[i].gameObject == item.gameObject)
				{
					m_skillButtons[i].canTouch = isCenter;
					m_skillButtons[i].dark = !m_skillButtons[i].canTouch;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Reel slot of the centred button. Assigning the same value does nothing.
	/// </summary>
	public int centerIndex
	{
		get {
			return m_centerIndex;
		}
		set {
			if (m_centerIndex != value)
			{
				m_centerIndex = value;
				UpdateArrowVisible();
				// The arrows, charge effect and item icon all follow the newly centred button.
				euiBattleSkillButton button = GetCenterSkillButton();
				UpdateEffectActive(button);
				RequestUpdateIconSprites(button);
				// In multiplayer, centring events are sent only for the local user's own
				// character.
				if (button.onSkillButton != null)
				{
					if (Multi.Enable && !IsUser(SingletonMonoBehaviour<dbUser>.instance.GetUserCode()))
					{
						return;
					}
					button.onSkillButton(button, euiBattleSkillButton.eEventType.OnMoveCenter);
				}
			}
		}
	}

	/// <summary>
	/// With 0 or 1 skills no arrow shows. At slot 1 or at the last slot, one arrow hides, and which
	/// one depends on the scroll direction. Example: with 4 skills and normal direction, slot 1
	/// shows only the up arrow, and slot 4 shows only the down arrow.
	/// </summary>
	private void UpdateArrowVisible()
	{
		int validCount = getValidSkillCount();
		if (validCount <= 1)
		{
			m_arrowVisibleU = false;
			m_arrowVisibleD = false;
		}
		else if (m_centerIndex == 1)
		{
			m_arrowVisibleU = !SkillListScrollDrag.IsReverseScrollDirection;
			m_arrowVisibleD = SkillListScrollDrag.IsReverseScrollDirection;
		}
		else if (m_centerIndex == validCount)
		{
			m_arrowVisibleU = SkillListScrollDrag.IsReverseScrollDirection;
			m_arrowVisibleD = !SkillListScrollDrag.IsReverseScrollDirection;
		}
		else
		{
			m_arrowVisibleU = true;
			m_arrowVisibleD = true;
		}

		// The active state is pushed only when both arrows were found in the prefab.
		if (m_arrowU != null && m_arrowD != null)
		{
			uiUtil.SetActive(m_arrowU.gameObject, m_arrowVisibleU);
			uiUtil.SetActive(m_arrowD.gameObject, m_arrowVisibleD);
		}
	}

	/// <summary>
	/// Counts buttons holding a non-zero orb id across all 11 slots. Returns 0 before Load creates
	/// the buttons.
	/// </summary>
	private int getValidSkillCount()
	{
		if (m_skillButtons == null)
		{
			return 0;
		}
		int count = 0;
		for (int i = 0; i < m_skillButtons.Length; i++)
		{
			if (m_skillButtons[i].skillOrbId != 0L)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// True when exactly one button has an orb, and also when no buttons exist.
	/// </summary>
	private bool isOneSkillOnly()
	{
		if (m_skillButtons == null)
		{
			return true;
		}
		int count = 0;
		for (int i = 0; i < m_skillButtons.Length; i++)
		{
			if (m_skillButtons[i].skillOrbId != 0L)
			{
				count++;
			}
		}
		return count == 1;
	}

	/// <summary>
	/// This only ever hides the charge effect, when the centred button is empty or not yet charged.
	/// Showing it is left to OnChargeSkill.
	/// </summary>
	private void UpdateEffectActive(euiBattleSkillButton button)
	{
		if (button != null)
		{
			if (button.skillOrbId == 0L || !button.charged)
			{
				SetEffectActive(m_efSkillCharge, false);
			}
		}
	}
	#endregion

	#region Member
	public void UpdateMember(entityMember member)
	{
		// A member arriving after an unload also takes a new baseline, because the unload clears
		// m_member.
		if (m_member == null && member != null)
		{
			// The exp baseline is captured only for the first member, so the gauge animates from
			// the exp held at battle start.
			m_expPrev = member.GetExpPoint();
		}
		m_member = member;
		// On the result screen the info and reel visibility are left as SetResultMode set them.
		if (!m_result)
		{
			UpdateMemberExists();
		}
		// A null member only hides the panel. Image, status and skills are left as they were.
		if (member != null)
		{
			UpdateMemberImage();
			UpdateMemberStatus();
			UpdateMemberSkill();
		}
	}

	/// <summary>
	/// For an empty slot, isAlive is forced false. With no member the setter keeps the false, which
	/// turns touch and charge off.
	/// </summary>
	public void UpdateMemberExists()
	{
		bool exists = (m_member != null);
		if (m_objChara != null && m_objChara.transform != null)
		{
			uiUtil.SetActive(m_objChara.transform, "Offset/Chara_Info", exists);
			uiUtil.SetActive(m_objChara.transform, "Offset/Reel_Info", exists);
		}
		if (!exists)
		{
			isAlive = false;
		}
		UpdateVisible();
	}

	/// <summary>
	/// Sets the face sprite from the member's faceImage.
	/// </summary>
	public void UpdateMemberImage()
	{
		if (m_member != null && m_objChara != null && m_objChara.transform != null)
		{
			uiUtil.SetSprite(m_objChara.transform, PathMemberImage, m_member.faceImage, true);
		}
	}

	/// <summary>
	/// Returns null before Init instantiates the character object or when the path is not found.
	/// </summary>
	public Transform GetMemberImage()
	{
		if (m_objChara != null && m_objChara.transform != null)
		{
			return m_objChara.transform.FindChild(PathMemberImage);
		}
		return null;
	}

	/// <summary>
	/// Centre of the face image, for effects aimed at this member. Vector3.zero when the image is
	/// missing.
	/// </summary>
	public Vector3 GetMemberPos()
	{
		Transform image = GetMemberImage();
		if (image != null)
		{
			return uiUtil.GetPointPos(image, uiUtil.Point.Center);
		}
		return Vector3.zero;
	}

	/// <summary>
	/// Refreshes labels, gauges, colour and alive state from m_member. Does nothing for an empty
	/// slot.
	/// </summary>
	public void UpdateMemberStatus()
	{
		if (m_member == null)
		{
			return;
		}

		// On the result screen only the exp gauge animates. Labels and HP keep their last values.
		if (m_result)
		{
			if (m_gaugeExp != null)
			{
				StartExpUpdate();
			}
			return;
		}

		if (m_objChara != null && m_objChara.transform != null)
		{
			uiUtil.SetLabelNum(m_charaInfo, "St_HP_Offset/Num_Label", m_member.hp);
			uiUtil.SetLabelNum(m_charaInfo, "St_LV_Offset/Num_Label", m_member.GetLevel());
			uiUtil.SetLabelText(m_charaInfo, "Pr_Chara/Name Label", m_member.name);
			// The job label shows only when the home screen has job display enabled.
			bool showJob = (m_member != null && Earth.PartyUI.Home.IsJobActivated);
			uiUtil.SetActive(m_charaInfo, "St_LV_Offset/Job_Label", showJob);
			if (showJob)
			{
				Earth.Class.SetShortName(m_charaInfo, "St_LV_Offset/Job_Label", m_member.classid);
			}
			UpdatePlayerIcon();
		}
		// The HP gauge is set with animation here, unlike in Init.
		if (m_gaugeHP != null)
		{
			euiGaugeUtil.SetValueHP(m_gaugeHP, m_member, true, 1);
			euiGaugeUtil.StartAnimHP(m_gaugeHP);
		}
		if (m_gaugeExp != null)
		{
			StartExpUpdate();
		}
		// The colour update is skipped on the result screen. The member is known to be non-null at
		// this point.
		if (colorUpdater != null && !m_result)
		{
			colorUpdater.UpdateColorFromHp(m_member);
		}
		// Setting isAlive after the other updates lets its setter apply touch, charge and fade
		// changes for a death or revival.
		isAlive = (0 < m_member.hp);
	}

	/// <summary>
	/// Both overloads write only the level label. The entityLevel form is used during the exp
	/// animation.
	/// </summary>
	public void UpdateLevelNum(entityMember member)
	{
		UpdateLevelCountImpl(member.GetLevel());
	}

	public void UpdateLevelNum(entityLevel entLevel)
	{
		UpdateLevelCountImpl(entLevel.level);
	}

	/// <summary>
	/// The info node is looked up again by path instead of reading m_charaInfo.
	/// </summary>
	private void UpdateLevelCountImpl(int levelNum)
	{
		if (m_objChara != null && m_objChara.transform != null)
		{
			Transform charaInfo = m_objChara.transform.FindChild("Offset/Chara_Info");
			if (charaInfo != null)
			{
				uiUtil.SetLabelNum(charaInfo, "St_LV_Offset/Num_Label", levelNum);
			}
		}
	}

	/// <summary>
	/// スキルボタンの構成を更新
	/// (ジョブスキル → 武器スキル → 防具スキルの順)
	/// </summary>
	public void UpdateMemberSkill()
	{
		// Builds the reel order: class skills, then weapon orbs, then protector skills, then empty
		// buttons up to 11.
		if (m_member == null)
		{
			return;
		}
		// The local party's member at the same order supplies the userid for the equipment and orb
		// lookups. m_member supplies the equipped ids.
		entityMember member = SingletonMonoBehaviour<dbMember>.instance.GetMember((int)eMISSION_PARTY_NUM.MY, partyOrder);
		if (member == null)
		{
			return;
		}

		// The weapon icon is refreshed on every call, unlike the protector and class icons, which
		// are added only when createSkills is first built.
		long weaponId = m_member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON);
		infoEquipmentUnique weapon = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentWeapon(member.userid, weaponId);
		if (weapon != null && weapon.mEquipment != null)
		{
			AddIconSprite(euiBattleSkillButton.eSkillKind.Weapon, weapon.mEquipment.id);
		}

		// Zero during the rebuild. The final count is written at the end.
		m_validSkillCount = 0;
		// createSkills is built only once per instance, so later UpdateMemberSkill calls reuse the
		// first protector and job setup even after equipment or class changes.
		if (createSkills == null)
		{
			createSkills = new CreateSkills();
			SetupProtectorSkills(member);
			SetupJobSkills(member);
		}

		// Next free button index. It advances only when a slot is filled, so the skills are packed
		// with no gaps.
		int skillIndex = 0;
		// Class skills fill createSkills slots 2-4 and protector skills fill slots 0-1. The reel
		// order is class skills first, then weapon skills, then protector skills.
		for (int i = 2; i < 5; ++i)
		{
			if (createSkills.HasValid(i) && createSkills.skills[i] != null)
			{
				SetSkillOrbInfo(skillIndex, createSkills.skills[i], euiBattleSkillButton.eSkillKind.Class);
				skillIndex++;
			}
		}
		if (weapon != null && weapon.skillOrbIds != null)
		{
			for (int i = 0; i < weapon.skillOrbIds.Length; ++i)
			{
				// A weapon orb id that Earth.Equip reports as none takes no button. Its category
				// comes from the parallel skillOrbCategorys entry.
				if (!Earth.Equip.IsNone(eEQUIPMENT_PART.WEAPON, weapon.skillOrbIds[i]))
				{
					SetWeaponSkill(skillIndex, weapon.skillOrbIds[i], weapon.skillOrbCategorys[i]);
					skillIndex++;
				}
			}
		}
		for (int i = 0; i < 2; ++i)
		{
			if (createSkills.HasValid(i) && createSkills.skills[i] != null)
			{
				SetSkillOrbInfo(skillIndex, createSkills.skills[i], euiBattleSkillButton.eSkillKind.Protector);
				skillIndex++;
			}
		}
		// Every slot after the last skill is cleared to orb id 0, which marks it empty for the
		// counts and the list rebuild.
		for (int i = skillIndex; i < SkillNumMax; ++i)
		{
			SetNullSkill(i);
		}
		m_validSkillCount = skillIndex;

		// Recast speed is fetched from the member's work object after the orbs are assigned.
		UpdateSkillRecastSpeedRate(null);
		// The list is rebuilt before the arrows are updated, because UpdateSkillList changes the
		// centre slot.
		UpdateSkillList();
		UpdateArrowVisible();
		// The continue data is cleared once applied, so a later rebuild does not restore stale
		// charge again.
		UnSetContinueData();
		RequestUpdateIconSprites(GetCenterSkillButton());
	}

	/// <summary>
	/// A protector orb at position i is stored in createSkills slot i. UpdateMemberSkill reads only
	/// slots 0 and 1 as protector skills, and SetupJobSkills runs afterwards and may overwrite
	/// slots 2-4.
	/// </summary>
	private void SetupProtectorSkills(entityMember member)
	{
		// m_member supplies the equipped protector id, and the member argument supplies the owner
		// userid.
		long protectorId = m_member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.PROTECTOR);
		infoEquipmentUnique protector = SingletonMonoBehaviour<dbUser>.instance.GetEquipmentProtector(member.userid, eEQUIPMENT_PART.PROTECTOR, protectorId);
		if (protector == null)
		{
			return;
		}
		if (protector.mEquipment != null)
		{
			AddIconSprite(euiBattleSkillButton.eSkillKind.Protector, protector.mEquipment.id);
		}
		// Each orb is looked up by its category and id from the parallel arrays at the same
		// position.
		for (int i = 0; i < protector.skillOrbIds.Length; ++i)
		{
			infoSkillOrb orb = SingletonMonoBehaviour<dbUser>.instance.GetSkillOrb(member.userid, protector.skillOrbCategorys[i], protector.skillOrbIds[i]);
			if (orb != null && !string.IsNullOrEmpty(orb.skillId))
			{
				entityPassiveSkill passive = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(orb.skillId);
				// Only passives with content 103 give a reel button. The orb is cloned and its
				// skillId is swapped for the passive's action skill, so the stored protector orb
				// stays unchanged.
				if (passive != null && passive.content == 103)
				{
					infoSkillOrb actionOrb = orb.Clone();
					actionOrb.skillId = passive.skillAction;
					actionOrb.mTriggerSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(passive.skillAction);
					createSkills.Set(i, actionOrb);
				}
			}
		}
	}

	/// <summary>
	/// Ignored unless the index is within 0..10 and the button exists and is initialised. The
	/// button's own SetSkillOrb does the assignment.
	/// </summary>
	private void SetSkill(int index, long orbId, eSKILL_CATEGORY orbCategory, euiBattleSkillButton.eSkillKind skillKind)
	{
		if (m_skillButtons != null && 0 <= index && index < SkillNumMax && m_skillButtons[index] != null && m_skillButtons[index].isInit)
		{
			m_skillButtons[index].SetSkillOrb(orbCategory, orbId);
			m_skillButtons[index].skillKind = skillKind;
			if (continueData.HasValue)
			{
				// Charge carried over from a continue restores each slot by its index. This holds
				// only if the skill order matches the order when the charge was saved.
				m_skillButtons[index].chargedTime = continueData.Value.skillGaugeChargedTime[index];
			}
		}
	}

	/// <summary>
	/// Weapon skills keep their category and orb id, and are resolved by the button.
	/// </summary>
	private void SetWeaponSkill(int index, long orbId, eSKILL_CATEGORY orbCategory)
	{
		SetSkill(index, orbId, orbCategory, euiBattleSkillButton.eSkillKind.Weapon);
	}

	/// <summary>
	/// Orb id 0 with the default category and Unknown kind leaves the button empty.
	/// </summary>
	private void SetNullSkill(int index)
	{
		SetSkill(index, 0L, default(eSKILL_CATEGORY), euiBattleSkillButton.eSkillKind.Unknown);
	}

	/// <summary>
	/// Takes an orb already built, as with class and converted protector skills. The kind is set
	/// before the orb is applied.
	/// </summary>
	private void SetSkillOrbInfo(int index, infoSkillOrb orb, euiBattleSkillButton.eSkillKind skillKind)
	{
		if (m_skillButtons != null && 0 <= index && index < SkillNumMax && m_skillButtons[index] != null && m_skillButtons[index].isInit)
		{
			m_skillButtons[index].skillKind = skillKind;
			m_skillButtons[index].SetSkillOrbInfo(orb);
			if (continueData.HasValue)
			{
				m_skillButtons[index].chargedTime = continueData.Value.skillGaugeChargedTime[index];
			}
		}
	}

	/// <summary>
	/// Class skills are read for the class and its class points, and each entry with a tSkill
	/// becomes a level-set orb in slots 2-4.
	/// </summary>
	private void SetupJobSkills(entityMember member)
	{
		AddIconSprite(euiBattleSkillButton.eSkillKind.Class, Earth.Class.GetIconName(member.classid));

		Dictionary<int, entityClassSkillMast> tSkills =
			SingletonMonoBehaviour<dbClassSkillMast>.instance.GetTSkills(member.classid, member.classpoint[(int)member.classid]);
		int count = 0;
		foreach (int key in tSkills.Keys)
		{
			entityClassSkillMast classSkill = tSkills[key];
			if (!string.IsNullOrEmpty(classSkill.tSkill))
			{
				string skillId = classSkill.tSkill;
				// Each class orb gets a fresh runtime unique id, so GetSkillButton(long) can tell
				// it apart from equipment orbs.
				infoSkillOrb orb = new infoSkillOrb(LuaEvent.MissionRuntimeUniqueId.GetNext(), skillId, 1, 0, 0L);
				orb.level = classSkill.tLevel;
				orb.skillId = skillId;
				orb.mTriggerSkill = SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(skillId);
				// The slot is 2 plus the dictionary position, so entries without a tSkill still
				// use up a slot. Only 3 entries fit, because Set ignores any index of 5 or more.
				createSkills.Set(2 + count, orb);
			}
			count++;
		}
	}

	/// <summary>
	/// Removes empty buttons from the reel, hooks scaling on the valid ones, and centres the first
	/// weapon skill, or the first button when there is none.
	/// </summary>
	private void UpdateSkillList()
	{
		if (m_skillButtons == null)
		{
			return;
		}
		if (m_listSkill == null)
		{
			return;
		}
		int validCount = getValidSkillCount();
		// The list is rebuilt only when the number of skills changes. A same-size swap of skills
		// keeps the current list layout and centre.
		if (beforeCheckSkillCount == validCount)
		{
			return;
		}
		beforeCheckSkillCount = validCount;

		for (int i = 0; i < m_skillButtons.Length; i++)
		{
			// Valid buttons get the scale callback, so their size follows the distance from the
			// centre as the reel moves.
			if (m_skillButtons[i].skillOrbId != 0L)
			{
				nguiListItem item = m_skillButtons[i].GetComponent<nguiListItem>();
				if (item != null)
				{
					item.onChangeScale = OnMoveListItem;
				}
			}
			else
			{
				// Empty buttons are taken off the scroll list so the reel cannot stop on a blank
				// slot.
				m_listSkill.Remove(m_skillButtons[i].gameObject);
				m_skillButtons[i].DispOff();
			}
		}
		m_listSkill.Reposition();

		// 武器スキルを中央に合わせる
		int center = 1;
		// Default slot 1, used when no weapon skill is found.
		euiBattleSkillButton centerButton = null;
		// The first weapon-kind button in reel order wins, and center is its 1-based slot.
		for (int i = 0; i < ValidSkillCount; ++i)
		{
			if (m_skillButtons[i] != null && m_skillButtons[i].skillKind == euiBattleSkillButton.eSkillKind.Weapon)
			{
				centerButton = m_skillButtons[i];
				center = i + 1;
				break;
			}
		}
		if (centerButton == null)
		{
			// With no weapon skill present, the reel centres on the first button and centerIndex
			// becomes 1, so the slot is 1-based: button index i maps to centerIndex i + 1.
			centerButton = m_skillButtons[0];
		}
		if (centerButton != null)
		{
			m_listSkill.FitItemToCenter(centerButton.gameObject.GetComponent<nguiListItem>(), false);
		}
		// Zero the field before assigning through the property. The setter only runs its arrow,
		// effect and icon refresh when the value changes, so without this reset a reel that keeps
		// the same centre would skip that refresh.
		m_centerIndex = 0;
		centerIndex = center;
	}

	/// <summary>
	/// Sets every button's recast rate from the member's RECAST parameter. With no work passed, it
	/// is found through the sub-party. Any missing party, chara or work leaves the rates unchanged.
	/// </summary>
	private void UpdateSkillRecastSpeedRate(workObject work = null)
	{
		if (m_skillButtons == null)
		{
			return;
		}
		if (m_member == null)
		{
			return;
		}
		if (work == null)
		{
			SubParty party = SingletonMonoBehaviour<SubPartyMng>.instance.Get(m_member.partynum);
			if (party == null)
			{
				return;
			}
			SubChara chara = party.GetMember(m_member.partyorder);
			if (chara == null)
			{
				return;
			}
			work = chara.GetWorkObject();
		}
		if (work == null)
		{
			return;
		}
		foreach (euiBattleSkillButton button in m_skillButtons)
		{
			// The RECAST work parameter is a percentage. A value of 100 gives a rate of 1.0, and
			// 150 gives 1.5.
			button.recastSpeedRate = work.GetParam(eWORK_PARAM.RECAST) / 100f;
		}
	}
	#endregion

	#region Event

	/// <summary>スキル選択リストの数が変わった</summary>
	private int beforeCheckSkillCount = 0;

	/// 明示的に発動位置に呼ばれた
	/// スキルボタンを自動で発動する
	public void RequestUseSkill(long skillOrbId, eBATTLE_INDEX target)
	{
		// Dropped when button touch is off or the result is showing.
		if (!canTouchSkillButton || m_result)
		{
			return;
		}
		if (m_listSkill == null)
		{
			return;
		}

		// Finds the button holding this orb id. An unknown id ends the request with nothing
		// started.
		euiBattleSkillButton button = GetSkillButton(skillOrbId);

		if (button == null)
		{
			return;
		}
		StartAutoUseSkill(button, target);
	}

	/// 明示的に発動位置に呼ばれた(エネミー行動演出等)
	/// スキルボタンを移動する
	public void RequestMoveSkillButton(long skillOrbId)
	{
		// Unlike RequestUseSkill, this does not check canTouchSkillButton, so the reel can be
		// moved while touch is off.
		if (m_result)
		{
			return;
		}
		if (m_listSkill == null)
		{
			return;
		}
		if (m_listSkill == null)
		{
			return;
		}
		euiBattleSkillButton button = GetSkillButton(skillOrbId);
		
		if (button == null)
		{
			return;
		}
		StartAutoMoveSkillButton(button);
	}
	#endregion


	#region SkillButton
	/// <summary>
	/// Non-null while an auto-use coroutine runs. finalizeAutoUseSkill and StopAutoUseSkill clear
	/// it.
	/// </summary>
	private IEnumerator doAutoUseSkill_;

	/// <summary>オートスキル発動コルーチン開始</summary>
	private void StartAutoUseSkill(euiBattleSkillButton button, eBATTLE_INDEX target)
	{
		// Only one auto-use can run at a time. A second request made while one is running is
		// dropped rather than queued.
		if (doAutoUseSkill_ != null) {
			return;
		}
		if (button == null) {
			return;
		}
		// The user index is derived from partyOrder. The coroutine is kept so StopAutoUseSkill can
		// stop this exact instance.
		doAutoUseSkill_ = DoAutoUseSkill(button, Index.GetIndex(partyOrder, false), target);

		StartCoroutine(doAutoUseSkill_);
	}

	/// <summary>オートスキル発動コルーチン</summary>
	private IEnumerator DoAutoUseSkill(euiBattleSkillButton button, eBATTLE_INDEX user, eBATTLE_INDEX target)
	{// 始めに少し止める
		// The state is checked again after each wait, because the result screen or a hidden button
		// may arrive during the pause or the scroll.
		yield return new WaitForSeconds(0.5f);

		// A button without an nguiListItem cannot be scrolled to, so the run ends at once.
		nguiListItem item = button.gameObject.GetComponent<nguiListItem>();

		if (!CanUseAutoSkill(button) || item == null)
		{
			finalizeAutoUseSkill();
			yield break;
		}

		// A pause during the first wait holds the scroll until Resume.
		if (IsInterrupt()) {
			yield return WaitInterrupt();
		}

		// The scroll is animated, unlike the instant fits in Init and UpdateSkillList.
		m_listSkill.FitItemToCenter(item, true);

		// The skill is fired only after the scroll animation settles on it.
		while (m_listSkill.ViewIsMoving())
		{
			yield return 0;
		}

		//少し止める
		yield return new WaitForSeconds(0.5f);

		// Checked again after the settle and wait, because the button may have been hidden or the
		// result shown meanwhile.
		if (!CanUseAutoSkill(button))
		{
			finalizeAutoUseSkill ();
			yield break;
		}

		// A pause here holds the skill order until Resume.
		if (IsInterrupt ()) {
			yield return WaitInterrupt();
		}

		// スキル発動
		windowUI.RequestSkillOrder(button.skillOrb, user, target);

		// Callback finalize
		this.finalizeAutoUseSkill();
	}

	/// <summary>
	/// True from the moment StartAutoUseSkill accepts a request until the run ends or is stopped.
	/// </summary>
	public bool IsAutoUseSkillRunning() {
		return (doAutoUseSkill_ != null);
	}

	/// <summary>OnAutoUseSkill monitoring finalize</summary>
	private void finalizeAutoUseSkill() {
		// Clearing the field lets the next RequestUseSkill start a new run.
		this.doAutoUseSkill_ = null;
	}
	/// <summary>OnAutoUseSkill monitoring finalize and stop coroutine</summary>
	private void StopAutoUseSkill()
	{
		// Stops the coroutine only if one is held. The field is cleared either way.
		if (this.doAutoUseSkill_ != null) {
			this.StopCoroutine(this.doAutoUseSkill_);
		}
		finalizeAutoUseSkill ();
	}
	// スキル発動インストラクション
	private YieldInstruction WaitInterrupt()
	{
		// Runs DoWaitInterrupt on this component and returns it, so a caller can yield on it until
		// m_pause clears.
		return this.StartCoroutine(this.DoWaitInterrupt());
	}
	// スキル発動インストラクション コルーチン
	private IEnumerator DoWaitInterrupt()
	{
		// Polls once per frame.
		while (this.m_pause) {
			yield return 0;
		}
	}
	private bool IsInterrupt()
	{
		// Pause is the only interrupt checked.
		if (m_pause) {
			return true;
		}
		return false;
	}

	private bool CanUseAutoSkill(euiBattleSkillButton button)
	{
		// An auto action needs the button displayed, windowUI set by Init, and no result screen.
		if(button == null) {
			return false;
		}

		if (!button.IsDisp()) {
			return false;
		}
		if(windowUI == null) {
			return false;
		}
		if(m_result) {
			return false;
		}

		return true;
	}

	/// <summary>スキルのオート移動開始<para>& スキル移動用コルーチン</para></summary>
	private IEnumerator doAutoMoveSkillButtonEnumerator;
	/// <summary>
	/// A new move replaces a running one, unlike auto-use, which drops new requests.
	/// </summary>
	private void StartAutoMoveSkillButton(euiBattleSkillButton button)
	{
		if (button == null) {
			return;
		}
		StopAutoMoveSkillButton ();
		doAutoMoveSkillButtonEnumerator = DoAutoMoveSkillButton(button);

		StartCoroutine(doAutoMoveSkillButtonEnumerator);
	}

	IEnumerator DoAutoMoveSkillButton(euiBattleSkillButton button)
	{
		// No initial wait here, so moves start on the next coroutine step.
		nguiListItem item = button.gameObject.GetComponent<nguiListItem>();

		if (!CanUseAutoSkill(button) || item == null)
		{ 	//	- button 存在チェック terminate move enumerator
			//	- item 存在チェック terminate move enumerator
			finalizeAutoMoveSkillButton();
			yield break;
		}

		if (IsInterrupt ()) {
			yield return WaitInterrupt();
		}

		// The run ends once the animated scroll stops. No skill is fired.
		m_listSkill.FitItemToCenter(item, true);

		while (m_listSkill.ViewIsMoving())
		{
			yield return 0;
		}

		finalizeAutoMoveSkillButton ();
	}
	/// <summary>
	/// True while an auto-move coroutine is held.
	/// </summary>
	public bool IsAutoMoveSkillButtonRunning() {
		return (doAutoMoveSkillButtonEnumerator != null);
	}

	/// <summary>DoAutoMoveSkillButton enumerator finalize</summary>
	private void finalizeAutoMoveSkillButton() {
		this.doAutoMoveSkillButtonEnumerator = null;
	}
	/// <summary>DoAutoMoveSkillButton enumerator finalize and stop coroutine</summary>
	private void StopAutoMoveSkillButton()
	{
		if (this.doAutoMoveSkillButtonEnumerator != null) {
			this.StopCoroutine(this.doAutoMoveSkillButtonEnumerator);
		}
		finalizeAutoMoveSkillButton();
	}

	#endregion

	#region Exp

	/// <summary>
	/// Raised when the exp gauge animation begins.
	/// </summary>
	public System.Action onStartExpAnim;
	/// <summary>
	/// Raised for each level step with the member and the reached level, which may be null.
	/// </summary>
	public System.Action<entityMember, entityLevel> onLevelup;
	/// <summary>
	/// Receives partyOrder when the gauge reports an animation break.
	/// </summary>
	public System.Action<int> onGaugeAnimBreakAction;

	/// <summary>
	/// Any running animation is stopped first, so each call restarts from m_expPrev with the latest
	/// member exp.
	/// </summary>
	private void StartExpUpdate()
	{
		StopExpUpdate();
		// The five callbacks cover end, start, level-up, sync and break.
		m_expUpdate = euiGaugeUtil.StartAnimExp(m_gaugeExp, m_expPrev, m_member, new euiGaugeUtil.ExpAnimActions(OnEndExpUpdate, OnStartGaugeAnim, OnLevelUp, OnSyncLevelup, OnGaugeAnimBreak));
		// Runs on CoroutineMng, so it keeps going whatever the state of this component's own
		// coroutines.
		CoroutineMng.Start(m_expUpdate);
	}

	private void StopExpUpdate()
	{
		if (m_expUpdate != null)
		{
			CoroutineMng.Stop(m_expUpdate);
			m_expUpdate = null;
		}
	}

	/// <summary>
	/// Moving the baseline up means the next animation starts from the exp just reached.
	/// </summary>
	private void OnEndExpUpdate()
	{
		m_expUpdate = null;
		if (m_member != null)
		{
			m_expPrev = m_member.GetExpPoint();
		}
	}

	private void OnStartGaugeAnim()
	{
		if (onStartExpAnim != null)
		{
			onStartExpAnim();
		}
	}

	private void OnGaugeAnimBreak()
	{
		if(onGaugeAnimBreakAction != null)
		{
			onGaugeAnimBreakAction(partyOrder);
		}
	}

	/// <summary>
	/// While this returns true, DoSyncLevelup keeps waiting frame by frame.
	/// </summary>
	public System.Func<bool> syncLevelupFunc;

	/// <summary>
	/// Called by the exp animation per level step. It updates the label, raises onLevelup, records
	/// discovered skills, and returns the level-up effect coroutine for the animation to wait on.
	/// </summary>
	private YieldInstruction OnLevelUp(int beforeExp, int plusExp)
	{
		// No exp gained means no level-up step. Returning null lets the gauge continue at once.
		if (plusExp == 0)
		{
			return null;
		}
		// The level is looked up from the total exp reached, before + plus.
		entityLevel entLevel = SingletonMonoBehaviour<dbLevel>.instance.GetLevel(m_member.classid, beforeExp + plusExp);
		// An exp total with no matching level leaves the label unchanged, and onLevelup still runs
		// with null.
		if (entLevel != null)
		{
			UpdateLevelNum(entLevel);
		}
		if (onLevelup != null)
		{
			onLevelup(m_member, entLevel);
		}

		entityUser user = SingletonMonoBehaviour<dbUser>.instance.GetUser();
		Dictionary<int, entityClassSkillMast> tSkills =
			SingletonMonoBehaviour<dbClassSkillMast>.instance.GetTSkills(m_member.classid, m_member.GetExpPoint());

		// Every trigger and passive skill in the class table read for the member's exp is marked
		// as discovered in the user's reference book.
		foreach(entityClassSkillMast classSkillMast in tSkills.Values)
		{
			user.AddReferenceBookSkillOrbA(SingletonMonoBehaviour<dbTriggerSkill>.instance.Get(classSkillMast.tSkill),
				ReferenceBook.eSTATE.DISCOVERY);
			user.AddReferenceBookSkillOrbP(SingletonMonoBehaviour<dbPassiveSkill>.instance.Get(classSkillMast.pSkill),
				ReferenceBook.eSTATE.DISCOVERY);
		}

		return StartCoroutine(StartLevelUpEffect(beforeExp, plusExp));
	}

	/// <summary>
	/// Plays the level-up display and waits until nguiMng reports it has finished.
	/// </summary>
	private IEnumerator StartLevelUpEffect(int beforeExp, int plusExp)
	{
		SingletonMonoBehaviour<nguiMng>.instance.PlayLvUP(beforeExp, plusExp, partyOrder);
		// Wait one frame so IsPlayLvUP reflects the level-up just requested.
		yield return 0; // レベルアップ表示を呼んでから、PlayLvUP()を見に行く。(INTの影響)
		while (SingletonMonoBehaviour<nguiMng>.instance.IsPlayLvUP())
		{
			yield return 0;
		}
	}

	/// <summary>
	/// Returns null when no sync check is set, so the gauge does not wait.
	/// </summary>
	private YieldInstruction OnSyncLevelup()
	{
		if (syncLevelupFunc == null)
		{
			return null;
		}
		return StartCoroutine(DoSyncLevelup());
	}

	private IEnumerator DoSyncLevelup()
	{
		if(syncLevelupFunc == null)
		{
			yield break;
		}
		// The sync function is polled once per frame.
		while(syncLevelupFunc())
		{
			yield return null;
		}
	}

	/// <summary>exp アニメーション実行中</summary>
	public bool IsExpUpdate()
	{
		return (m_expUpdate != null);
	}
	#endregion

	#region Status
	/// <summary>
	/// 状態の変化を更新
	/// </summary>
	/// <param name="work"></param>
	/// <param name="status"></param>
	public void OnChangeStatus(workObject work, StatusAddition status)
	{
		// Applies a status change: item use, charge and touch permission from the work object,
		// then the status icon rows and the recast rate.
		if (work != null)
		{
			// Updated even on the result screen.
			m_canUseItem = work.CanUseItem();
			if (!m_result)
			{
				// Charge ability drives the list touch, button touch, charge permission and
				// darkening together.
				canAction = work.CanChargeSkill();
				// A status that blocks skill charge also blocks list and button touch and dims the
				// panel red.
				canTouchSkillList = canAction;
				canTouchSkillButton = canAction;
				CanChargeSkillButton(canAction);
				SetSkillButtonDark();
				// A blocking status hides every skill effect, turns the active frame off and dims
				// the panel red.
				if (!canAction)
				{
					FadeStatus();
					windowUI.UpdateActiveSkillFrame(partyOrder, false);
					SetEffectActive(m_efSkillCharge, false);
					SetEffectActive(m_efSkillTouch, false);
					SetEffectActive(m_efSkillUse, false);
				}
				else
				{
					// When charge is allowed again, the red dim is cleared and any black dim is
					// restored by FadeIn.
					FadeInRed();
					windowUI.UpdateActiveSkillFrame(partyOrder, true);
				}
			}
		}

		if (status != null)
		{
			bool isBad = euiIconStatus.IsBad(status);
			// A status with no countdown timing shows -1 as its remaining turns.
			int restTurn = status.entity.IsCountTiming(eStatusChangeTiming.None) ? -1 : status.GetRestTurn();
			// The status rank decides which icon is drawn. The rows receive it as described below.
			int rank = status.GetRank();
			if (m_iconStatusA != null)
			{
				// Good statuses show in icon row A and bad ones in row B. The other row receives
				// rank 0 for this status id.
				m_iconStatusA.SetStatus(status.id, isBad ? 0 : rank, restTurn);
			}
			if (m_iconStatusB != null)
			{
				m_iconStatusB.SetStatus(status.id, isBad ? rank : 0, restTurn);
			}

			// work may be null here, in which case the work object is looked up again.
			UpdateSkillRecastSpeedRate(work);
		}
	}
	/// <summary>
	/// The cook status goes to the good-status row only.
	/// </summary>
	public void AddCookStatus()
	{
		if (m_iconStatusA != null)
		{
			m_iconStatusA.SetCookStatus();
		}
	}
	/// <summary>
	/// Clears both rows. restCook is passed to both rows unchanged.
	/// </summary>
	public void ClearChangeStatus(bool restCook)
	{
		if (m_iconStatusA != null)
		{
			m_iconStatusA.ClearStatus(restCook);
		}
		if (m_iconStatusB != null)
		{
			m_iconStatusB.ClearStatus(restCook);
		}
	}
	public void ClearChangeStatus()
	{
		ClearChangeStatus(false);
	}
	#endregion

	#region SkillIcon
	/// <summary>
	/// One sprite name per skill kind. AddIconSprite fills it and RequestUpdateIconSprites reads it
	/// for the centred button.
	/// </summary>
	private Dictionary<euiBattleSkillButton.eSkillKind, string> itemIconSpriteTable;
	/// <summary>現在のskillKind(スキル補正が同じか判定)</summary>
	private euiBattleSkillButton.eSkillKind currentSkillKind = euiBattleSkillButton.eSkillKind.Unknown;

	/// <summary>
	/// Switches the item icon to the sprite for the centred button's kind. A missing table, button,
	/// Unknown kind, unchanged kind or unmapped kind leaves the icon as it is.
	/// </summary>
	private void RequestUpdateIconSprites(euiBattleSkillButton button)
	{
		if (itemIconSpriteTable == null) {
			return;
		}
		if (button == null) {
			return;
		}
		if (button.skillKind == euiBattleSkillButton.eSkillKind.Unknown) {
			return;
		}
		// The icon is swapped only when the centred button's kind changes. Buttons of the same
		// kind share one icon.
		if (button.skillKind == currentSkillKind) {
			return;
		}
		currentSkillKind = button.skillKind;

		string iconName;
		if (!itemIconSpriteTable.TryGetValue(button.skillKind, out iconName)) {
			return;
		}
		// The itemId setter loads the sprite and restarts the icon coroutine.
		this.itemId = iconName;
	}

	/// <summary>
	/// Records the sprite name for a kind and loads it. The same name again for a kind is a no-op,
	/// and empty names are ignored.
	/// </summary>
	private void AddIconSprite(euiBattleSkillButton.eSkillKind kind, string iconName)
	{
		if (string.IsNullOrEmpty(iconName)) {
			return;
		}
		if (itemIconSpriteTable == null) {
			itemIconSpriteTable = new Dictionary<euiBattleSkillButton.eSkillKind, string>();
		}

		string oldName;
		if (itemIconSpriteTable.TryGetValue(kind, out oldName)) {
			if (iconName == oldName) {
				return;
			}

			// The old sprite for this kind is unloaded before the new one is added, so each kind
			// holds one loaded sprite.
			UnloadSprite(oldName);
			itemIconSpriteTable.Remove(kind);
		}
		itemIconSpriteTable.Add(kind, iconName);
		LoadSprite(iconName);	// EUISpriteLoad
	}

	/// <summary>
	/// Unloads every sprite in the table and drops the table. AddIconSprite recreates it on its
	/// next call.
	/// </summary>
	private void UnloadItemIconSprites()
	{
		if (itemIconSpriteTable == null) {
			return;
		}
		foreach (var kv in itemIconSpriteTable) {
			UnloadSprite(kv.Value);
		}
		itemIconSpriteTable.Clear();
		itemIconSpriteTable = null;
	}
	#endregion

	#region ItemIcon
	private string m_itemId = null;
	private EarthUISprite m_itemIcon = null;
	private IEnumerator m_itemIconCor = null;

	/// <summary>
	/// Changing the id releases the previous sprite through StopSetItemIcon, then loads the new one
	/// and starts the coroutine that applies it.
	/// </summary>
	private string itemId {
		get { return m_itemId; }
		set {
			if (m_itemId != value) {
				StopSetItemIcon();
				m_itemId = value;
				if (!string.IsNullOrEmpty (m_itemId)) {
					LoadSprite (m_itemId);
					StartSetItemIcon ();
				}
			}
		}
	}

	/// <summary>
	/// A second call while one coroutine is held is ignored.
	/// </summary>
	private void StartSetItemIcon()
	{
		if (m_itemIconCor == null)
		{
			m_itemIconCor = SetItemIconCor();
			CoroutineMng.Start(m_itemIconCor);
		}
	}

	/// <summary>
	/// Waits until both an id and the icon exist, waits for the sprite, then applies it at
	/// ItemIconSize and ends.
	/// </summary>
	private IEnumerator SetItemIconCor()
	{
		while (true)
		{
			if (!string.IsNullOrEmpty(m_itemId) && m_itemIcon != null)
			{
				uiUtil.SetActive(m_itemIcon.gameObject, false);

				// The icon is hidden until its sprite finishes loading. A sprite that fails to
				// load stays hidden.
				if (!IsLoadedSprite(m_itemId)) {
					yield return WaitLoadSprite (m_itemId);
				}
				if (!IsErrorSprite(m_itemId))
				{
					uiUtil.SetSprite(m_itemIcon.transform, m_itemId);
					uiUtil.SetSpriteSize(m_itemIcon, ItemIconSize, ItemIconSize);
					UpdateVisibleItemIcon (m_visible);
				}
				// Clearing the field before ending lets a later id change start a new coroutine.
				m_itemIconCor = null;
				yield break;
			}
			// Polls once per frame until an id and icon are available.
			yield return 0;
		}
	}

	/// <summary>
	/// Also unloads the current sprite and clears the id, which the itemId setter relies on to free
	/// the old icon.
	/// </summary>
	private void StopSetItemIcon()
	{
		if (m_itemIconCor != null)
		{
			CoroutineMng.Stop(m_itemIconCor);
			m_itemIconCor = null;
		}
		if (!string.IsNullOrEmpty(m_itemId)) {
			UnloadSprite (m_itemId);
			m_itemId = null;
		}
	}

	/// <summary>
	/// Shows or hides the item icon. While a weapon skill is centred, the icon is also hidden when
	/// no weapon is equipped.
	/// </summary>
	private void UpdateVisibleItemIcon(bool visible)
	{
		if (m_itemIcon == null)
		{
			return;
		}
		bool isVisibleItemIcon = visible;
		if( currentSkillKind == euiBattleSkillButton.eSkillKind.Weapon
			&& (m_member != null) )
		{
			long equipId = m_member.GetEquipmentUniqueId(eEQUIPMENT_SLOT.WEAPON);
			// The weapon icon stays hidden when no weapon is equipped.
			isVisibleItemIcon = isVisibleItemIcon && !Earth.Equip.IsNone(eEQUIPMENT_PART.WEAPON, equipId);
		}
		uiUtil.SetActive(m_itemIcon.gameObject, isVisibleItemIcon);
	}

	#endregion

	#region SkillEffect
	/// <summary>
	/// Tracks whether the charge effect is on, so OnChargeSkill starts its sound and effect only
	/// once.
	/// </summary>
	private bool isPlayingChargeEffect = false;

	/// <summary>
	/// Gives the touch and use effects the discharge texture and colour of the skill category. The
	/// touch effect also gets the texture on Frame_Shine.
	/// </summary>
	private void SetupSkillEffectImage(eBATTLE_SKILL_CATEGORY category)
	{
		int textureIndex = 0;
		switch (category)
		{
			case eBATTLE_SKILL_CATEGORY.ATTACK: textureIndex = 0; break;
			case eBATTLE_SKILL_CATEGORY.DEFENCE: textureIndex = 1; break;
			case eBATTLE_SKILL_CATEGORY.SPECIFIC: textureIndex = 2; break;
			case eBATTLE_SKILL_CATEGORY.SUMMON: textureIndex = 3; break;
			case eBATTLE_SKILL_CATEGORY.RESTORE_HP: textureIndex = 4; break;
			case eBATTLE_SKILL_CATEGORY.RESTORE_STATUS: textureIndex = 5; break;
		}
		// A category not listed falls back to texture and colour 0.
		Texture2D texture = SingletonMonoBehaviour<nguiResourceMng>.instance.GetAsset(SkillTouchTexture[textureIndex], eUIResType.Texture) as Texture2D;

		// The texture is fetched by name from the resource manager, which relies on the loads
		// started in Load.
		if (m_efSkillTouch != null && m_efSkillTouch.transform != null)
		{
			Transform node = m_efSkillTouch.transform.FindChild("ScalingNode");
			if (node != null)
			{
				EffectUtil.SetTexture(node, "discharge", texture);
				EffectUtil.SetTexture(node, "Frame_Shine", texture);
				EffectUtil.SetColor(node, "concentration", SkillTouchColor[textureIndex]);
				EffectUtil.SetColor(node, "Glow_Add", SkillTouchColor[textureIndex]);
			}
		}
		// The use effect has no Frame_Shine node here. Only discharge and the two colours are set.
		if (m_efSkillUse != null && m_efSkillUse.transform != null)
		{
			Transform node = m_efSkillUse.transform.FindChild("ScalingNode");
			if (node != null)
			{
				EffectUtil.SetTexture(node, "discharge", texture);
				EffectUtil.SetColor(node, "concentration", SkillTouchColor[textureIndex]);
				EffectUtil.SetColor(node, "Glow_Add", SkillTouchColor[textureIndex]);
			}
		}
	}

	/// <summary>
	/// An active effect is always turned off first, so a request to show an effect that is already
	/// shown turns it off and on again.
	/// </summary>
	private void SetEffectActive(nguiObject ef, bool active)
	{
		if (ef != null && ef.gameObject != null)
		{
			if (ef.gameObject.activeSelf)
			{
				uiUtil.SetActive(ef.gameObject, false);

				// isPlayingChargeEffect mirrors the charge effect so OnChargeSkill plays its sound
				// and effect once, not every charge.
				if (ef == m_efSkillCharge) {
					isPlayingChargeEffect = false;
				}
			}
			// An effect is shown only while this panel is displayed and the member is alive.
			// Otherwise a true request only hides it.
			if (active && IsDisp() && isAlive)
			{
				uiUtil.SetActive(ef.gameObject, true);

				if (ef == m_efSkillCharge) {
					isPlayingChargeEffect = true;
				}
			}
		}
	}

	/// <summary>
	/// Does nothing for an effect that is not active, so Resume only restores effects that were
	/// showing when paused.
	/// </summary>
	private void PauseEffect(nguiObject ef)
	{
		if (ef != null && ef.gameObject != null && ef.gameObject.activeSelf)
		{
			AnimationUtil.Pause(ef.gameObject);
			// A paused effect is moved to the hidden layer rather than deactivated, so Resume can
			// restore it with its state intact.
			uiUtil.SetLayer(ef.transform, LayerMask.NameToLayer("hidden"));
		}
	}

	/// <summary>
	/// Moves the effect back to the scene's layer and plays its animation.
	/// </summary>
	private void ResumeEffect(nguiObject ef)
	{
		if (ef != null && ef.gameObject != null && ef.gameObject.activeSelf)
		{
			AnimationUtil.Play(ef.gameObject);
			uiUtil.SetLayer(ef.transform, m_scene.layer);
		}
	}
	#endregion
	#region Visible
	/// <summary>
	/// 表示非表示
	/// </summary>
	/// <param name="visible"></param>
	protected override void SetVisible(bool visible)
	{
		// Only a real change re-runs UpdateVisible.
		if (m_visible != visible)
		{
			m_visible = visible;
			UpdateVisible();
		}
	}

	/// <summary>
	/// Brings every part in line with m_visible, the member and m_result. Called on visibility and
	/// member changes.
	/// </summary>
	public void UpdateVisible()
	{
		// The panel counts as showing a member only when it is visible, has a member, and is not
		// on the result screen.
		bool visibleExists = (m_visible && (m_member != null) && !m_result);

		if (m_objChara != null && m_objChara.transform != null)
		{
			// The last animation played decides whether open or close is needed, so an already
			// open or closed panel is not animated again.
			switch (uiUtil.GetLastAnim(m_objChara.transform))
			{
				case "open":
				case "idle":
				case "idle2":
				{
					if (!m_visible)
					{
						uiUtil.PlayAnim(m_objChara.transform, "close");
					}
					break;
				}
				case "close":
				case "idle_out":
				{
					if (m_visible)
					{
						uiUtil.PlayAnim(m_objChara.transform, "open");
					}
					break;
				}
				// With no recognised last animation, the state is forced with open or close.
				default:
					uiUtil.PlayAnim(m_objChara.transform, m_visible ? "open" : "close");
					break;
			}
		}

		// The list shows only with a member. Idle animations then play, and a dead member's
		// buttons are passed true.
		if (m_listSkill != null)
		{
			if (visibleExists)
			{
				m_listSkill.Disp(false);
				if (m_skillButtons != null)
				{
					for (int i = 0; i < ValidSkillCount; ++i)
					{
						if (m_skillButtons[i] != null)
						{
							m_skillButtons[i].PlayIdleAnim(!isAlive);
						}
					}
				}
			}
			else
			{
				m_listSkill.DispOff();
			}
		}
		if (m_skillButtons != null)
		{
			for (int i = 0; i < SkillNumMax; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					// Buttons are hidden only when the panel itself is hidden. An empty slot or
					// the result screen leaves them as they were while the panel stays visible.
					if (visibleExists)
					{
						m_skillButtons[i].Disp();
					}
					else if (!m_visible)
					{
						m_skillButtons[i].DispOff();
					}
				}
			}
		}

		// The arrow animation runs only when its active state must change and the list is
		// touchable.
		if (m_objArrow != null && m_objArrow.transform != null && visibleExists != m_objArrow.gameObject.activeSelf)
		{
			string anim = visibleExists ? "open" : "close";
			if (!m_canTouchList && m_objArrow.gameObject.activeSelf)
			{
				anim = "close";
			}
			if (m_canTouchList)
			{
				uiUtil.PlayAnim(m_objArrow.transform, anim);
			}
		}
		// With no member shown, all four effects, including heal, are turned off.
		if (!visibleExists)
		{
			SetEffectActive(m_efSkillCharge, false);
			SetEffectActive(m_efSkillTouch, false);
			SetEffectActive(m_efSkillUse, false);
			SetEffectActive(m_efHeal, false);
		}

		// 表示アイコン
		bool isVisibleItemIcon = string.IsNullOrEmpty (m_itemId)? false: IsLoadedSprite(m_itemId);
		// The item icon needs a loaded sprite and a member that is shown.
		isVisibleItemIcon = isVisibleItemIcon && visibleExists;
		UpdateVisibleItemIcon (isVisibleItemIcon);

		// The back frame is only ever hidden here. canTouchSkillButton and Resume turn it on.
		if (m_objFrameBack != null && !visibleExists)
		{
			uiUtil.SetActive(m_objFrameBack, false);
		}

		// The fade follows m_visible alone, so it stays on over an empty slot.
		if (m_fade != null)
		{
			if (m_visible)
			{
				m_fade.Disp();
			}
			else
			{
				m_fade.DispOff();
			}
		}

		if (m_objChara != null)
		{
			// The empty frame shows in place of a hidden or missing member, but never on the
			// result screen.
			uiUtil.SetActive(m_objChara.transform, "Offset/Empty_Frame", !visibleExists && !m_result);
		}
	}

	/// <summary>
	/// A close animation event deactivates the object that played it. This is used for the
	/// character and arrow objects.
	/// </summary>
	private void OnAnimEvent(GameObject obj, string param)
	{
		if (param == "close")
		{
			uiUtil.SetActive(obj, false);
		}
	}
	#endregion
	#region IsCheck
	/// <summary>
	/// The item-use permission from the last status change, or true after a revival.
	/// </summary>
	public bool canUseItem {
		get {
			return m_canUseItem;
		}
	}

	public bool isAlive {
		get {
			if (m_member != null)
			{
				// hp is read live, so isAlive follows the member before the cached m_alive catches
				// up.
				bool value = (0 < m_member.hp);
				if (m_alive != value)
				{
					return value;
				}
			}
			return m_alive;
		}
		// Applies touch, charge, darkening, effects and fade only when the alive state actually
		// changes.
		private set {
			bool newValue = value;
			// The setter ignores the passed value while a member exists and uses hp > 0 instead.
			// Passing false only counts when there is no member.
			if (m_member != null)
			{
				newValue = (0 < m_member.hp);
			}
			if (m_alive != newValue)
			{
				m_alive = newValue;
				// canTouchSkillList receives true, and its setter then ANDs in isAlive, so the
				// list follows life as well.
				canTouchSkillButton = m_alive;
				canTouchSkillList = true;
				SetSkillButtonDark();
				CanChargeSkillButton(m_alive);
				if (!m_alive)
				{
					FadeInRed();
					SetEffectActive(m_efSkillCharge, false);
					SetEffectActive(m_efSkillTouch, false);
					SetEffectActive(m_efSkillUse, false);
					SetEffectActive(m_efHeal, false);
					// スキル選択時に死んだ時の対策
					Earth.BattleUI.Window.CancelSelectChara(windowUI.partyNum, Index.GetIndex(partyOrder, false));
				}
				else
				{
					// 死んだ→アイテムを更新する処理を通す
					m_canUseItem = true;
				}

				// 操作キャラ操作時用FadeOutを行うコネクト情報判定
				bool is_connect_chara = true;
				// Only characters this client controls get fade and active-frame changes. Remote
				// characters keep their dimming.
				if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti()) {
					if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara (Index.GetIndex(partyOrder, false)) == false) {
						is_connect_chara = false;
					}
				}

				// Fade and active frame change only for characters controlled from this client.
				if (is_connect_chara) {
					if (m_alive) {
						FadeInBlack();
						windowUI.UpdateActiveSkillFrame(partyOrder, true);
					} else {
						FadeOut ();
						windowUI.UpdateActiveSkillFrame(partyOrder, false);
					}
				}
			}
		}
	}

	public bool canTouchSkillList
	{
		get {
			return m_canTouchList;
		}
		set {
			// Touch on the list also needs the member alive, no result screen, and permission from
			// the script-side SkillListControl for this party slot.
			bool canTouch = value && isAlive && !m_result && LuaEvent.SkillListControl.IsTouchEnable(Index.GetIndex(partyOrder, false));
			// The list touch state is pushed only on change, with auto play kept untouchable.
			if (m_canTouchList != canTouch)
			{
				m_canTouchList = canTouch;
				if (m_listSkill != null)
				{
					// During auto play the list stays untouchable even when m_canTouchList is
					// true.
					bool value_ = (m_canTouchList && !autoPlaySkillList);
					m_listSkill.SetTouchEnable(value_);
				}
			}
			// In multiplayer, another player's character is dimmed whenever its list cannot be
			// touched.
			if(Earth.Battle.Multi.Enable) {
				if (!m_canTouchList) {
					if (!SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara (Index.GetIndex(this.partyOrder, false))) {
						FadeOutForOtherPC ();
					}
				}
			}
			// Runs on every assignment, even unchanged, so the arrows follow the final touch
			// state.
			requestArrowDisp(m_canTouchList);
		}
	}

	private bool autoPlaySkillList
	{
		get {
			return m_autoPlaySkillList;
		}
		set {
			// AI mode is refused for a dead member or on the result screen.
			bool value_ = (value && isAlive && !m_result);
			if (m_autoPlaySkillList != value_)
			{
				m_autoPlaySkillList = value_;
				if (m_listSkill != null)
				{
					// Leaving auto play restores list touch from canTouchSkillList.
					bool value2 = (!m_autoPlaySkillList && canTouchSkillList);
					m_listSkill.SetTouchEnable(value2);
				}
			}
		}
	}
	#endregion
	#region SkillButton&Helpers
	/// <summary>スキルボタン取得</summary>
	public euiBattleSkillButton[] GetSkillButtons()
	{
		// Returns the internal array itself. It is null before Load and after either unload path.
		return m_skillButtons;
	}

	/// <summary>
	/// Matches the first button whose skillId equals the string, so two buttons sharing a skill id
	/// cannot be told apart.
	/// </summary>
	[System.Obsolete("use GetSkillButton (long orbId).")]
	public euiBattleSkillButton GetSkillButton(string skillId)
	{
		if (m_skillButtons != null)
		{
			for (int i = 0; i < SkillNumMax; ++i)
			{
				if (m_skillButtons[i] != null && m_skillButtons[i].skillId == skillId)
				{
					return m_skillButtons[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Matches by object reference, not by id.
	/// </summary>
	public euiBattleSkillButton GetSkillButton(infoSkillOrb orb)
	{
		if (m_skillButtons != null) {
			for (int i = 0; i < SkillNumMax; ++i) {
				if (m_skillButtons [i] == null) {
					continue;
				}
				if (m_skillButtons [i].skillOrb == orb) {
					return m_skillButtons [i];
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Matches the first button with this orb id in slot order.
	/// </summary>
	public euiBattleSkillButton GetSkillButton(long skillOrbId)
	{
		if (m_skillButtons != null) {
			for (int i = 0; i < SkillNumMax; ++i) {
				if (m_skillButtons [i] == null) {
					continue;
				}
				if (m_skillButtons [i].skillOrbId == skillOrbId) {
					return m_skillButtons [i];
				}
			}
		}
		return null;
	}


	/// <summary>
	/// Slot index of the button, or -1 when it is not one of this panel's buttons.
	/// </summary>
	public int GetSkillButtonIndex(euiBattleSkillButton button)
	{
		if (m_skillButtons != null)
		{
			for (int i = 0; i < SkillNumMax; ++i)
			{
				if (m_skillButtons[i] == button)
				{
					return i;
				}
			}
		}
		return -1;
	}

	public bool canTouchSkillButton
	{
		get {
			return m_canTouchButton;
		}
		set {
			// Touch needs the member alive and no result screen, whatever value is passed.
			bool canTouch = value && isAlive && !m_result;
			if (m_canTouchButton != canTouch)
			{
				m_canTouchButton = canTouch;
				// この時点でセンタリングされたボタンが
				// イベントを受けるように変更
				nguiListItem centerItem = (m_listSkill != null) ? m_listSkill.GetCenterItem() : null;
				// Only the currently centred button gets touch. All others in the valid range are
				// set untouchable.
				GameObject centerBtn = (centerItem != null) ? centerItem.gameObject : null;
				if (m_skillButtons != null) {
					for (int i = 0; i < ValidSkillCount; ++i) {
						if (m_skillButtons [i] != null) {
							m_skillButtons [i].canTouch = (m_skillButtons [i].gameObject == centerBtn) ?
								m_canTouchButton : false;
						}
					}
				}
				// The back frame is shown exactly while button touch is allowed.
				if (m_objFrameBack != null && m_objFrameBack.transform != null)
				{
					uiUtil.SetActive(m_objFrameBack.gameObject, m_canTouchButton);
				}
			}
		}
	}

	/// <summary>
	/// Write-only gate for button colliders, applied to the valid buttons on a change.
	/// </summary>
	public bool extCanTouchSkillButton
	{
		set {
			// As with the other touch setters, it is forced false for a dead member or on the
			// result screen.
			bool extCanTouch = value && isAlive && !m_result;
			if( m_extCanTouchSkillButton == extCanTouch ) {
				return;
			}
			
			m_extCanTouchSkillButton = extCanTouch;

			if (m_skillButtons != null) {
				for (int i = 0; i < ValidSkillCount; ++i) {
					if (m_skillButtons[i] != null) {
						m_skillButtons[i].SetEnabledColliders( extCanTouch );

						// ボタンのタッチ許可を全てのボタンに与えて
						// SetEnabledCollidersによるタッチ判定に任せる。
						// 初回起動時 canTouch は false のため、 中央に配置されている
						// スキルボタンのtouch許可を与えて置かないと、
						// 移動した最初が押しに行けない現象が起こる
						m_skillButtons[i].canTouch = (true);
						// Every button is first allowed to touch and then all but the centre one
						// are disabled, so the centred button accepts the first press after a
						// move.
						if( (m_skillButtons[i] != this.GetCenterSkillButton()) ) {
							m_skillButtons[i].canTouch = false;
						}
					}
				}
			}
			if (m_objFrameBack != null && m_objFrameBack.transform != null) {
				uiUtil.SetActive(m_objFrameBack.gameObject, extCanTouch);
			}
		}
	}

	/// <summary>
	/// Each valid button is darkened exactly when it cannot be touched, so call this after any
	/// canTouch change.
	/// </summary>
	public void SetSkillButtonDark()
	{
		if (m_skillButtons != null)
		{
			for (int i = 0; i < ValidSkillCount; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					m_skillButtons[i].dark = !m_skillButtons[i].canTouch;
				}
			}
		}
	}

	/// <summary>
	/// A dead member's buttons never charge, whatever is passed.
	/// </summary>
	public void CanChargeSkillButton(bool canCharge)
	{
		if (!isAlive)
		{
			canCharge = false;
		}
		if (m_skillButtons != null)
		{
			for (int i = 0; i < ValidSkillCount; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					m_skillButtons[i].canCharge = canCharge;
				}
			}
		}
	}

	/// <summary>
	/// Overrides the recast rate of the valid buttons only, unlike UpdateSkillRecastSpeedRate,
	/// which covers all 11.
	/// </summary>
	public void SetSkillRecastSpeedRateAllSkills(float speedRate)
	{
		if (m_skillButtons != null)
		{
			for (int i = 0; i < ValidSkillCount; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					m_skillButtons[i].recastSpeedRate = speedRate;
				}
			}
		}
	}

	/// <summary>
	/// A null or empty id force-charges every valid button. Otherwise only buttons with that skill
	/// id are charged.
	/// </summary>
	public void ForceChargeSkill(string id = null)
	{
		if (m_skillButtons != null)
		{
			for (int i = 0; i < ValidSkillCount; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					if (string.IsNullOrEmpty(id) || m_skillButtons[i].skillId == id)
					{
						m_skillButtons[i].ForceCharge();
					}
				}
			}
		}
	}
	/// <summary>
	/// Id 0 force-charges every valid button. Otherwise only the button with that orb id is
	/// charged.
	/// </summary>
	public void ForceChargeSkill(long id = 0)
	{
		if (m_skillButtons != null)
		{
			for (int i = 0; i < ValidSkillCount; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					if (id == 0 || m_skillButtons[i].skillOrbId == id)
					{
						m_skillButtons[i].ForceCharge();
					}
				}
			}
		}
	}

	/// <summary>
	/// The charge sound and effect start only when the charge effect is not already playing. The
	/// touch and use effects are hidden.
	/// </summary>
	public void OnChargeSkill(euiBattleSkillButton button)
	{
		if (!isPlayingChargeEffect)
		{
			SingletonMonoBehaviour<SoundMng>.instance.PlaySE("seSKILL_CHARGE");
			SetEffectActive(m_efSkillCharge, true);
		}
		SetEffectActive(m_efSkillTouch, false);
		SetEffectActive(m_efSkillUse, false);
	}

	/// <summary>
	/// The effect art follows the touched button's category. Locking then stops charge, touch and
	/// list input until a cancel or a lock release.
	/// </summary>
	public void OnTouchSkill(euiBattleSkillButton button)
	{
		if (button != null)
		{
			SetupSkillEffectImage(button.skillCategory);
		}
		SetEffectActive(m_efSkillCharge, false);
		SetEffectActive(m_efSkillTouch, true);
		SetEffectActive(m_efSkillUse, false);
		// skill lock
		skillRecastLock = true;
	}

	/// <summary>
	/// A cancel before targeting hides the effects and, for a living member, re-enables the list
	/// and releases the lock.
	/// </summary>
	public void OnCancelSkill()
	{
		SetEffectActive(m_efSkillCharge, false);
		SetEffectActive(m_efSkillTouch, false);
		SetEffectActive(m_efSkillUse, false);

		if (isAlive)
		{
			// 死んでいたら設定しない
			canTouchSkillList = true;
			// relock for target selecting
			skillRecastLock = false;
		}
	}

	/// <summary>
	/// A cancel during target selection also restores charge and button touch, then refreshes
	/// darkening.
	/// </summary>
	public void OnCancelTargetSkill()
	{
		SetEffectActive(m_efSkillCharge, false);
		SetEffectActive(m_efSkillTouch, false);
		SetEffectActive(m_efSkillUse, false);

		if (isAlive)
		{
			// 死んでいたら設定しない
			// スキルロック解除
			skillRecastLock = false;
			CanChargeSkillButton(true);
			canTouchSkillButton = true;
			canTouchSkillList = true;
		}
		SetSkillButtonDark();
	}

	/// <summary>
	/// Hides charge and touch, shows the use effect, restarts the used button's cool time, and
	/// refreshes every valid button's charge state.
	/// </summary>
	public void OnUseSkill(infoSkillOrb orbId)
	{
		SetEffectActive(m_efSkillCharge, false);
		SetEffectActive(m_efSkillTouch, false);
		SetEffectActive(m_efSkillUse, true);

		// Buttons are looked up by orb reference, so the orb must be the instance the button
		// holds.
		if (m_skillButtons != null && orbId != null)
		{
			euiBattleSkillButton button = GetSkillButton(orbId);
			if (button != null)
			{
				// 死んでいても実行する
				button.coolTime = LuaEvent.SkillCoeffient.GetCoolTime();
				// The button is updated with its own realTime so the new cool time takes effect
				// now.
				button.Update(button.realTime);
			}
			for (int i = 0; i < ValidSkillCount; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					m_skillButtons[i].UpdateChargeState();
				}
			}
		}
		// The sound plays even when no button matched the orb.
		SingletonMonoBehaviour<SoundMng>.instance.PlaySE("MISSION_SKILL_BUTTON_EFFECT");
		SetSkillButtonDark();
	}
	/// <summary>
	/// Refreshes the charge state of the valid buttons.
	/// </summary>
	public void UpdateChargeState() {
		for (int i = 0; i < ValidSkillCount; ++i) {
			if (m_skillButtons [i] != null) {
				m_skillButtons [i].UpdateChargeState ();
			}
		}
	}

	/// <summary>
	/// Current lock state. The setter acts only on change.
	/// </summary>
	private bool skillRecastLock_ = false;
	/// <summary>
	/// Locking stops charge, touch and list input together. Releasing restores all three and
	/// relights the active frame.
	/// </summary>
	private bool skillRecastLock{
		set {
			if( skillRecastLock_ == value ) {
				return;
			}
			skillRecastLock_ = value;
			// Release re-enables charge, button touch and list touch, and lights the active frame.
			// Lock turns all of these off.
			bool is_lock_release = !value;
			CanChargeSkillButton (is_lock_release);
			canTouchSkillButton = is_lock_release;
			canTouchSkillList = is_lock_release;
			SetSkillButtonDark ();

			windowUI.UpdateActiveSkillFrame(partyOrder, is_lock_release);
		}
	}
		

	/// <summary>
	/// Releases the lock and replays idle animations. If a pause is active, list touch and arrows
	/// are turned back off.
	/// </summary>
	public void OnSkillRecastLockRelease()
	{
		skillRecastLock = false;
		this.UpdateSkillButtonIdleAnim();
		//ポーズ系が入っていれば一時封印
		if( m_pause && m_listSkill != null ) {
			m_listSkill.SetTouchEnable( false );
			requestArrowDisp(false);
		}
	}

	public void OnUseSkillJustTimeCall(infoSkillOrb orb)
	{
		euiBattleSkillButton skillButton = GetSkillButton(orb);

		if (skillButton != null && m_skillButtons != null)
		{
			// The charge just spent on the used skill is taken out of every other button. Example:
			// with recastTime 10 and a rate of 0.5, the others each lose 5 s and the used button
			// restarts at 0.
			float chargedTimeForZero = skillButton.recastTime * getRecastDecRate(skillButton);

			// All 11 buttons are adjusted, including empty ones, which are also set from their
			// realTime.
			for (int i = 0; i < m_skillButtons.Length; i++)
			{
				euiBattleSkillButton button = m_skillButtons[i];
				float localRealTime = (button == skillButton)
					? 0f
					: (button.realTime - chargedTimeForZero);

				button.SetRealTimeDirect(localRealTime);
			}
		}
	}

	/// <summary>チャージ補正</summary>
	private float getRecastDecRate(euiBattleSkillButton button)
	{
		// The rate depends on the button's kind. Class skills use the raw category, and weapon
		// skills use the battle category. Unknown kinds get 0, so other buttons lose nothing.
		switch (button.skillKind)
		{
		case euiBattleSkillButton.eSkillKind.Weapon:
			return LuaEvent.SkillCoeffient.GetWeaponSkill(button.skillCategory);
		case euiBattleSkillButton.eSkillKind.Protector:
			return LuaEvent.SkillCoeffient.GetProtecterSkill();
		case euiBattleSkillButton.eSkillKind.Class:
			return LuaEvent.SkillCoeffient.GetJobSkill(button.rawSkillCategory);
		}
		return 0f;
	}

	/// <summary>
	/// Runs on CoroutineMng, so the flash is not tied to this component's coroutines.
	/// </summary>
	public void UseCombineSkillAction()
	{
		CoroutineMng.Start(DoUseCombineSkillAction());
	}

	/// <summary>
	/// Shows the use effect styled for the centred button for a short moment, then hides all three
	/// skill effects.
	/// </summary>
	private IEnumerator DoUseCombineSkillAction()
	{
		euiBattleSkillButton btn = this.GetCenterSkillButton ();
		if (btn != null) {
			this.SetupSkillEffectImage (btn.skillCategory);
		}
		this.SetEffectActive (this.m_efSkillCharge, false);
		this.SetEffectActive (this.m_efSkillTouch, false);
		this.SetEffectActive (this.m_efSkillUse, true);

		// The use effect shows for 0.3 s, using the same value as SkillBtnDScale.
		yield return new WaitForSeconds (SkillBtnDScale);

		this.SetEffectActive (this.m_efSkillCharge, false);
		this.SetEffectActive (this.m_efSkillTouch, false);
		this.SetEffectActive (this.m_efSkillUse, false);
		yield break;
	}

	/// <summary>
	/// 使用中央スキルボタン取得
	/// </summary>
	/// <returns></returns>
	public euiBattleSkillButton GetCenterSkillButton()
	{
		// Returns null before Load and after unload. Otherwise always a button, because the index
		// is clamped.
		if(m_skillButtons == null) {
			return null;
		}

		// centerIndex is 1-based, so it is shifted down by one before indexing. The clamp keeps a
		// stale or zero index inside the 0..10 button array. For example, centerIndex 0 maps to
		// button 0, and 12 maps to button 10.
		return m_skillButtons [Mathf.Clamp (m_centerIndex - 1, 0, SkillNumMax - 1)];
	}

	/// <summary>
	/// 中央スキルボタンから更新する
	/// </summary>
	public void UpdateCenterSkillButtonImage()
	{
		// Restyles the touch and use effects for the centred button's category.
		euiBattleSkillButton btn = this.GetCenterSkillButton ();
		if (btn != null) {
			this.SetupSkillEffectImage (btn.skillCategory);
		}
	}

	/// <summary>
	/// すべてのスキルを加速する
	/// </summary>
	/// <param name="rate"></param>
	public void ChangeSkillRecastAll(float rate, float add)
	{
		// Adds charge to each valid button, then hides the charge effect if the centred button is
		// still not charged.
		if (m_skillButtons != null)
		{
			for (int i = 0; i < ValidSkillCount; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					// The boost is a fraction of each recast plus a flat amount. Example: with
					// recast 10, rate 0.2 and add 1, each button gains 3 s of charge.
					m_skillButtons[i].chargedTime += m_skillButtons[i].recastTime * rate + add;
				}
			}
			UpdateEffectActive(GetCenterSkillButton());
		}
	}
	/// <summary>
	/// Same formula as ChangeSkillRecastAll, applied to realTime through SetRealTimeDirect.
	/// Example: realTime 2, recast 10, rate 0.2 and add 1 give 5.
	/// </summary>
	public void ChangeSkillRecastAllRealTimeDirect(float rate, float add)
	{
		if (m_skillButtons != null) {
			for (int i = 0; i < ValidSkillCount; ++i) {
				if (m_skillButtons [i] != null) {
					m_skillButtons [i].SetRealTimeDirect(m_skillButtons[i].realTime + m_skillButtons[i].recastTime * rate + add);
				}
			}
		}
	}

	/// <summary>
	/// 指定スキルのチャージ割合
	/// </summary>
	public void SetSkillChargedRate(int index, float rate)
	{
		// Every button holding an orb is set to rate times its recast. Example: rate 0.5 with a
		// recast of 8 gives 4 s.
		if (m_skillButtons != null)
		{
			for (int j = 0; j < SkillNumMax; ++j)
			{
				// スキル情報がNULL出ない場合のみ有効化
				if(m_skillButtons[j].skillOrb != null) {
					m_skillButtons[j].chargedTime = m_skillButtons[j].recastTime * rate;
				}
			}
		}
	}
	/// <summary>
	/// チャージリセット
	/// </summary>
	public void ResetSkillChargeAll()
	{
		// Marks every button holding an orb as not charged.
		if(m_skillButtons != null) {
			for(int j = 0; j < SkillNumMax; ++j) {
				// スキル情報がNULL出ない場合のみ有効化
				if(m_skillButtons[j].skillOrb != null) {
					m_skillButtons[j].charged = false;
				}
			}
		}
	}

	/// <summary>
	/// グローバルな操作権限を元に
	/// スキルボタンの触れる状態を更新
	/// </summary>
	public void UpdateSkillButtonTouchStateFromGlobal()
	{
		// Enables colliders on buttons holding an orb according to the script-side
		// SkillButtonControl for this party slot.
		if (m_skillButtons != null) {
			for (int j = 0; j < SkillNumMax; ++j) {
				// スキル情報がNULL出ない場合のみ有効化
				if (m_skillButtons [j].skillOrb != null) {
					m_skillButtons[j].SetEnabledColliders (LuaEvent.SkillButtonControl.IsTouchEnable (Index.GetIndex(this.partyOrder, false)));
				}
			}
		}
	}
	/// <summary>
	/// スキルボタンのアイドルアニメ再生
	/// </summary>
	private void UpdateSkillButtonIdleAnim()
	{
		// Plays the idle animation with true on every button that holds an orb.
		if (m_skillButtons != null) {
			for (int j = 0; j < SkillNumMax; ++j) {
				// スキル情報がNULL出ない場合のみ有効化
				if (m_skillButtons [j].skillOrb != null) {
					m_skillButtons [j].PlayIdleAnim (true);
				}
			}
		}
	}
	/// <summary>
	/// Zeroes the cool time of all 11 buttons.
	/// </summary>
	public void ClearAllSkillCoolTime()
	{
		if (m_skillButtons == null) {
			return;
		}
		for (int j = 0; j < SkillNumMax; ++j) {
			this.m_skillButtons [j].coolTime = 0f;
		}
	}

	/// <summary>
	/// Runner for the quick-charge coroutines. It is replaced on each Init and finalized on unload.
	/// </summary>
	private CoroutineRunner coroutineRunner;
	/// <summary>
	/// Sound handle of the quick-charge loop, or -1 when none is playing.
	/// </summary>
	private int quickChargeSE = -1;

	private void InitializeQuickChargeEffect()
	{
		// The previous runner is finalized before a new one is made, so re-Init stops pending
		// quick-charge coroutines.
		coroutineRunner.DoFinalize ();

		coroutineRunner = new CoroutineRunner ();

		quickChargeSE = -1;
	}
	/// <summary>
	/// Stops the quick-charge coroutines and any playing loop sound. Both unload paths call this.
	/// </summary>
	private void FinalizeQuickChargeEffect()
	{
		coroutineRunner.DoFinalize ();
		coroutineRunner = null;

		// A handle of -1 or 0 means no quick-charge sound is playing.
		if (quickChargeSE > 0) {
			SingletonMonoBehaviour<SoundMng>.instance.Stop (quickChargeSE);
			quickChargeSE = -1;
		}
	}


	/// <summary>
	/// 瞬時にすべてのスキルを溜まっている状態にする
	/// </summary>
	public void AllSkillQuickCharge(float rate, float add, System.Action onEnd)
	{
		// The charge runs on the runner, so FinalizeQuickChargeEffect can stop it.
		coroutineRunner.DoExec( DoAllSkillQuickCharge(rate, add, onEnd) );
	}

	/// <summary>
	/// Quick-charges the valid buttons, plays one loop sound, waits for every button's animation
	/// and a short pause, then calls onEnd.
	/// </summary>
	private IEnumerator DoAllSkillQuickCharge(float rate, float add, System.Action onEnd)
	{
		if (m_skillButtons != null)
		{
			for (int j = 0; j < ValidSkillCount; ++j)
			{
				if (m_skillButtons[j] != null && m_skillButtons[j].skillOrb != null)
				{
					// Each button gains rate times its recast plus add. Example: recast 10, rate
					// 0.1 and add 2 give 3.
					m_skillButtons[j].QuickCharge(m_skillButtons[j].recastTime * rate + add);
				}
			}

			// 個別SEを複数鳴らすと鳴りすぎるので、
			// 通常のサウンドと同様ループを１つ再生させる形をとる。
			coroutineRunner.DoExec ( DoPlayQuickChargeSE() );
			
			for (int j = 0; j < ValidSkillCount; ++j)
			{
				// onEnd is called only after every valid button has finished its quick-charge
				// animation.
				while (m_skillButtons[j] != null && m_skillButtons[j].IsQuickCharge())
				{
					yield return 0;
				}
			}
		

			// 少し待つ
			yield return new WaitForSeconds(0.2f);
		}

		// onEnd also runs when there are no buttons, right away.
		if (onEnd != null)
		{
			onEnd();
		}
	}
		
	private IEnumerator DoPlayQuickChargeSE()
	{
		// The handle is kept so the fade-out below or FinalizeQuickChargeEffect can stop the loop.
		quickChargeSE = SingletonMonoBehaviour<SoundMng>.instance.PlaySE("RANK_BARUP");
		// The loop plays for a quarter of the fixed quick-charge time.
		float wait = Earth.BattleUI.Chara.QuickChargeFixedSeconds / 4f;
		// The fade takes a quarter of the wait, in milliseconds. Example: with a wait of 0.4 s,
		// the fade is 100 ms.
		int fadewait = Mathf.FloorToInt( wait / 4 * 1000 );

		yield return new WaitForSeconds(wait);

		if (quickChargeSE > 0) {
			SingletonMonoBehaviour<SoundMng>.instance.Stop (quickChargeSE, fadewait, true);
			quickChargeSE = -1;
		}
	}

	#endregion
	#region CharaInfo
	/// <summary>
	/// Restarting resets the timer. Only one shake coroutine runs at a time.
	/// </summary>
	public void ShakeCharaInfo()
	{
		m_shakeTime = 0f;
		if (m_shakeCor == null)
		{
			m_shakeCor = ShakeCharaInfoImpl();
			CoroutineMng.Start(m_shakeCor);
		}
	}

	/// <summary>
	/// Jitters the info node around its starting position until ShakeTimeMax elapses or the node is
	/// destroyed.
	/// </summary>
	private IEnumerator ShakeCharaInfoImpl()
	{
		if (m_objChara != null && m_objChara.transform != null)
		{
			// 振動処理
			Transform charaTrans = m_objChara.transform.FindChild("Offset/Chara_Info");
			if(charaTrans != null) {
				Vector3 charaPos = charaTrans.localPosition;
				Vector3 charaPosD = Vector3.zero;
				while (charaTrans != null)
				{
					// Each frame picks a fresh offset in the range -5..5 on each axis.
					charaPosD.x = SingletonMonoBehaviour<RandomMaker>.instance.MakeRandom(-5, 5);
					charaPosD.y = SingletonMonoBehaviour<RandomMaker>.instance.MakeRandom(-5, 5);
					charaTrans.localPosition = charaPos + charaPosD;

					// The shake lasts ShakeTimeMax seconds in total. Calling ShakeCharaInfo again
					// resets the timer, which extends a running shake instead of starting a second
					// one.
					m_shakeTime += UnityEngine.Time.deltaTime;
					if (ShakeTimeMax <= m_shakeTime)
					{
						break;
					}
					yield return null;
				}
				if (charaTrans != null) {
					// The original position is restored so repeated shakes do not drift.
					charaTrans.localPosition = charaPos;
				}
			}
		}
		// Cleared at the end so the next ShakeCharaInfo starts a new coroutine.
		m_shakeCor = null;
	}
		
	/// <summary>
	/// Stops a running shake. The node keeps whatever offset it had at that moment.
	/// </summary>
	private void StopShakeCharaInfo()
	{
		if (m_shakeCor != null)
		{
			CoroutineMng.Stop(m_shakeCor);
			m_shakeCor = null;
		}
	}
	#endregion
	#region BoostHeal

	/// <summary>
	/// Shows the heal effect. SetEffectActive turns it on only while the panel is displayed and the
	/// member is alive.
	/// </summary>
	public void EffectHeal()
	{
		SetEffectActive(m_efHeal, true);
	}
	#endregion
	#region BatonMode
	/// <summary>
	/// キャラ選択開始
	/// </summary>
	public void StartSelectChara()
	{
		// Dead members are left unselectable.
		if (isAlive)
		{
			setupCharaSelectFromState(SelectCharaStateValid);
		}
	}

	/// <summary>
	/// キャラ選択開始　使用可能判定付き
	/// </summary>
	public void StartSelectChara(string skillId)
	{
		// The item-skill check decides whether this member can be picked for the item.
		int state = checkItemUse(skillId) ? SelectCharaStateValid : SelectCharaStateInvalid;
		setupCharaSelectFromState(state);
	}

	/// <summary>
	/// Delegates the usability check to Earth.BattleUI.Chara with the valid state, the skill id and
	/// this panel.
	/// </summary>
	private bool checkItemUse(string skillId)
	{
		return Earth.BattleUI.Chara.CheckUseItemSkill(
			SelectCharaStateValid, skillId, this);
	}

	/// <summary>
	/// キャラ選択終了
	/// </summary>
	public void EndSelectChara()
	{
		// On the result screen the info animation is left alone.
		if (!m_result)
		{
			setupCharaSelectFromState(SelectCharaStateInvalid);
		}
	}

	/// <summary>
	/// Enables or disables the info collider and plays idle2 for selectable members or idle for
	/// unselectable ones.
	/// </summary>
	private void setupCharaSelectFromState(int selectState)
	{
		// 状態判定
		bool canSelect = false;
		string anim = "idle";
		if (selectState == SelectCharaStateValid)
		{
			canSelect = true;
			anim = "idle2";
		}

		// コライダー制御
		if (m_charaInfo != null)
		{
			BoxCollider col = m_charaInfo.GetComponent<BoxCollider>();
			if (col != null)
			{
				col.enabled = canSelect;
			}
		}

		// アニメ制御
		if (m_objChara != null && m_objChara.transform != null)
		{
			uiUtil.PlayAnim(m_objChara.transform, anim);
		}
	}
		
	/// <summary>
	/// True when obj is this panel's info node. This is used to tell which character was touched.
	/// </summary>
	public bool IsCharaInfo( GameObject obj )
	{
		return (this.m_charaInfo == null) ?
			false : (this.m_charaInfo.gameObject == obj);
	}
	#endregion
	#region Fade
	/// <summary>
	/// Forwards the per-frame fade update to the overlay.
	/// </summary>
	public void UpdateFade()
	{
		if (m_fade != null)
		{
			m_fade.UpdateFade();
		}
	}
	#endregion
	#region Pause

	public void Pause(bool fade)
	{
		// Repeated Pause calls do nothing until Resume.
		if (!m_pause)
		{
			m_pause = true;

			// Arrows and back frame are hidden without changing m_arrowVisibleU/D or
			// m_canTouchButton, so Resume can restore them.
			if (m_arrowU != null && m_arrowD != null)
			{
				uiUtil.SetActive(m_arrowU.gameObject, false);
				uiUtil.SetActive(m_arrowD.gameObject, false);
			}
			if (m_listSkill != null)
			{
				m_listSkill.SetTouchEnable( false );
			}
			if (m_objFrameBack != null && m_objFrameBack.gameObject != null)
			{
				uiUtil.SetActive(m_objFrameBack.gameObject, false);
			}

			PauseEffect(m_efSkillCharge);
			PauseEffect(m_efSkillTouch);
			PauseEffect(m_efSkillUse);
			SetEffectActive(m_efHeal, false);

			// Each valid button pauses through the single-player or the multiplayer flag,
			// depending on the connection.
			if (m_skillButtons != null)
			{
				for (int i = 0; i < ValidSkillCount; ++i)
				{
					if (m_skillButtons[i] != null) {
						// デフォルトとマルチで、ボタンごと変えます。
						if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() == false) {
							m_skillButtons [i].pause = m_pause;
						} else {
							m_skillButtons [i].pauseMulti = m_pause;
						}
					}
				}
			}
			// A pause always ends with the black dim at 0.75.
			FadeOut();
		}
	}

	/// <summary>
	/// Restores arrows, list touch, back frame, effects and button pause from the saved flags, then
	/// decides which dim to keep.
	/// </summary>
	public void Resume()
	{
		if (m_pause)
		{
			m_pause = false;

			if (m_arrowU != null && m_arrowD != null)
			{
				// m_pause is already false here, so requestArrowDisp is not skipped.
				requestArrowDisp(m_canTouchList);
				uiUtil.SetActive(m_arrowU.gameObject, m_arrowVisibleU);
				uiUtil.SetActive(m_arrowD.gameObject, m_arrowVisibleD);
			}
			if (m_listSkill != null)
			{
				m_listSkill.SetTouchEnable(m_canTouchList);
			}
			if (m_objFrameBack != null && m_objFrameBack.gameObject != null)
			{
				uiUtil.SetActive(m_objFrameBack.gameObject, m_canTouchButton);
			}

			ResumeEffect(m_efSkillCharge);
			ResumeEffect(m_efSkillTouch);
			ResumeEffect(m_efSkillUse);
			ResumeEffect(m_efHeal);

			// Buttons are unpaused through the same flag Pause used for this connection type.
			if (m_skillButtons != null)
			{
				for (int i = 0; i < ValidSkillCount; ++i)
				{
					if (m_skillButtons[i] != null) {
						if(SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti() == false) {
							m_skillButtons[i].pause = m_pause;
						} else {
							m_skillButtons[i].pauseMulti = m_pause;
						}
					}
				}
			}

			// After a resume, remote players' characters and AI-controlled ones stay dimmed. Only
			// a character that is alive and controlled here fades back in.
			bool isActiveFadeIn = true;
			// 他プレイヤーのキャラ、AI操作中は暗いまま
			if( m_canTouchList == false && SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMulti()) {
				if (SingletonMonoBehaviour<SubPartyMng>.instance.connect.IsMyChara (Index.GetIndex(this.partyOrder, false)) == false) {
					FadeOutForOtherPC();
					isActiveFadeIn = false;
				}
			} else if(autoPlaySkillList) {
				FadeOutForAI();
				isActiveFadeIn = false;
			}

			// A dead member keeps its dim after resume.
			if ( isActiveFadeIn && isAlive)
			{
				FadeInBlack();
			}
		}
	}

	/// <summary>
	/// Restores effects and clears the black dim without touching m_pause, so a pause is still
	/// active afterwards.
	/// </summary>
	public void ResumeOnSelectChara()
	{
		ResumeEffect(m_efSkillCharge);
		ResumeEffect(m_efSkillTouch);
		ResumeEffect(m_efSkillUse);
		ResumeEffect(m_efHeal);
		FadeInBlack();
	}

	/// <summary>
	/// True between Pause and Resume.
	/// </summary>
	public bool IsPause()
	{
		return m_pause;
	}
	#endregion

	#region Fade
	/// <summary>
	/// Full black dim at 0.75, remembered so FadeIn can restore it.
	/// </summary>
	public void FadeOut()
	{
		if (m_fade != null)
		{
			m_fadeBlack = 0.75f;
			m_fade.SetFadeColor(Color.black);
			m_fade.FadeOut();
		}
	}

	public void FadeIn()
	{
		if (m_fade != null)
		{
			// A black dim takes priority over a red one. Red shows only when no black level is
			// set, and with neither the fade clears fully.
			if (m_fadeBlack > 0f)
			{
				m_fade.SetFadeColor(Color.black);
				m_fade.FadeTo(m_fadeBlack);
			}
			else if (m_fadeRed > 0f)
			{
				m_fade.SetFadeColor(new Color(0.384f, 0f, 0f));
				m_fade.FadeTo(m_fadeRed);
			}
			else
			{
				m_fade.FadeIn();
			}
		}
	}

	/// <summary>
	/// Clears the black level. FadeIn then shows red if a red level remains, or clears fully.
	/// </summary>
	public void FadeInBlack()
	{
		m_fadeBlack = 0f;
		FadeIn();
	}

	/// <summary>
	/// Clears the red level. FadeIn then restores any black level, or clears fully.
	/// </summary>
	public void FadeInRed()
	{
		m_fadeRed = 0f;
		FadeIn();
	}

	/// <summary>
	/// Black dims for another player's character (0.5) and for AI control (0.7). Both are
	/// remembered for FadeIn.
	/// </summary>
	public void FadeOutForOtherPC()
	{
		m_fadeBlack = 0.5f;
		FadeTo(m_fadeBlack, Color.black);
	}

	public void FadeOutForAI()
	{
		m_fadeBlack = 0.7f;
		FadeTo(m_fadeBlack, Color.black);
	}

	/// <summary>
	/// The red level is stored even when black is active, so FadeInBlack can show it later.
	/// </summary>
	public void FadeStatus()
	{
		m_fadeRed = 0.58f;
		// Red dimming never overrides an active black dim, such as AI control or another player's
		// character.
		if (m_fadeBlack <= 0f)
		{
			FadeTo(m_fadeRed, new Color(0.384f, 0f, 0f));
		}
	}

	/// <summary>
	/// Sets colour and level directly, without changing the remembered levels.
	/// </summary>
	public void FadeTo(float a, Color color)
	{
		if (m_fade != null)
		{
			m_fade.SetFadeColor(color);
			m_fade.FadeTo(a);
		}
	}
	#endregion
	#region Arrow
	/// <summary>
	/// 矢印を呼ぶとなる場合はこちらに呼んでください。
	/// </summary>
	private void requestArrowDisp(bool isDisp)
	{
		// Arrows stay hidden while paused. Resume calls this again once m_pause is cleared.
		if(m_pause) {
			return;
		}

		// Turns the whole arrow object on or off. UpdateArrowVisible decides the individual arrows
		// inside it.
		if (m_objArrow != null && m_objArrow.transform != null)
		{
			uiUtil.SetActive(m_objArrow, isDisp);
		}
	}
	#endregion
	#region AI
	/// <summary>
	/// Switches every button and the list between AI and manual play, dimming the panel for AI.
	/// </summary>
	public void SetAIMode(bool flag)
	{
		if (m_skillButtons != null)
		{
			for (int i = 0; i < SkillNumMax; ++i)
			{
				m_skillButtons[i].autoPlay = flag;
			}
		}
		// The setter refuses AI mode for a dead member or on the result screen, so the list may
		// stay touchable.
		autoPlaySkillList = flag;
		if (flag)
		{
			FadeOutForAI();
		}
		else
		{
			// Leaving AI mode stops any automatic skill run or move. The dim is cleared unless
			// paused.
			StopAutoUseSkill();
			StopAutoMoveSkillButton();
			if (!m_pause)
			{
				FadeInBlack();
			}
		}
	}
	#endregion

	#region Player Icon
	/// <summary>
	/// Helper that loads and shows the player mark sprite. It is created on first use and disposed
	/// on unload.
	/// </summary>
	private SpriteUseHelper playerIconSprite;

	/// <summary>
	/// Shows the player mark for the member. Not used for NPC members, which UpdatePlayerIconNPC
	/// handles.
	/// </summary>
	private void UpdatePlayerIcon()
	{
		if (m_member == null) {
			return;
		}
		if (m_charaInfo == null) {
			return;
		}
		if (isNpc) {
			return;
		}
		// Outside multiplayer, the mark is only toggled, and it shows only for the fourth party
		// slot.
		if (Multi.Enable == false) {
			uiUtil.SetActive(m_charaInfo, "Support_Mark", m_member.partyorder == (int)eMISSION_PARTY_ORDER.FOURTH);
		} else {
			// The userid is mapped to a player number. -1 keeps the NPC icon.
			int playerNo = Multi.GetPlayerNumber (m_member.userid);
			string iconName = PlayerNpcIcon;
			// Player numbers are 0-based and icons 1-based. Player 0 uses bt_ope_icon01, and an
			// unknown player (-1) uses the NPC icon.
			if (0 <= playerNo) {
				playerNo = (playerNo + 1);
				iconName = string.Format (PlayerIconFormat, playerNo);
			}

			// The helper is built once and later reloaded with the new name.
			if (playerIconSprite == null) {
				playerIconSprite = new SpriteUseHelper(m_charaInfo, "Support_Mark", iconName, loadPriority);
			} else {
				playerIconSprite.LoadAndSetup(m_charaInfo, "Support_Mark", iconName, loadPriority);
			}
		}
	}
	/// <summary>NPCアイコンのみ再描画</summary>
	private void UpdatePlayerIconNPC()
	{
		if (m_charaInfo == null) {
			return;
		}

		if(Multi.Enable == false) {
			return;
		}

		if (playerIconSprite == null) {
			playerIconSprite = new SpriteUseHelper(m_charaInfo, "Support_Mark", PlayerNpcIcon, loadPriority);
		} else {
			playerIconSprite.LoadAndSetup(m_charaInfo, "Support_Mark", PlayerNpcIcon, loadPriority);
		}
	}
	/// <summary>
	/// Disposes the mark sprite helper so the next update builds a new one.
	/// </summary>
	private void UnloadPlayerIcon()
	{
		if (playerIconSprite != null) {
			playerIconSprite.Dispose();
			playerIconSprite = null;
		}
	}
	#endregion Player Icon

	#region Connect
	/// <summary>NPC変更フラグ用</summary>
	private bool isNpc = false;
	/// <summary>
	/// Last value given to SetMultiMode. Only changes are applied.
	/// </summary>
	private bool m_MultiMode = false;

	/// <summary>
	/// Puts buttons and list into or out of auto play. Unlike SetAIMode it does not change the
	/// fade.
	/// </summary>
	public void SetMultiMode(bool flag)
	{
		if (m_MultiMode != flag) {
			m_MultiMode = flag;
			if (m_skillButtons != null) {
				for (int i = 0; i < SkillNumMax; ++i) {
					m_skillButtons [i].autoPlay = flag;
				}
			}
			autoPlaySkillList = flag;
			if (!flag) {
				StopAutoUseSkill ();
				StopAutoMoveSkillButton ();
			}
		}
	}

	/// <summary>
	/// Marks the member as NPC-driven or player-driven and refreshes the mark. Ignored on the
	/// result screen.
	/// </summary>
	public void SetNpc(bool flag)
	{
		if(m_result) {
			return;
		}
		// 本当は最初からAIフラグ立っていて欲しい。
		// でも、呼ばれるのが 2nd - 4th Skipされる。
		// 次に設定される AI フラグは、
		// 介入者の AI 設定を保持します。
		SetMultiMode (flag);
		// isNpc is set after SetMultiMode and before the icon update, which reads it.
		isNpc = flag;
		if (flag) {
			// アイコンのみ再描画
			UpdatePlayerIconNPC ();
		} else {
			UpdatePlayerIcon ();
		}
	}
	#endregion

	#region Result
	/// <summary>
	/// リザルト表示に遷移した際に実行し、表示を削除する
	/// </summary>
	public void SetResultMode()
	{
		// Set first, because the stop and hide calls below and the touch setters check m_result.
		m_result = true;
		// オートで走ってるスキル処理と、スキル送り処理を止める
		StopAutoUseSkill();
		// Both automatic coroutines are stopped before any part they use is hidden or unloaded.
		StopAutoMoveSkillButton();

		// Fade, スキルの Frame Fade OFF
		if (m_fade != null)
		{
			// The dim is removed so the result screen shows undimmed.
			m_fade.FadeTo(0f);
		}
		// An empty slot hides the whole panel. A member keeps the character and exp gauge on
		// screen.
		if (m_member == null)
		{
			DispOff();
		}
		else
		{// 以下リザルト移行に必要な非表示関係処理
			// Reel, empty frame and select frame are hidden. The info block stays.
			if (m_objChara != null && m_objChara.transform != null)
			{
				uiUtil.SetActive(m_objChara.transform, "Offset/Reel_Info", false);
				uiUtil.SetActive(m_objChara.transform, "Offset/Empty_Frame", false);
				uiUtil.SetActive(m_objChara.transform, "Offset/Select", false);
			}
			// Only the valid buttons are hidden, because the others were already removed from the
			// reel.
			if (m_skillButtons != null)
			{
				for (int i = 0; i < ValidSkillCount; ++i)
				{
					if (m_skillButtons[i] != null)
					{
						m_skillButtons[i].DispOff();
					}
				}
			}
			if (m_listSkill != null)
			{
				m_listSkill.DispOff();
			}

			if (m_objArrow != null && m_objArrow.transform != null && m_objArrow.gameObject.activeSelf) {
				uiUtil.PlayAnim(m_objArrow.transform, "close");
			}

			SetEffectActive(m_efSkillCharge, false);
			SetEffectActive(m_efSkillTouch, false);
			SetEffectActive(m_efSkillUse, false);
			SetEffectActive(m_efHeal, false);

			// アイテム
			if (m_itemIcon != null)
			{
				uiUtil.SetActive(m_itemIcon.gameObject, false);
			}

			if (m_objFrameBack.gameObject != null)
			{
				uiUtil.SetActive(m_objFrameBack.gameObject, false);
			}
			if (m_fade != null)
			{
				m_fade.DispOff();
			}
			if (m_gaugeExp != null)
			{
				// The exp gauge stays visible on the result screen while everything else is hidden
				// or unloaded.
				m_gaugeExp.Disp();
			}
		}

		// The exp gauge, HP gauge and character object are kept so the result screen can still
		// animate exp and level.
		UnloadForResult();
	}

	/// <summary>
	/// 必要なものの開放 & ユーザ情報を保持したインスタンス管理
	/// </summary>
	private void UnloadForResult()
	{
		// Commonメソッド集結
		this.FinalizeQuickChargeEffect ();

		// The same per-member cleanup as UnloadExceptCommons. The HP gauge, exp gauge and
		// character object are left loaded.
		UnloadItemIconSprites();
		UnloadPlayerIcon();
		StopShakeCharaInfo();
		StopSetItemIcon();
		StopAutoUseSkill();
		StopAutoMoveSkillButton();

		// Effects and textures are not needed on the result screen, so they are released here
		// rather than in Unload.
		UnloadObject(ref m_efSkillCharge);
		UnloadObject(ref m_efSkillTouch);
		UnloadObject(ref m_efSkillUse);
		UnloadObject(ref m_efHeal);

		if (m_skillTouchTextures != null)
		{
			for (int i = m_skillTouchTextures.Length - 1; 0 <= i; --i)
			{
				if (m_skillTouchTextures[i] != null)
				{
					SingletonMonoBehaviour<nguiResourceMng>.instance.Unload(m_skillTouchTextures[i]);
				}
			}
			m_skillTouchTextures = null;
		}

		UnloadObject(ref m_objArrow);
		UnloadObject(ref m_objFrameBack);

		if (m_fade != null)
		{
			m_fade.Unload();
		}

		// スキルボタンの開放制御
		if (m_skillButtons != null)
		{
			// Buttons are unloaded and the counts reset, as in UnloadExceptCommons.
			for (int i = 0; i < SkillNumMax; ++i)
			{
				if (m_skillButtons[i] != null)
				{
					m_skillButtons[i].Unload();
				}
			}
			m_skillButtons = null;
			m_validSkillCount = SkillNumMax;
			beforeCheckSkillCount = 0;
		}
		if (m_listSkill != null)
		{
			m_listSkill.Unload();
			m_listSkill = null;
		}
		m_itemIcon = null;
		if (m_iconStatusA != null)
		{
			m_iconStatusA.Unload();
			m_iconStatusA = null;
		}
		if (m_iconStatusB != null)
		{
			m_iconStatusB.Unload();
			m_iconStatusB = null;
		}

		// The continue data is dropped so a later reload cannot restore charge from this battle.
		UnSetContinueData(); // 継続データ削除
		StopWaitLoad();
	}
	#endregion

	#region Helper
	/// <summary>
	/// True when the shown member belongs to the given user. False for an empty slot.
	/// </summary>
	public bool IsUser(string userid)
	{
		if (m_member == null)
		{
			return false;
		}

		return m_member.userid == userid;
	}

	/// <summary>
	/// Compares the member's own party order, not partyOrder, as a battle index. False for an empty
	/// slot.
	/// </summary>
	public bool Equals(eBATTLE_INDEX index)
	{
		if (m_member == null)
		{
			return false;
		}
		eBATTLE_INDEX i = Index.GetIndex(m_member.partyorder, false);
		return i == index;
	}

	#endregion
}
