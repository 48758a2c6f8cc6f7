/*
 * Holds one monster's master data, copied from a raw master row by SetFromRaw: stats, tolerances,
 * camera and draw sizes, up to five normal skills, three special skills and their motions. Special
 * skills pass through ParseSPSkill, which fills in a default AI and keeps a skill only if it has a
 * recast time. GetMotionKind later maps a skill id to the motion index stored for it.
 */
using System;

public class entityMonster {
	public	const	int			skillNum			= 5;
	public	const	int			spSkillNum			= 3;
    public	string	id;
    public	string	kindId;
    public	int		referenceBookNo;
	public	sbyte	size;
	public	sbyte	phenotype;
	public	int		maxhp;
	public	int		str;
	public	int		vit;
	public	int		atk;
	public	int		def;
	public	int		agi;
	public	int		dex;
	public	int		matk;
	public	int		mheal;
	public	int		avoid;
	public	int		exp;
	public	int		gold;
	public	int[]	tolerance;
	public	float	offset;
	public	string	selectSpSkillAi;
	public	string	callId;
    public  string  metamoMonsterId;
	public	string  bossCameraId;
    public  bool    noKnockback;
    public  bool    isSpecial;

	/// <summary>
	/// Per-slot arrays are allocated with the sizes of the constants above, and SetFromRaw fills
	/// them by index.
	/// </summary>
	public	string[]		skills				= new string[skillNum];
	public	sbyte[]			skillsMotionName	= new sbyte[skillNum];
	public	SpecialSkill[]	spSkills			= new SpecialSkill[spSkillNum];
	public	sbyte[]			spSkillsMotionName	= new sbyte[spSkillNum];
	public	string[]		battleAi			= new string[skillNum];                 // 通常攻撃AI
	public	sbyte[]			cameraSize			= new sbyte[2];                         // [1:歩行 2:戦闘] :カメラサイズ(モンスターに寄るか離れるか)
	public	float[]			drawSize			= new float[2];                         // [1:歩行 2:戦闘] :画面サイズ(モンスターの大きさを変えるか)

	public	void	SetFromRaw( monster_mast_raw raw ) {

		// Forty entries, all set to 100 first. Raw values fill indices 1 to 30, so index 0 and 31
		// to 39 keep 100.
		int toleranceMax = 5*4+20;
		int skillRankLength = 5;

		id					= raw.id;
        kindId              = raw.kindId;
        referenceBookNo     = (int)raw.referenceBookNo;
		size				= (sbyte)raw.size;
		cameraSize[0]		= (sbyte)raw.walkCameraSize;
		cameraSize[1]		= (sbyte)raw.battleCameraSize;
		drawSize[0]			= raw.walkDrawSize;
		drawSize[1]			= raw.battleDrawSize;
		bossCameraId		= raw.bossCameraId;
		phenotype			= (sbyte)raw.phenoType;
		maxhp				= (int)raw.maxHp;
		atk					= (int)raw.atk;
		def					= (int)raw.def;
		agi					= (int)raw.agi;
		dex					= (int)raw.dex;
		matk				= (int)raw.mAtk;
		mheal				= (int)raw.mHeal;
		avoid				= (int)raw.avoid;
		exp					= (int)raw.exp;
		gold				= (int)raw.gold;
		
		tolerance = new int[toleranceMax];
		for(int index=0;index<toleranceMax;index++){
			tolerance[index]=100;
		}
		tolerance[1]	= (int)raw.mera;
		tolerance[2]	= (int)raw.io;
		tolerance[3]	= (int)raw.bagi;
		tolerance[4]	= (int)raw.hyado;
		tolerance[5]	= (int)raw.dein;
		tolerance[6]	= (int)raw.doruma;
		tolerance[7]	= (int)raw.gira;
		tolerance[8]	= (int)raw.zibaria;
		tolerance[9]	= (int)raw.honoo;
		tolerance[10]	= (int)raw.hubuki;
		tolerance[11]	= (int)raw.zaki;
		tolerance[12]	= (int)raw.manusa;
		tolerance[13]	= (int)raw.doku;
		tolerance[14]	= (int)raw.mahotora;
		tolerance[15]	= (int)raw.mahoton;
		tolerance[16]	= (int)raw.ikihuu;
		tolerance[17]	= (int)raw.odorihuu;
		tolerance[18]	= (int)raw.konran;
		tolerance[19]	= (int)raw.maindo;
		tolerance[20]	= (int)raw.mahi;
		tolerance[21]	= (int)raw.nemuri;
		tolerance[22]	= (int)raw.down;
		tolerance[23]	= (int)raw.rukani;
		tolerance[24]	= (int)raw.bomie;
		tolerance[25]	= (int)raw.fool;
		tolerance[26]	= (int)raw.hack;
		tolerance[27]	= (int)raw.taihuu;
		tolerance[28]	= (int)raw.zanhuu;
		tolerance[29]	= (int)raw.curse;
		tolerance[30]	= (int)raw.recast;

		offset				= raw.offset;

		skills[0]			= raw.skill0;
		skills[1]			= raw.skill1;
		skills[2]			= raw.skill2;
		skills[3]			= raw.skill3;
		skills[4]			= raw.skill4;
		// Raw motions are shifted down by one, so raw 1 becomes 0 and raw 0 becomes -1.
		skillsMotionName[0]	= (sbyte)(raw.skillMotion0 - 1);
		skillsMotionName[1]	= (sbyte)(raw.skillMotion1 - 1);
		skillsMotionName[2]	= (sbyte)(raw.skillMotion2 - 1);
		skillsMotionName[3]	= (sbyte)(raw.skillMotion3 - 1);
		skillsMotionName[4]	= (sbyte)(raw.skillMotion4 - 1);

		ParseSPSkill(0, raw.spSkill0, (sbyte)(raw.spSkillMotion0 - 1),raw.spSkillAi0,raw.spSkillInterval0,raw.spSkillRecastTime0);
		ParseSPSkill(1, raw.spSkill1, (sbyte)(raw.spSkillMotion1 - 1),raw.spSkillAi1,raw.spSkillInterval1,raw.spSkillRecastTime1);
		ParseSPSkill(2, raw.spSkill2, (sbyte)(raw.spSkillMotion2 - 1),raw.spSkillAi2,raw.spSkillInterval2,raw.spSkillRecastTime2);

		// Every normal-attack AI slot receives raw.battleAi0.
		for(int index=0;index<skillRankLength;index++){
			battleAi[index]	= raw.battleAi0;
		}
		//後から使用するAI(外でSPスキル選別)
		selectSpSkillAi   = raw.selectSpSkillAi;
		callId            = raw.callMonsterId;
		metamoMonsterId   = raw.metamoMonsterId;
		// A raw knockback value of 1 sets noKnockback; any other value leaves it false.
		noKnockback       = raw.knockback == 1;
        isSpecial         = raw.isSpecial == 1;
	}

