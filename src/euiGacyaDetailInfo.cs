/*
 * Shows a detail panel for gacha equipment. It also has a separate text panel, whose two prefabs
 * and sprites load in SceneMain and are instantiated hidden, and isInit then lets DispWait play
 * the open animation. Public update methods are called from outside and do nothing until Init has
 * set mTrans. They fill the panel for one item (rarity stars, skill, stat rows via SetParam) or
 * for a set (per-part item labels, the weapon skill and the set text panel). Arrow and detail
 * button touches are forwarded to the euiGacyaTop scene if it exists. Every sprite name loaded is
 * recorded in m_nguiSpriteList so Unload can release it when the scene ends.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// ガチャシーン:装備詳細表示.
/// </summary>
public class euiGacyaDetailInfo : euiScene
{
	/// <summary>
	/// Order matches the ParamTag indexes used by callers of SetParam: 0 is the attack background,
	/// 1 defence, 2 any other stat.
	/// </summary>
	private enum eTag	//画像のタグ
	{
		ATK,
		DEF,
		OTHER,
	}

	/// <summary>
	/// Detail panel prefab; mTrans is its instantiated transform, and it stays null until Init
	/// runs, so the public update methods and FitWin return early before then.
	/// </summary>
	private nguiObject m_InfoUi;
	private Transform mTrans;
	/// <summary>
	/// Text panel prefab; transText is set only by InitText and is needed by FitWin.
	/// </summary>
	private nguiObject m_TextUi;
	private Transform transText;
	private string[] ParamTag;
	/// <summary>
	/// Star sprites indexed by rarity minus one, so rarity 3 selects Rare[2]; the set view always
	/// uses the last entry.
	/// </summary>
	private string[] Rare;
	
	//登録したnguiのSprite（unload時に使用）
	private List<string> m_nguiSpriteList = new List<string>();

	/// <summary>
	/// Non-null while a DispWait is pending; DispWait clears it itself, and hiding stops and clears
	/// it.
	/// </summary>
	private IEnumerator m_DispWaitCor;
	/// <summary>
	/// Stored by CloseAnime and invoked from CallBackAnime when the "close" animation reports back;
	/// it is not cleared after use.
	/// </summary>
	private Action OnCloseEndAction;

	public Transform cachedTransform{ get {return mTrans;} }

	//----------------------
	
	//シーン終了
	protected override void FinalizeScene()
	{
		Unload();
	}
	
	//シーンメイン
	protected override IEnumerator SceneMain()
	{
		{
			m_transform.localScale = new Vector3
				(
					uiUtil.screenScale,
					uiUtil.screenScale,
					uiUtil.screenScale
			        );
		}
		
		// Stays false until both panels are instantiated; DispWait polls it, so a show request
		// made during loading is deferred rather than lost.
		isInit = false;
			
		Load();

		// Both loads are awaited before either error is checked; an error ends the scene without
		// Init, leaving mTrans and transText null.
		if (!m_InfoUi.isLoaded)
		{
			yield return WaitLoadObject(m_InfoUi);
		}
		
		if (!m_TextUi.isLoaded)
		{
			yield return WaitLoadObject(m_TextUi);
		}

		if (m_InfoUi.isError)
		{
			EndScene();
			yield break;
		}

		if (m_TextUi.isError)
		{
			EndScene();
			yield break;
		}
		
		Init();
		InitText();
		
		isInit = true;
	}
	
	//表示切替
	protected override void SetVisible(bool visible)
	{
		// Repeating the current state is ignored, so DispWait is never started twice for one show.
		if (m_visible == visible) return;
		
		m_visible = visible;
		

		if(visible)
		{
			this.ChangeLoadPriority(m_InfoUi);//ロードの優先順を戻す
			this.ChangeLoadPriority(m_TextUi);//ロードの優先順を戻す

			if (m_DispWaitCor == null)
			{
				m_DispWaitCor = DispWait();
				CoroutineMng.Start(m_DispWaitCor);
			}
		}
		else
		{
			// Cancels a pending open so the animation cannot play after the panel has been hidden.
			if(m_DispWaitCor != null)
			{
				CoroutineMng.Stop(m_DispWaitCor);
				m_DispWaitCor = null;
			}
			// Only the detail panel is deactivated here; the text panel is hidden by CloseAnime or
			// UpdateSingleFutureInfo.
			DispOffWait();
		}
	}

	private IEnumerator DispWait()
	{
		while(!isInit)
		{
			yield return null;
		}

		uiUtil.PlayAnim(mTrans, "open");
		m_DispWaitCor = null;
	}

	private void DispOffWait()
	{
		uiUtil.SetActive(mTrans, false);
	}

	/// <summary>
	/// 表示判定.
	/// </summary>
	public override bool IsActive()
	{
		// Visibility is judged from the detail panel alone.
		return uiUtil.IsActive(m_InfoUi);
	}
	
	//ロード
	private void Load()
	{
		// The null checks let Load run again without reloading prefabs that are already held.
		if(m_InfoUi == null)
		{
			m_InfoUi = LoadObject("Shop_Chest_Detail_Info2");
		}
		if(m_TextUi == null)
		{
			m_TextUi = LoadObject("Shop_Chest_Detail_Label");
		}

		ParamTag = new string[]{"yk_dtl_option_background3",
								"yk_dtl_option_background4",
								"yk_dtl_option_background1"};

		for(int i = 0; i < ParamTag.Length; ++i)
		{
			LoadSpriteAndAddList(ParamTag[i]);
		}

		Rare = new string[]{"itemicon_star01",
							"itemicon_star02",
							"itemicon_star03",
							"itemicon_star04",
							"itemicon_star05"};

		for(int i = 0; i < Rare.Length; ++i)
		{
			LoadSpriteAndAddList(Rare[i]);
		}
	}
	
	//アンロード
	//シーンの終了時に呼ばれる
	private void Unload()
	{
		DestroyObject (ref m_InfoUi);
		DestroyObject (ref m_TextUi);

		UnloadSprites(ref m_nguiSpriteList);
	}

	/// <summary>
	/// スプライトをロードしてリストに登録する.
	/// </summary>
	private void LoadSpriteAndAddList(string spritename)
	{
		if(!string.IsNullOrEmpty(spritename))
		{
			// Recreated if null, so a name can still be recorded after the list was cleared.
			if(m_nguiSpriteList == null) m_nguiSpriteList = new List<string>();
			// Duplicate names are skipped, so each sprite is loaded once and listed once for
			// UnloadSprites.
			if(!m_nguiSpriteList.Contains(spritename))
			{
				LoadSprite(spritename, 10);		// 合成を避けるために少し大げさめの値を設定する
				m_nguiSpriteList.Add(spritename);
			}
		}
	}

	//初期化
	private void Init()
	{
		// Instantiated under this scene's GameObject and kept hidden until DispWait plays "open".
		m_InfoUi.Instantiate(base.gameObject);
		Transform ub = mTrans = m_InfoUi.transform;
		
		uiUtil.SetActive(ub, false);

		// Buttons are wired only when euiGacyaTop exists; otherwise the arrows and the detail
		// button have no touch handler.
		euiGacyaTop scene = nguiMng.instance.GetScene<euiGacyaTop>();

		if(scene != null)
		{
			euiButton.AddTouchEvent(ub, "Offset/Arrow_Offset/Arrow_L", scene.OnTouchArrowL);
			euiButton.AddTouchEvent(ub, "Offset/Arrow_Offset/Arrow_R", scene.OnTouchArrowR);
			euiButton.AddTouchEvent(ub, "Offset/Button_Detail", scene.OnTouchNotice);
		}
		
		uiUtil.InitAnim(ub, new string[]{"idle_out", "open", "close"});
		
		// CallBackAnime receives the animation tags, and only "close" is acted on.
		uiUtil.RegisterAnimCallBack(ub, CallBackAnime);

		uiUtil.SetLabelMsg(ub, "Offset/Item_Info/Skill_Info/Head/Label", "SYS_MAIN_SKILL");

		Transform hight = mTrans.FindChild( "Offset/Item_Info/Performance_Info/Head1" );		// 高さが大きい
		hight.localPosition = new Vector3( -105f, 0f );
	}

	/// <summary>
	/// ウィンドウサイズを合わせる
	/// </summary>
	/// <param name="cnt">個数</param>
	public void FitWin(int cnt)
	{
		// Does nothing until both Init and InitText have run. Example: cnt 1 puts the panel at y
		// 293 and the text at y -40; any other count, including 0, uses 245 and -85.
		if(mTrans == null || transText == null)
		{
			return;
		}

		if(cnt == 1)
		{
			mTrans.localPosition = new Vector3(0, 293.0f);
			transText.localPosition = new Vector3(0, -40.0f);
		}
		else
		{
			mTrans.localPosition = new Vector3(0, 245.0f);
			transText.localPosition = new Vector3(0, -85.0f);
		}
	}

	private void InitText()
	{
		m_TextUi.Instantiate(base.gameObject);
		Transform ub = transText = m_TextUi.transform;

		uiUtil.SetActive(ub, false);

		// Starting position of the text panel until FitWin moves it.
		ub.localPosition = new Vector3(0, 65);
	}
	
	private void CallBackAnime(GameObject obj, string tag)
	{		
		switch(tag)
		{
		case "close":
			
			// Guards against a callback arriving after the panel transform is gone.
			if(mTrans == null) return;
			
			if(OnCloseEndAction != null)
			{
				OnCloseEndAction();
			}
			
			break;
		}
	}
	
	/// <summary>
	/// Re-enables the arrows that CloseAnime disabled.
	/// </summary>
	public void OpenAnime()
	{
		if(mTrans != null)
		{
			uiUtil.PlayAnim(mTrans, "open");
			euiButton.SetTouchEventEnable(mTrans, "Offset/Arrow_Offset/Arrow_L", true, true);
			euiButton.SetTouchEventEnable(mTrans, "Offset/Arrow_Offset/Arrow_R", true, true);
		}
	}
	
	public void CloseAnime(Action cb)
	{
		if(mTrans != null)
		{
			// Arrows are disabled before closing so they cannot be touched during the animation.
			euiButton.SetTouchEventEnable(mTrans, "Offset/Arrow_Offset/Arrow_L", false, true);
			euiButton.SetTouchEventEnable(mTrans, "Offset/Arrow_Offset/Arrow_R", false, true);
			uiUtil.PlayAnim(mTrans, "close");
			// cb is stored only when the panel exists, so if Init never ran the callback never
			// fires.
			OnCloseEndAction = cb;
		}

		if(m_TextUi != null)
		{
			// The text panel is hidden at once, without waiting for the close animation.
			uiUtil.SetActive(m_TextUi, false);
		}
	}
	
	/// <summary>
	/// 未来の装備情報の更新
	/// </summary>
	/// <param name="idx">index</param>
	/// <param name="max">装備数</param>
	public void UpdateFutureInfo(int idx, int max)
	{
		if(mTrans != null)
		{
			// A single item hides both arrows and the dot label.
			if(max == 1)
			{
				uiUtil.SetActive(mTrans, "Offset/Arrow_Offset/Arrow_L", false);
				uiUtil.SetActive(mTrans, "Offset/Arrow_Offset/Arrow_R", false);
				uiUtil.SetActive(mTrans, "Offset/Dot_Label", false);
			}
			else
			{
				uiUtil.SetActive(mTrans, "Offset/Arrow_Offset/Arrow_L", true);
				uiUtil.SetActive(mTrans, "Offset/Arrow_Offset/Arrow_R", true);

				// Builds one character per item, "0" at idx and "1" elsewhere. For example, idx 1
				// and max 3 give "101". A max of 0 or less also takes this branch and yields an
				// empty label.
				string cnt = string.Empty;

				for(int i = 0; i < max; i++)
				{
					if(i == idx)
					{
						cnt += "0";
					}
					else
					{
						cnt += "1";
					}
				}

				uiUtil.SetActive(mTrans, "Offset/Dot_Label", true);
				uiUtil.SetLabelMsg(mTrans, "Offset/Dot_Label", cnt);
			}
		}
	}

	/// <summary>
	/// 未来の装備情報の更新(セット)
	/// </summary>
	/// <param name="setId">セットID</param>
	/// <param name="idList">装備IDリスト</param>
	public void UpdateSetFutureInfo(string setId, List<string> idList)
	{
		if(mTrans != null)
		{
			// Switches from the single-item layout to the set layout and hides the single-item
			// sub-panels.
			uiUtil.SetActive(mTrans, "Offset/Item_Info", false);
			uiUtil.SetActive(mTrans, "Offset/Set_Info", true);
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Performance_Info", false);
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Rare_Offset", false);
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Skill_Info", false);

			uiUtil.SetLabelMsg(mTrans, "Offset/Head/Label", setId);
			uiUtil.SetSprite(mTrans, "Offset/Head/Star", Rare[Rare.Length - 1]);

			int cnt = idList.Count;

			for(int i = 0; i < cnt; i++)
			{
				// Entries are equipment ids; GetItemId turns each into the item id used for
				// dbEquipment and the labels, while the weapon table below is queried with the raw
				// entry.
				string itemid = Earth.Item.GetItemId(idList[i]);
				
				entityEquipment Equipment = dbEquipment.instance.Get(itemid);

				if(Equipment != null)
				{
					// Each part writes only its own Equip slot label; positions not matched by a
					// case are ignored, and slots for parts absent from the list keep their
					// previous text.
					switch(Equipment.position)
					{
					case eEQUIPMENT_PART.WEAPON:
						uiUtil.SetLabelMsg(mTrans, "Offset/Set_Info/Equip0/Item_Label", itemid);
						break;
					case eEQUIPMENT_PART.PROTECTORS_HEAD:
						uiUtil.SetLabelMsg(mTrans, "Offset/Set_Info/Equip1/Item_Label", itemid);
						break;
					case eEQUIPMENT_PART.PROTECTORS_BODY:
						uiUtil.SetLabelMsg(mTrans, "Offset/Set_Info/Equip2/Item_Label", itemid);
						break;
					case eEQUIPMENT_PART.PROTECTORS_FOOTS:
						uiUtil.SetLabelMsg(mTrans, "Offset/Set_Info/Equip3/Item_Label", itemid);
						break;
					case eEQUIPMENT_PART.PROTECTORS_BACK:
						uiUtil.SetLabelMsg(mTrans, "Offset/Set_Info/Equip4/Item_Label", itemid);
						break;
			        }
		        }

				// Only the first entry is looked up as a weapon for the skill icon; if that lookup
				// fails or there are no skill ids, Skill_Icon keeps its previous state.
				if(i == 0)//武器
		        {
					entityEquipmentWeapon weapon = dbEquipmentWeapon.instance.Get( idList[i] );
					
					if( weapon != null )
					{
						if( weapon.initialSkillId != null )
			            {
							// Only the first initial skill id is shown.
							entityTriggerSkill skill = dbTriggerSkill.instance.Get( weapon.initialSkillId[0] );
							if(skill != null)
							{
								uiUtil.SetActive(mTrans, "Offset/Set_Info/Skill_Icon", true);
								uiUtil.SetSkillIcon(mTrans, "Offset/Set_Info/Skill_Icon", skill.skillCategory, false);
								uiUtil.SetSkillIconRank(mTrans, "Offset/Set_Info/Skill_Icon/Rank", skill.skillRank, false);
								uiUtil.SetLabelMsg(mTrans, "Offset/Set_Info/Skill_Icon/Label", skill.id);
								uiUtil.SetSkillLabelColor(mTrans, "Offset/Set_Info/Skill_Icon/Label", skill.skillCategory, false);
							}
				            else
				            {
				                uiUtil.SetActive(mTrans, "Offset/Set_Info/Skill_Icon", false);
				            }
			            }
		            }
	            }
        	}
		}

		if(m_TextUi != null)
		{
			uiUtil.SetActive(m_TextUi, true);
			
			if(m_TextUi.transform != null)
			{
				// The head label is given the set id with "_TEXT" appended.
				uiUtil.SetLabelMsg(m_TextUi.transform, "Offset/Head_Label", setId + "_TEXT");
			}
		}
	}
	
	/// <summary>
	/// 未来の装備情報の更新(単品)
	/// </summary>
	public void UpdateSingleFutureInfo(string equipId)
	{
		if(mTrans != null)
		{
			// Switches back to the single-item layout; Skill_Info starts hidden and is re-shown
			// only when a skill is found below.
			uiUtil.SetActive(mTrans, "Offset/Item_Info", true);
			uiUtil.SetActive(mTrans, "Offset/Set_Info", false);
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Performance_Info", true);
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Rare_Offset", true);
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Skill_Info", false);
			
			string itemid = Earth.Item.GetItemId(equipId);

			// All five stars are hidden and then the first item.rare are re-shown; rarity 3 shows
			// Star1 to Star3. The Rare index below expects item.rare from 1 to 5.
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Rare_Offset/Star1", false);
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Rare_Offset/Star2", false);
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Rare_Offset/Star3", false);
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Rare_Offset/Star4", false);
			uiUtil.SetActive(mTrans, "Offset/Item_Info/Rare_Offset/Star5", false);

			entityItem item = dbItem.instance.Get(itemid);
			
			if(item != null)
			{
				for(int i = 0; i < item.rare; i++)
				{
					uiUtil.SetActive(mTrans, "Offset/Item_Info/Rare_Offset/Star" + (i + 1), true);
				}

				uiUtil.SetLabelMsg(mTrans, "Offset/Head/Label", itemid);
				uiUtil.SetSprite(mTrans, "Offset/Head/Star", Rare[item.rare - 1]);
			}

			// dbEquipment is queried by item id, while the weapon and protector tables below take
			// the equipment id.
			entityEquipment Equipment = dbEquipment.instance.Get(itemid);

			if(Equipment != null)
			{
				// Weapons show their first trigger skill; any other part shows its passive skill.
				if(Equipment.position == eEQUIPMENT_PART.WEAPON)//武器
				{
					entityEquipmentWeapon weapon = dbEquipmentWeapon.instance.Get( equipId );
					
					if( weapon != null )
					{
						if( weapon.initialSkillId != null )
			            {
							entityTriggerSkill skill = dbTriggerSkill.instance.Get( weapon.initialSkillId[0] );
							
							if(skill != null)
							{
								uiUtil.SetActive(mTrans, "Offset/Item_Info/Skill_Info", true);
								uiUtil.SetSkillIcon(mTrans, "Offset/Item_Info/Skill_Info/Skill_Icon", skill.skillCategory, false);
								uiUtil.SetSkillIconRank(mTrans, "Offset/Item_Info/Skill_Info/Skill_Icon/Rank", skill.skillRank, false);
								uiUtil.SetLabelMsg(mTrans, "Offset/Item_Info/Skill_Info/Skill_Icon/Label", skill.id);
								uiUtil.SetSkillLabelColor(mTrans, "Offset/Item_Info/Skill_Info/Skill_Icon/Label", skill.skillCategory, false);
								uiUtil.SetLabelMsg(mTrans, "Offset/Item_Info/Skill_Info/Exp_Label", skill.id + "_TEXT");
							}
			        	}
		        	}
	            }
				else
	            {
					// Here the part comes from GetPart, while the stat lookup further down passes
					// Equipment.position.
					entityEquipmentProtectors protectors = dbEquipmentProtectors.instance.Get( equipId, dbEquipmentProtectors.instance.GetPart(equipId) );
					
					if( protectors != null )
					{
						if( protectors.initialSkillId != null )
			            {
							entityPassiveSkill skill = dbPassiveSkill.instance.Get( protectors.initialSkillId );
							
							if(skill != null)
							{
								uiUtil.SetActive(mTrans, "Offset/Item_Info/Skill_Info", true);
								
								// The guard icon is used only when skillAction names a trigger
								// skill that reports IsGuardSkill; otherwise the passive icon is
								// used, and the label colour is always passive.
								if (string.IsNullOrEmpty(skill.skillAction)) 
								{
									uiUtil.SetSkillIcon(mTrans, "Offset/Item_Info/Skill_Info/Skill_Icon", eSKILL_CATEGORY.PASSIVE, false);
				                } 
								else 
								{
									entityTriggerSkill info = dbTriggerSkill.instance.Get(skill.skillAction);
									if (info != null && info.IsGuardSkill()) 
									{
										uiUtil.SetSkillIcon(mTrans, "Offset/Item_Info/Skill_Info/Skill_Icon", eBATTLE_SKILL_CATEGORY.GUARD, false);
				                    } 
									else 
									{
										uiUtil.SetSkillIcon(mTrans, "Offset/Item_Info/Skill_Info/Skill_Icon", eSKILL_CATEGORY.PASSIVE, false);
				            	    }
				                }
								
								uiUtil.SetSkillIconRank(mTrans, "Offset/Item_Info/Skill_Info/Skill_Icon/Rank", skill.skillRank, false);
								uiUtil.SetLabelMsg(mTrans, "Offset/Item_Info/Skill_Info/Skill_Icon/Label", skill.id);
								uiUtil.SetSkillLabelColor(mTrans, "Offset/Item_Info/Skill_Info/Skill_Icon/Label", eSKILL_CATEGORY.PASSIVE, false);
								uiUtil.SetLabelMsg(mTrans, "Offset/Item_Info/Skill_Info/Exp_Label", skill.id + "_TEXT");
							}
			        	}
		        	}
	            }

	        	//武器性能情報 Performance_Info
	        	//攻撃力
	        	Transform head1 = mTrans.FindChild("Offset/Item_Info/Performance_Info/Head1");
	        	// Hidden first; SetParam shows it again only for a positive value.
	        	uiUtil.SetActive(head1, false);
		
				if(Equipment.position == eEQUIPMENT_PART.WEAPON)//武器
				{
					entityEquipmentWeapon weapon = dbEquipmentWeapon.instance.Get( equipId );
					
					// The int.MinValue default makes the sum negative when no weapon row exists,
					// so the row stays hidden. For example, atk 120 plus buildup 30 shows 150, but
					// atk 120 with no weapon row adds int.MinValue and stays hidden.
					int buildupValueMax = int.MinValue;
					if( weapon != null )
					{
						// 装備品ビルドアップ最大値代入
						buildupValueMax = weapon.buildupValueMax;
					}
					
					// Weapons show attack plus maximum buildup in Head1; protectors show defence
					// plus buildup via the else branch.
					SetParam(head1, Equipment.atk + buildupValueMax, ParamTag[0], "SYS_EQUIP_LABEL_ATK");
		        }
				else
				{
					entityEquipmentProtectors protectors = dbEquipmentProtectors.instance.Get( equipId, Equipment.position );
					
					int buildupValueMax = int.MinValue;
					if( protectors != null )
					{
						// 装備品ビルドアップ最大値代入
						buildupValueMax = protectors.buildupValueMax;
					}
					
					SetParam(head1, Equipment.def + buildupValueMax, ParamTag[1], "SYS_EQUIP_LABEL_DEF");
		        }

	        	Transform head2 = mTrans.FindChild("Offset/Item_Info/Performance_Info/Head2");
	        	// All the calls below write to the same Head2 transform, and each positive value
	        	// overwrites its sprite, name and number. Only the last positive stat in this
	        	// order stays visible; for example, def 10 and dex 5 leave Head2 showing dex.
	        	uiUtil.SetActive(head2, false);

				if(Equipment.position == eEQUIPMENT_PART.WEAPON)
				{
					SetParam(head2, Equipment.def, ParamTag[1], "SYS_EQUIP_LABEL_DEF");
				}
				else
				{
					SetParam(head2, Equipment.atk, ParamTag[0], "SYS_EQUIP_LABEL_ATK");
				}
		
				SetParam(head2, Equipment.maxHp, ParamTag[2], "SYS_SKILL_PARAM_P_01");
				SetParam(head2, Equipment.str, ParamTag[2], "SYS_SKILL_PARAM_P_03");
				SetParam(head2, Equipment.vit, ParamTag[2], "SYS_SKILL_PARAM_P_04");
				SetParam(head2, Equipment.agi, ParamTag[2], "SYS_SKILL_PARAM_P_05");
				SetParam(head2, Equipment.dex, ParamTag[2], "SYS_SKILL_PARAM_P_06");
				SetParam(head2, Equipment.mAtk, ParamTag[2], "SYS_SKILL_PARAM_P_07");
				SetParam(head2, Equipment.mHeal, ParamTag[2], "SYS_SKILL_PARAM_P_08");
			}
		}

		if(m_TextUi != null)
		{
			// Set descriptions are hidden in the single-item view.
			uiUtil.SetActive(m_TextUi, false);
		}

	}
	
	private void SetParam(Transform trans, int param, string spr, string msg)
	{
		// Values of zero or less change nothing, leaving the row as the caller left it, normally
		// hidden.
		if(0 < param)
		{
			uiUtil.SetActive(trans, true);//パラメータ背景表示
			uiUtil.SetSprite(trans, spr);//パラメータ背景のスプライトを変える
			uiUtil.SetLabelMsg(trans, "Head Label", msg);//パラメータ名称
			
			EarthUILabel label = euiLayoutBase.FindComponent<EarthUILabel>( trans, "Head Label/Num Label" );
			
			if(label != null)
			{
				// The "num" value is inserted before the label message is set so that
				// SYS_EQUIP_BASE_PARAM picks up this value.
				msgMng.instance.InsertMsg("num", param);
				
				uiUtil.SetLabelMsg(label, "SYS_EQUIP_BASE_PARAM");//パラメータ
				
				// The fixed size and offset of the number label and the window are applied on
				// every positive call.
				label.SetDimensions(70, 22);
				label.transform.localPosition = new Vector3(80, 3);
			}
			
			EarthUISprite window = euiLayoutBase.FindComponent<EarthUISprite>( trans, "Head Label/Window" );
			
			if(window != null)
			{
				window.SetDimensions(350, 86);
			}
		}
	}

}
