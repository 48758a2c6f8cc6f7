/**
 * 装備エンティティ.
 */
using System;
using UnityEngine;

/// <summary>
/// entity equipment.
/// </summary>
public class entityEquipment
{
	public const int skillNum = 5;

	/// <summary>
	/// NeedAssetBundle treats this value, like an empty abId, as no bundle; it matches the padded
	/// form the equipment DB lookups produce for 0.
	/// </summary>
	public const string DefaultAssetBundleId = "0000";
	
	public string			id;					// 管理ID.
    public int			 	category;			// 装備分類.
    public eEQUIPMENT_PART	position;			// アイテム部位.
    public int			 	detailPosition;		// 装備品部位の詳細位置.
    public string 			abId;				// アセットバンドル識別子.
    public string 			setAbId;			// アセットバンドル識別子（セット用）.
    public int			 	sex;				// 性別.
	public int				str;				// 力.
	public int				agi;				// 素早さ.
	public int				vit;				// 体力.
	public int				dex;				// 集中力.
	public int				maxHp;				// 体力.
	public int				maxMp;				// 精神力.
	public int				mAtk;				// 物攻.
	public int				mHeal;				// 物防.
	public int				atk;				// 魔攻.
	public int				def;				// 魔防.
	public string			addSkill;			// 装備により付加されるスキル(ノーマル).
	/// <summary>
	/// Holds 40 slots; both loaders set slot 0 to 100 and leave slots 31 to 39 at 100.
	/// </summary>
	public int[]			tolerance;			// 耐性.
	public string			expType;			// レベリングテーブル(exp DBでも使います）.
    public int			 	buildupReqExpMin;	// 得られるexp乱数計算用最小値.
    public int			 	buildupReqExpMax;	// 得られるexp乱数計算用最大値.
    public int			 	buildupExp;			// 得られるexp.
    public int			 	skillSetCost;		// SCP値：一度設定したら解除できない.
    public int			 	skillChangeCost;	// SCP値：差し替え用.
	public entityExp		exp;				// 強化経験値エンティティ.

	// フィールド.
	//------------------------------------------------------------------------------
	public void SetFromRaw(equipment_mast_raw raw)
	{
		id					= raw.id;
		category			= raw.category;
		position			= (eEQUIPMENT_PART)(raw.position);
		detailPosition		= raw.detailPosition;
		abId				= raw.abId;
		setAbId				= raw.setAbId;
		sex					= raw.sex;
		str					= raw.str;
		agi					= raw.agi;
		vit					= raw.vit;
		dex					= raw.dex;
		maxHp				= raw.maxHp;
		maxMp				= raw.maxMp;
		mAtk				= raw.mAtk;
		mHeal				= raw.mHeal;
		atk					= raw.atk;
		def					= raw.def;
		expType				= raw.expType;
		buildupExp			= raw.buildupExp;
		addSkill			= raw.addSkill;

		// On this path slots 29 and 30 are fixed at 100 instead of read from the row.
		// buildupReqExpMin, buildupReqExpMax, skillSetCost, skillChangeCost and exp are not
		// assigned here and keep whatever values the entity already holds.
		int toleranceCount = 40;

		tolerance = new int[toleranceCount];
		for(int i = 0; i < toleranceCount; i++) {
			tolerance[i]	= 100;
		}
		tolerance[0] = 100;
		tolerance[1]		 = raw.mera;
		tolerance[2]		 = raw.io;
		tolerance[3]		 = raw.bagi;
		tolerance[4]		 = raw.hyado;
		tolerance[5]		 = raw.dein;
		tolerance[6]		 = raw.doruma;
		tolerance[7]		 = raw.gira;
		tolerance[8]		 = raw.zibaria;
		tolerance[9]		 = raw.honoo;
		tolerance[10]		 = raw.hubuki;
		tolerance[11]		 = raw.zaki;
		tolerance[12]		 = raw.manusa;
		tolerance[13]		 = raw.doku;
		tolerance[14]		 = raw.mahotora;
		tolerance[15]		 = raw.mahoton;
		tolerance[16]		 = raw.ikihuu;
		tolerance[17]		 = raw.odorihuu;
		tolerance[18]		 = raw.konran;
		tolerance[19]		 = raw.maindo;
		tolerance[20]		 = raw.mahi;
		tolerance[21]		 = raw.nemuri;
		tolerance[22]		 = raw.down;
		tolerance[23]		 = raw.rukani;
		tolerance[24]		 = raw.bomie;
		tolerance[25]		 = raw.fool;
		tolerance[26]		 = raw.hack;
		tolerance[27]		 = raw.taihuu;
		tolerance[28]		 = raw.zanhuu;
		tolerance[29]		 = 100;	// 呪い禁術（無し）.
		tolerance[30]		 = 100;	// 呪い禁術（無し）.
	}

	/**
	 * 一番高いパラメータ取得.
	 */
	public void GetTopParameter(ref string type, ref int point)
	{
		// Scans the stats in a fixed order and keeps the first strictly larger one, so ties go to
		// the earlier stat. With str 5, agi 5 and maxHp 8 the result is the maxHp label with 8. If
		// no stat is above 0, the starting label and 0 remain.
		point = 0;		
		type = "SYS_SKILL_PARAM_T_00";

		if(point < str) {
			point = str;					
			type = "SYS_SKILL_PARAM_T_05";
		}
		if(point < agi) {
			point = agi;					
			type = "SYS_EQUIP_LABEL_AGI";
		}
		if(point < vit) {
			point = vit;					
			type = "SYS_SKILL_PARAM_T_06";
		}
		if(point < dex) {
			point = dex;					
			type = "SYS_EQUIP_LABEL_DEX";
		}
		if(point < maxHp) {
			point = maxHp;					
			type = "SYS_EQUIP_LABEL_MAXHP";
		}
		if(point < maxMp) {
			point = maxMp;					
			type = "SYS_EQUIP_LABEL_MAXMP";
		}
		if(point < mAtk) {
			point = mAtk;					
			type = "SYS_EQUIP_LABEL_MATK";
		}
		if(point < mHeal) {
			point = mHeal;					
			type = "SYS_EQUIP_LABEL_MHEAL";
		}
		// atk competes only for non-weapons; def is never considered.
		if(position != eEQUIPMENT_PART.eEQUIPMENT_PART_WEAPON) {
			if(point < atk) {
				point = atk;
				type = "SYS_EQUIP_LABEL_ATK";
			}
		}
	}

	/**
	 * メインパラメータ値取得.
	 */
	public void GetMainParameter(ref string type, ref int point)
	{
		// Weapons report atk and every other part reports def.
		if(position == eEQUIPMENT_PART.eEQUIPMENT_PART_WEAPON) {
			type = "SYS_EQUIP_LABEL_ATK";
			point = atk;
		}
		else {
			type = "SYS_EQUIP_LABEL_DEF";
			point = def;
		}
	}

	/// <summary>
	/// アセットバンドル識別子があるかどうか.
	/// </summary>
	public bool NeedAssetBundle()
	{
		if (string.IsNullOrEmpty(abId))
			return false;
		// Returns true only for a non-empty id that differs from the default.
		return !(abId.CompareTo(DefaultAssetBundleId) == 0);
	}
}