	private	void	ParseSPSkill( int num, string spSkillId, sbyte spSkillMotion, string spSkillAi, float spSkillInterval, float spSkillRecastTime ){
		// The motion is stored even when no skill is kept for this slot.
		spSkillsMotionName[num]	= spSkillMotion;
		if ( string.IsNullOrEmpty(spSkillId) == false ) {
			SpecialSkill spSkill = new SpecialSkill();
			spSkill.skillId = spSkillId;
			spSkill.spSkillAi = spSkillAi;
			// With no AI given, the trigger-skill master's default AI is used, and
			// "BAI_SKILL_ATTACK" is replaced with "BAI_SKILL_ATTACK_ENE".
			if(string.IsNullOrEmpty(spSkill.spSkillAi)){
				entityTriggerSkill skillData=dbTriggerSkill.instance.Get(spSkill.skillId);
				spSkill.spSkillAi = skillData.GetDefaultSkillAI();
				if(spSkill.spSkillAi == "BAI_SKILL_ATTACK"){
					spSkill.spSkillAi = "BAI_SKILL_ATTACK_ENE";
				}
			}
			spSkill.intervalTime = spSkillInterval;
			spSkill.recastTime = spSkillRecastTime;
			//リキャスト時間が0より大きい場合にスキルのセットを始める
			if(spSkill.recastTime <= 0){
				return;
			}
			spSkills[num] = spSkill;
		}	
	}
	
	/// <summary>
	/// 指定したスキル名の行動の種類を返却します
	/// </summary>
	/// <param name="skillName">取得したいスキル名</param>
	/// <returns>取得した値, スキル名が nullなら-1を返却します</returns>
	public int GetMotionKind(string skillName)
	{
		// An empty name gives -1.
		if (String.IsNullOrEmpty(skillName) == true)
		{
			return -1;
		}

		// Normal skills are searched before special ones, so a name present in both returns the
		// normal skill's motion. A stored motion of -1 (raw 0) looks the same as "not found".
		for(int index=0;index<skillNum;index++){
			if( String.IsNullOrEmpty(skills[index])==true){
				continue;
			}
			if ( skills[index] == skillName )
			{
				return skillsMotionName[index];
			}
		}

		for ( int i = 0; i < spSkillNum; i++ )
		{
			if(spSkills[i]==null){
				continue;
			}
			if ( spSkills[i].skillId == skillName )
			{
				return spSkillsMotionName[i];
			}
		}

		return -1;
	}
}
/// <summary>
/// 必殺技用情報
/// </summary>
public	class	SpecialSkill{
	public	string	skillId;			// スキルID
	public 	string  spSkillAi;			// 必殺技選択AI
	public	float	intervalTime;		// 行動インターバル
	public	float	recastTime;			// 必殺技再使用までの時間
}
