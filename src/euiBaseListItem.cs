/*
 * A Unity list row for one production recipe, built from up to three material rows (recipeMat) and
 * one product row (recipeProduct). Each row's property setters store a value and set a bit in a
 * private updateFlag mask, and LateUpdate later turns the set bits into label text, colors and
 * active states. Refresh recounts the user's materials and works out whether every enabled
 * material is satisfied. It hands that result to the product row as the button condition, then
 * compares the recipe's rank limit with the user's rank. Setup binds the make, material and close
 * buttons to the touch handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class euiBaseListItem : nguiListItem {
	#region パーツ 
	/// <summary>
	/// Root path for the material details; every material transform is searched beneath it.
	/// </summary>
	private const string	OFS_MAT_DTL		=	"Offset/Dtl_Offset";

	/// <summary>
	/// The material number is appended to the end of this path and of OFS_MAT_ICON, so material 2
	/// looks up "Have2_Offset/Num Label2" and "Need_Offset/Item2".
	/// </summary>
	private const string	OFS_MAT_HAVE	=	"Have2_Offset/Num Label";
	private const string	OFS_MAT_ICON	=	"Need_Offset/Item";
	
	private const string	OFS_PRO_NAME	=	"Offset/Name Label";
	private const string	OFS_PRO_ICON	=	"Offset/Panel/Icon";
	private const string	OFS_PRO_TIME	=	"Offset/Time_Offset/Time Label";
	private const string	OFS_PRO_HAVE	=	"Offset/Dtl_Offset/Have_Offset/Num Label";

	/// <summary>
	/// Only one of these two panels is active: the parameter panel for equipment, the description
	/// panel for everything else.
	/// </summary>
	private const string	OFS_PRO_DTL_SETUMEI		=	"Offset/Dtl_Offset/Ex_Offset";
	private const string	OFS_PRO_DTL_NOURYOKU	=	"Offset/Dtl_Offset/Param_Offset";

	/// <summary>
	/// The recipeProduct constructor calls .gameObject on the lookups of these three paths, so they
	/// must exist under the row root or it throws.
	/// </summary>
	private const string	OFS_PRO_ITEM_BTN_OK		=	"Offset/Btn_Make";
	private const string	OFS_PRO_ITEM_BTN_MAT	=	"Offset/Btn_Material";
	private const string	OFS_PRO_ITEM_BTN_CLOSE	=	"Offset/Btn_Material_Close";

	private const string	OFS_LOCK_RANK_LABEL		=	"Offset/Rank_Short/Label";

	/// <summary>
	/// Searched under a material's icon transform rather than under the row root.
	/// </summary>
	private const string	OFS_NUM_LABEL			=	"Num Label";
	private const string	OFS_NAME_LABEL			=	"Name Label";

	#endregion

	/// <summary>
	/// Refresh calls SetSprite on this for every material whose item id is not null, so it must be
	/// set before Refresh.
	/// </summary>
	protected euiBase m_euiBase;
	public euiBase EuiBase
	{
		get{ return m_euiBase; }
		set{ m_euiBase = value; }
	}
	/// <summary>
	/// While this is null, LateUpdate draws nothing; OnDestroy empties and releases it.
	/// </summary>
	private List<recipeMat>	m_mat_list;
	public List<recipeMat> MatList
	{
		get{ return m_mat_list; }
	}

	/// <summary>
	/// Refresh, Setup, LateUpdate, OnTouchButtonProduct and IsPossibleProduction use this without a
	/// null check; only the SetButtonCondition methods check it.
	/// </summary>
	private recipeProduct	m_recipe_product;

	public Transform m_ProItem;
	public Transform ProItem
	{
		get{return m_ProItem;}set{m_ProItem = value;}
	}
	/// <summary>
	/// Refresh places material 1's item sprite on this transform; MatItem2 and MatItem3 do the same
	/// for materials 2 and 3.
	/// </summary>
	public Transform m_MatItem1;
	public Transform MatItem1
	{
		get{return m_MatItem1;}set{m_MatItem1 = value;}
	}
	public Transform m_MatItem2;
	public Transform MatItem2
	{
		get{return m_MatItem2;}set{m_MatItem2 = value;}
	}
	public Transform m_MatItem3;
	public Transform MatItem3
	{
		get{return m_MatItem3;}set{m_MatItem3 = value;}
	}

	public Transform m_HaveItem1;
	public Transform HaveItem1
	{
		get {return m_HaveItem1;} set {m_HaveItem1 = value;}
	}
	public Transform m_HaveItem2;
	public Transform HaveItem2
	{
		get {return m_HaveItem2;} set {m_HaveItem2 = value;}
	}

	public Transform m_HaveItem3;
	public Transform HaveItem3
	{
		get {return m_HaveItem3;} set {m_HaveItem3 = value;}
	}
	
	// 初期化でResultが設置/
	// 削除をResultと同タイミングで行いたいのでここで参照
	private Transform m_itemProduct;
	public Transform ItemProduct
	{
		get{return m_itemProduct;} set {m_itemProduct = value;}
	}


	/// <summary>
	/// Only set to true by SetupComplete and never cleared here.
	/// </summary>
	bool m_isSetupComplete;

	public bool IsSetupComplete()
	{
		return m_isSetupComplete;
	}

	public void SetupComplete()
	{
		m_isSetupComplete = true;
	}

	int m_ListNo;
	public int ListNo
	{
		get{ return m_ListNo;}
		set{ m_ListNo = value;}
	}
	/// <summary>
	/// Refresh reads the material ids and counts, the product ids, time, limit_rank and targetIcon
	/// from this, so it must be set before Refresh.
	/// </summary>
	entityRecipe m_Recipe;
	public entityRecipe Recipe
	{
		get{return m_Recipe;} 
		set{m_Recipe = value;}
	}


	euiBaseProduct	m_base_product;
	public euiBaseProduct BaseProduct
	{
		// Lazily finds the "Product_UI2" object and caches its component. If the object is not
		// found, it returns null and searches again on the next access, because nothing is cached.
		get
		{
			if( m_base_product != null )
			{
				return m_base_product;
			}

			GameObject productUi = GameObject.Find("Product_UI2");
			if( productUi != null )
			{
				return m_base_product = productUi.GetComponent<euiBaseProduct>();
			}
			return null;
		}
	}


	void OnDestroy()
	{
		if( m_mat_list != null )
		{
			m_mat_list.Clear();
			m_mat_list = null;
		}
	}

	/// <summary>
	/// Dirty bitmask with one bit per UPDATE value, e.g. ENABLE (4) is bit 1&lt;&lt;4 = 16. Values
	/// must stay within 0..31, since C# masks an int shift count to five bits and a value of 32
	/// would share SETUP's bit.
	/// </summary>
	private class updateFlag
	{
		int	m_flag;
		public enum UPDATE
		{
			SETUP,			// setup complete
			MATNUM,			// matNum
			MATNAME,		// matName
			CONDITION,		// 条件値
			ENABLE,			// サプライのみ有効化
			NAME,			// 生産アイテム名
			PRO_TIME,		// 生産時間表示
			RANKSHORT,		// ランク不足
			HAVE,			// 生産アイテム所有数
			RARE,			// レア表示
			TARGET_ICON,	// クエストアイテムアイコン
		};

		public updateFlag()
		{
			ResetFlag();
		}

		public bool isUpdate()
		{
			// True when any bit is set, so Update can skip all per-flag checks on frames with no
			// changes.
			if( m_flag == 0 )
			{
				return false;
			}
			return true;
		}

		public void EnableFlag( UPDATE no )
		{
			m_flag |= ( 1 << (int)no );
		}

		public void DisableFlag( UPDATE no )
		{
			m_flag &= ~( 1 << (int)no );
		}

		public bool CheckFlag( UPDATE no )
		{
			if( ( m_flag & ( 1 << (int)no )) == 0 )
			{
				return false;
			}
			return true;
		}

		public void ResetFlag()
		{
			m_flag = 0;
		}
	};

	/// <summary>
	/// Example: material 1 needs 3 and the user has 2, so its Condition is false, mats becomes
	/// false and the product's BtnCondition is set false. A MatNo outside 1..3 leaves item_id null
	/// and request 0, which disables that material.
	/// </summary>
	public void Refresh()
	{
		bool mats = true;
		foreach( recipeMat mat in m_mat_list)
		{
			string item_id = null;
			int request = 0;
			Transform m_tf = null;
			switch( mat.MatNo )
			{
			case 1:
				item_id = Recipe.mat1_id;
				request = Recipe.mat1_num;
				m_tf = MatItem1;
				break;
			case 2:
				item_id = Recipe.mat2_id;
				request = Recipe.mat2_num;
				m_tf = MatItem2;
				break;
			case 3:
				item_id = Recipe.mat3_id;
				request = Recipe.mat3_num;
				m_tf = MatItem3;
				break;
			}

			// Must run before Enable and Condition are read below, because it recomputes both.
			mat.Refresh( item_id, request );

			if( item_id != null )
			{
				EuiBase.SetSprite( m_tf, item_id );
			}
			// Disabled materials never block production, whatever their Condition.
			if( mat.Enable && !mat.Condition )
			{
				mats = false;
			}
		}
		// Resets BtnCondition from mats. That is why the empty-slot check further down must come
		// after this call, or its false would be overwritten.
		m_recipe_product.Refresh( Recipe.ProductId, Recipe.ProductItemId, Recipe.time, mats );
		// The user's count of item ITMG0004 is mapped to a rank entry through dbRank; the result
		// is used without a null check.
		int count_itmg0004 = SingletonMonoBehaviour<dbUser>.instance.CountItem("ITMG0004");
		entityRank entity_rank = SingletonMonoBehaviour<dbRank>.instance.GetRank(count_itmg0004);
		m_recipe_product.RankShortNo = Recipe.limit_rank;
		// Short when the recipe's limit is above the user's rank, e.g. limit 5 against rank 3;
		// RankShortNo then shows 5 in the label.
		m_recipe_product.RankShort = m_recipe_product.RankShortNo > entity_rank.rank;
		if( m_recipe_product.RankShort )
		{
			EarthUIAnimator earth_anim = GetComponent<EarthUIAnimator>();
			if( earth_anim != null )
			{
				earth_anim.PlayAnim("rank_short");
			}
		}

		// When a product UI exists and has no empty slot, the button condition is forced off even
		// if every material is satisfied.
		if(BaseProduct != null && BaseProduct.EmptySlotExists == false)
		{
			SetButtonConditionDisable();
		}

		// SetTargetIcon only draws this if m_tf_target_icon has been assigned from outside.
		m_recipe_product.TargetIcon = Recipe.targetIcon;
	}



	/// <summary>
	/// One material slot of the recipe. Its setters only record values and mark dirty bits, and
	/// Update, called from the owner's LateUpdate, writes them to the labels.
	/// </summary>
	public class recipeMat
	{
		updateFlag		m_update;

		int				m_mat_no;

		bool			m_enable;
		int				m_have;
		int				m_request = 1;
		string			m_name;
		bool			m_condition;

		Transform		m_tf_have;
		Transform		m_tf_request;
		Transform		m_tf_name;
		Transform		m_tf_icon;

		/// <summary>
		/// Transforms are found by material number. The icon path must exist because its children
		/// are searched directly; the closing Refresh fills every field so the first Update draws
		/// the whole row.
		/// </summary>
		public recipeMat( int _mat_no, string _item_id, int _request, GameObject _root_obj )
		{
			m_update = new updateFlag();

			Transform root_tr = _root_obj.transform.FindChild( OFS_MAT_DTL );
			m_tf_have = root_tr.FindChild( OFS_MAT_HAVE + _mat_no.ToString() );
			m_tf_icon = root_tr.FindChild( OFS_MAT_ICON + _mat_no.ToString() );
			m_tf_request = m_tf_icon.FindChild( OFS_NUM_LABEL );
			m_tf_name = m_tf_icon.FindChild( OFS_NAME_LABEL );

			m_mat_no = _mat_no;
			Refresh( _item_id, _request );
		}

		public bool Enable
		{
			get{ return m_enable; }
			set{ m_enable = value; m_update.EnableFlag( updateFlag.UPDATE.ENABLE ); }
		}
		public int Have
		{
			get{ return m_have; }
			set{ m_have = value; m_update.EnableFlag( updateFlag.UPDATE.MATNUM ); }
		}
		public int Request
		{
			get{ return m_request; }
			set{ m_request = value; m_update.EnableFlag( updateFlag.UPDATE.MATNUM ); }
		}
		public string Name
		{
			get{ return m_name; }
			set{ m_name = value; m_update.EnableFlag( updateFlag.UPDATE.MATNAME ); }
		}
		public bool Condition
		{
			get{ return m_condition; }
			set{ m_condition = value; m_update.EnableFlag( updateFlag.UPDATE.CONDITION ); }
		}

		public int MatNo
		{
			get{ return m_mat_no; }
		}

		/// <summary>
		/// SetNum and SetName read Condition when the flags are flushed, so their red or white
		/// color follows the latest counts even if Condition was set after Have or Request.
		/// </summary>
		public void Update()
		{
			if( m_update.isUpdate() )
			{
				if( m_update.CheckFlag( updateFlag.UPDATE.SETUP ) )
				{
					m_update.DisableFlag( updateFlag.UPDATE.SETUP );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.MATNUM ) )
				{
					SetNum();
					m_update.DisableFlag( updateFlag.UPDATE.MATNUM );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.MATNAME ) )
				{
					SetName();
					m_update.DisableFlag( updateFlag.UPDATE.MATNAME );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.ENABLE ) )
				{
					SetEnalbe();
					m_update.DisableFlag( updateFlag.UPDATE.ENABLE );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.CONDITION ) )
				{
					SetCondition();
					m_update.DisableFlag( updateFlag.UPDATE.CONDITION );
				}
			}
		}

		void SetCondition()
		{
		}

		/// <summary>
		/// Example: request 3, have 2 gives Condition false, so both "3" and "2" turn red. Nothing
		/// is written unless both the request and have labels were found.
		/// </summary>
		void SetNum()
		{
			if( m_tf_request != null
			&&  m_tf_have != null )
			{
				int have = Have;
				int request = Request;

				EarthUILabel label = m_tf_request.GetComponent<EarthUILabel>();
				if( label != null )
				{
					label.color = Condition ? Color.white : Color.red;
				}
				label = m_tf_have.GetComponent<EarthUILabel>();
				if( label != null )
				{
					label.color = Condition ? Color.white : Color.red;
				}

				euiLayoutBase.SetLabelText( m_tf_request, request.ToString() );
				euiLayoutBase.SetLabelText( m_tf_have, have.ToString() );
			}
		}

		void SetName()
		{
			if( m_tf_name != null )
			{
				EarthUILabel label = m_tf_name.GetComponent<EarthUILabel>();
				if( label != null )
				{
					label.color = Condition ? Color.white : Color.red;
				}
				// The item id is passed as-is to SetLabelMsg, unlike the counts, which go through
				// SetLabelText.
				euiLayoutBase.SetLabelMsg( m_tf_name, Name );
			}
		}

		public void SetEnalbe()
		{
		}

		/// <summary>
		/// A null or empty id disables the material but leaves Have at its earlier value, and
		/// Condition is still computed from it. A request of 0 always gives Condition true.
		/// </summary>
		public void Refresh( string _item_id, int _request )
		{
			if( !string.IsNullOrEmpty( _item_id ) )
			{
				infoItem have = null;
				have = SingletonMonoBehaviour<dbUser>.instance.GetItem( _item_id );
			
				// アイテム名
				Name = _item_id;

				// 所持数
				if( have != null )
				{
					Have = have.num;
				}
				else
				{
					Have = 0;
				}

				Enable = true;
			}
			else
			{
				Enable = false;
			}
			Request = _request;
			Condition = Have >= Request;
		}
	}

	/// <summary>
	/// The produced item's part of the row, covering name, owned count, time, rank lock, quest icon
	/// and buttons. It uses the same set-then-flush pattern as recipeMat.
	/// </summary>
	public class recipeProduct
	{
		updateFlag		m_update;
		bool			m_enable;
		bool			m_condition;
		bool			m_rank_short;
		int				m_rank_short_no;
		int				m_have;
		int				m_rare;
		string			m_name;
		TimeSpan		m_time;
		eTARGETICON m_targetIcon;

		GameObject	m_go_btn_ok;
		GameObject	m_go_btn_material;
		GameObject	m_go_btn_close;
	
		Transform	m_tf_name;
		Transform	m_tf_time;
		Transform	m_tf_have;
		Transform	m_tf_setumei;
		Transform	m_tf_nouryoku;

		public Transform m_tf_target_icon;
		private Transform m_tf_rank_short_no;
		/// <summary>
		/// The dbItem entry for the item id is dereferenced directly, so the id must exist there.
		/// Equipment fills the parameter panel, and anything else gets the message key item id +
		/// "_TEXT" in the description panel.
		/// </summary>
		public recipeProduct( string _product_id, string _item_id, TimeSpan _time, bool _btn_condition, GameObject _root_obj  )
		{
			m_update = new updateFlag();
			m_tf_rank_short_no = _root_obj.transform.FindChild( OFS_LOCK_RANK_LABEL );
			m_go_btn_ok = _root_obj.transform.FindChild( OFS_PRO_ITEM_BTN_OK ).gameObject;
			m_go_btn_material = _root_obj.transform.FindChild( OFS_PRO_ITEM_BTN_MAT ).gameObject;
			m_go_btn_close = _root_obj.transform.FindChild( OFS_PRO_ITEM_BTN_CLOSE ).gameObject;

			m_tf_name = _root_obj.transform.FindChild( OFS_PRO_NAME );
			m_tf_time = _root_obj.transform.FindChild( OFS_PRO_TIME );
			m_tf_have = _root_obj.transform.FindChild( OFS_PRO_HAVE );
			m_tf_setumei = _root_obj.transform.FindChild( OFS_PRO_DTL_SETUMEI );
			m_tf_nouryoku = _root_obj.transform.FindChild( OFS_PRO_DTL_NOURYOKU );

			// 装備品かそれ以外かで切り替え
			entityItem entity_item = SingletonMonoBehaviour<dbItem>.instance.Get( _item_id );
			bool is_equipment = ( entity_item.category == (int)eITEMCATEGORY.EQUIPMENT );

			m_tf_nouryoku.gameObject.SetActive( is_equipment );
			m_tf_setumei.gameObject.SetActive( !is_equipment );

			if( is_equipment )
			{
				string main_parameter_name = string.Empty;
				string top_parameter_name = string.Empty;
				int main_parameter_value = 0;
				int top_parameter_value = 0;
				// Default skill message id, replaced by the protector's initial passive skill id
				// when that skill is found.
				string skill_id = "SYS_ITEM_DETL_0104";
				entityEquipment equip_entity = SingletonMonoBehaviour<dbEquipment>.instance.Get( _item_id );
				// Weapons read their main and top parameters directly. Other parts also look up
				// the protector entry by product id and part, only to get the initial skill.
				eEQUIPMENT_PART part = Earth.Equip.CategoryToPart( (eEQUIPMENT_CATEGORY)equip_entity.category );

				if( part == eEQUIPMENT_PART.WEAPON )
				{
					equip_entity.GetMainParameter( ref main_parameter_name, ref main_parameter_value );
					equip_entity.GetTopParameter( ref top_parameter_name, ref top_parameter_value );
				}
				else
				{
					entityEquipmentProtectors protector_entity;
					protector_entity = SingletonMonoBehaviour<dbEquipmentProtectors>.instance.Get( _product_id, part );
					entityPassiveSkill entity_passive_skill = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get( protector_entity.initialSkillId );
					equip_entity.GetMainParameter( ref main_parameter_name, ref main_parameter_value );
					equip_entity.GetTopParameter( ref top_parameter_name, ref top_parameter_value );
					if( entity_passive_skill != null )
					{
						skill_id = entity_passive_skill.id;
					}
				}

				uiUtil.SetLabelText( m_tf_nouryoku, "Param1/Head Label", main_parameter_name );
				uiUtil.SetLabelText( m_tf_nouryoku, "Param2/Head Label", top_parameter_name );
				uiUtil.SetLabelText( m_tf_nouryoku, "Param1/Num Label", main_parameter_value.ToString() );
				uiUtil.SetLabelText( m_tf_nouryoku, "Param2/Num Label", top_parameter_value.ToString() );
				uiUtil.SetLabelMsg( m_tf_nouryoku, "Skill/Label", skill_id );
			}
			else
			{
				uiUtil.SetLabelMsg( m_tf_setumei, "Label", _item_id + "_TEXT" );
			}

			Refresh( _product_id, _item_id, _time, _btn_condition );
		}

		public bool BtnEnable
		{
			get{ return m_enable; }
			set{ m_enable = value; m_update.EnableFlag( updateFlag.UPDATE.ENABLE ); }
		}
		public bool BtnCondition
		{
			get{ return m_condition; }
			set{ m_condition = value; m_update.EnableFlag( updateFlag.UPDATE.CONDITION ); }
		}
		public bool RankShort
		{
			get{ return m_rank_short; }
			set{ m_rank_short = value; m_update.EnableFlag( updateFlag.UPDATE.RANKSHORT ); }
		}
		public int RankShortNo
		{
			get{ return m_rank_short_no; }
			set{ m_rank_short_no = value; m_update.EnableFlag( updateFlag.UPDATE.RANKSHORT ); }
		}
		public string Name
		{
			get{ return m_name; }
			set{ m_name = value; m_update.EnableFlag( updateFlag.UPDATE.NAME ); }
		}
		public TimeSpan ProductTime
		{
			get { return m_time; }
			set { m_time = value; m_update.EnableFlag( updateFlag.UPDATE.PRO_TIME ); }
		}
		public int Have
		{
			get{ return m_have; }
			set{ m_have = value; m_update.EnableFlag( updateFlag.UPDATE.HAVE ); }
		}
		public int Rare
		{
			get{ return m_rare; }
			set{ m_rare = value; m_update.EnableFlag( updateFlag.UPDATE.RARE ); }
		}
		public eTARGETICON TargetIcon
		{
			get { return m_targetIcon; }
			set { m_targetIcon = value; m_update.EnableFlag( updateFlag.UPDATE.TARGET_ICON ); }
		}
		public GameObject BtnOk
		{
			get{ return m_go_btn_ok; }
		}
		public GameObject BtnMat
		{
			get{ return m_go_btn_material; }
		}
		public GameObject BtnClose
		{
			get{ return m_go_btn_close; }
		}

		/// <summary>
		/// ENABLE is handled before CONDITION. SetBtnEnalbe can set the CONDITION bit again, and
		/// that bit is then applied and cleared later in the same pass.
		/// </summary>
		public void Update()
		{
			if( m_update.isUpdate() )
			{
				if( m_update.CheckFlag( updateFlag.UPDATE.SETUP ) )
				{
					m_update.DisableFlag( updateFlag.UPDATE.SETUP );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.ENABLE ) )
				{
					SetBtnEnalbe();
					m_update.DisableFlag( updateFlag.UPDATE.ENABLE );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.NAME ) )
				{
					SetName();
					m_update.DisableFlag( updateFlag.UPDATE.NAME );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.HAVE ) )
				{
					SetHave();
					m_update.DisableFlag( updateFlag.UPDATE.HAVE );
				}
				if(m_update.CheckFlag(updateFlag.UPDATE.TARGET_ICON))
				{
					SetTargetIcon();
					m_update.DisableFlag(updateFlag.UPDATE.TARGET_ICON);
				}
				if ( m_update.CheckFlag( updateFlag.UPDATE.RANKSHORT ) )
				{
					SetRankShort();
					m_update.DisableFlag( updateFlag.UPDATE.RANKSHORT );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.CONDITION ) )
				{
					SetBtnCondition();
					m_update.DisableFlag( updateFlag.UPDATE.CONDITION );
				}
				if( m_update.CheckFlag( updateFlag.UPDATE.PRO_TIME ) )
				{
					SetTime();
					m_update.DisableFlag( updateFlag.UPDATE.PRO_TIME );
				}
			}
		}

		void SetName()
		{
			if( m_tf_name != null )
			{
				euiLayoutBase.SetLabelMsg( m_tf_name, Name );
			}
		}

		void SetHave()
		{

			if( m_tf_have != null )
			{
				euiLayoutBase.SetLabelText( m_tf_have, Have.ToString() );
			}
		}

		void SetTargetIcon()
		{
			// The root is shown for any nonzero TargetIcon, and at most one of the five Quest
			// children is active, the one matching the value.
			if (m_tf_target_icon != null && m_tf_target_icon != null)
			{
				eTARGETICON targetIconType = TargetIcon;
				uiUtil.SetActive(m_tf_target_icon, (int)targetIconType != 0);
				uiUtil.SetActive(m_tf_target_icon, "Offset/Quest1", targetIconType == eTARGETICON.TATSUJIN);
				uiUtil.SetActive(m_tf_target_icon, "Offset/Quest2", targetIconType == eTARGETICON.NOUE);
				uiUtil.SetActive(m_tf_target_icon, "Offset/Quest3", targetIconType == eTARGETICON.ENKI);
				uiUtil.SetActive(m_tf_target_icon, "Offset/Quest4", targetIconType == eTARGETICON.KYUSHUPANDA);
				uiUtil.SetActive(m_tf_target_icon, "Offset/Quest5", targetIconType == eTARGETICON.MAKURATSU);
			}
		}

		void SetTime()
		{
			if( m_tf_time != null )
			{
				uiUtil.SetUILabelTimeSpan( m_tf_time, ProductTime, 0);
			}
		}

		void SetBtnCondition()
		{
		}

		void SetRankShort()
		{
			// The label is hidden when the rank is enough; when short, its text includes the
			// required rank, e.g. 5.
			if( m_tf_rank_short_no != null )
			{
				m_tf_rank_short_no.gameObject.SetActive( m_rank_short );
				if( m_rank_short )
				{
					euiLayoutBase.SetLabelText( m_tf_rank_short_no, "ぼうけんランク\n" + m_rank_short_no.ToString() + "が必要です" );
				}
			}
		}

		/// <summary>
		/// Hides the make button when BtnEnable is false. When it is true, assigning BtnCondition
		/// to itself only sets the CONDITION bit again, so the condition is reapplied after the
		/// button becomes active.
		/// </summary>
		public void SetBtnEnalbe()
		{
			if(m_go_btn_ok != null)
			{
				m_go_btn_ok.SetActive(BtnEnable);
				if(BtnEnable)
				{
					BtnCondition = BtnCondition;
				}
			}
		}

		/// <summary>
		/// An empty item id skips Name, Have and Rare and keeps their earlier values. Have counts
		/// the product id, not the item id, while time and button condition are always updated.
		/// </summary>
		public void Refresh( string product_id, string _item_id, TimeSpan _time, bool _btn_condition )
		{
			// icon は メイン側が担当
			if( !string.IsNullOrEmpty(_item_id) )
			{
				Name = _item_id;

				Have = SingletonMonoBehaviour<dbUser>.instance.CountItem( product_id );
				entityItem _entitiyItem = Earth.Item.GetEntity( _item_id );
				if( _entitiyItem != null )
				{
					Rare = _entitiyItem.rare;
				}
			}

			ProductTime = _time;
			BtnCondition = _btn_condition;
		}
	}

	/// <summary>
	/// Plays the collapse animation on this row's own animator; without an EarthUIAnimator the
	/// touch does nothing.
	/// </summary>
	public void OnTouchButtonClose( GameObject obj )
	{
		EarthUIAnimator earth_anim = GetComponent<EarthUIAnimator>();
		if( earth_anim != null )
		{
			earth_anim.PlayAnim("shrank");
		}
	}

	public void OnTouchButtonMaterial( GameObject obj )
	{
		EarthUIAnimator earth_anim = GetComponent<EarthUIAnimator>();
		if( earth_anim != null )
		{
			earth_anim.PlayAnim("spread");
		}
	}

	/// <summary>
	/// Ignored unless a euiBase scene exists, is in its update state, and is either ready to
	/// produce or already producing. Past that, a completed plant slot shows a warning dialog keyed
	/// by the plant id. Otherwise, if the rank is enough and BaseProduct (used without a null
	/// check) has an empty slot, the confirmation scene opens with this recipe and fade 0.4.
	/// </summary>
	public void OnTouchButtonProduct( GameObject obj )
	{
		euiBase scene = SingletonMonoBehaviour<nguiMng>.instance.GetScene<euiBase>();

		if( scene == null
		||	!scene.IsStateUpdate()
		||	(!scene.IsProduceReady()	&&
			(!scene.IsProductExec())	))
		{
			return;
		}


		if( !SingletonMonoBehaviour<dbPlantUser>.instance.IsCompleted(scene.SlotNo) )
		{
			if( !m_recipe_product.RankShort )
			{
				if( BaseProduct.GetEmptySlot() != null )
				{
					euiBaseListItemShort scene_next = SingletonMonoBehaviour<nguiMng>.instance.StartMissingScene<euiBaseListItemShort>();
					scene_next.Recipe = Recipe;
					scene_next.FadeValue = 0.4f;
					StartCoroutine( scene_next.UIOpen(false) );
				}
			}
		}
		else
		{
			Earth.Dialog.Disp( "SYS_PLT_WARNING_TAKE_"+scene.PlantID );
		}
	}

	/// <summary>
	/// Requires all three: no rank shortage, a free slot in BaseProduct, and the button condition
	/// set by Refresh.
	/// </summary>
	public bool IsPossibleProduction()
	{
		if (!m_recipe_product.RankShort && BaseProduct.GetEmptySlot() != null && m_recipe_product.BtnCondition)
		{
			return true;
		}
		return false;
	}

	public void SetButtonCondition(bool _condition)
	{
		if (m_recipe_product != null)
		{
			m_recipe_product.BtnCondition = _condition;
		}
	}

	public void SetButtonConditionDisable()
	{
		if (m_recipe_product != null)
		{
			// Writes only when the value is currently true, so the CONDITION bit is not set for no
			// change.
			if(m_recipe_product.BtnCondition == true)
			{
				SetButtonCondition(false);
			}
		}
	}

	/// <summary>
	/// Runs after every Update in the frame, so all property changes made during that frame are
	/// drawn together once. Whenever m_mat_list is set, m_recipe_product must also be non-null.
	/// </summary>
	void LateUpdate()
	{
		if( m_mat_list != null )
		{
			foreach( recipeMat mat in m_mat_list )
			{
				mat.Update();
			}
			m_recipe_product.Update();
		}
	}

	/// <summary>
	/// Needs m_recipe_product and its three button objects to exist. The handlers act on this row's
	/// Recipe and animator.
	/// </summary>
	public void Setup()
	{
		euiButton.AddTouchEvent( m_recipe_product.BtnOk,
			EarthUIButton.Trigger.OnClick,
			OnTouchButtonProduct );

		euiButton.AddTouchEvent( m_recipe_product.BtnMat,
			EarthUIButton.Trigger.OnClick,
			OnTouchButtonMaterial );

		euiButton.AddTouchEvent( m_recipe_product.BtnClose,
			EarthUIButton.Trigger.OnClick,
			OnTouchButtonClose );
	}
}
