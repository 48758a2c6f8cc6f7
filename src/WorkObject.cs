/*
 * Holds one battle combatant's working numbers: base stats, derived modifiers, element tolerances
 * and per-phenotype attack rates. It rebuilds them either from level data, equipment, skill orbs,
 * class skills, cooking and passive skills (player constructor) or from a monster entry (monster
 * constructor). Integer stats are read and written by slot number through static delegate tables
 * that InitParamFunc fills once, so passives, food effects and status changes can address any of
 * the 40 slots numerically. Status effects held in statusMng call back into
 * ResetParameterWithBase, which restores values from baseParam, reapplies active status additions
 * and rebuilds the doAction permission flags. The remaining members read skill gauges from the
 * battle UI, track combos and apply damage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Earth;

public class workObject
{
    /// <summary>
    /// Skips InitParamFunc and all setup. Array and list fields still get their initializers, but
    /// GetParam and SetParam only work once the static tables have been filled by another
    /// constructor or by InitParamFunc.
    /// </summary>
    public workObject() {}

    /// <summary>
    /// Number of integer slots reachable through paramSelector and paramSetter. It is also the
    /// offset where tolerance keys begin in passive content and food-state keys: 0..39 are slots,
    /// 40..79 are tolerances and 80..99 are phenotypes.
    /// </summary>
    const int WORK_PARAM_NUM = 40;
    const int TOLERANCE_NUM = 40;
    const int PHENO_NUM = 20;
    const int AI_NUM = 5;
    const int MONSTER_SKILL_NUM = 5;
    const int PARTY_MEMBER_NUM = 8;

    /// <summary>
    /// Status param codes 40..60 are the action-restricting kinds that UpdateDoAction handles.
    /// Codes 61..100 address tolerance entries: CalcWorkElement subtracts 61, so 61 maps to
    /// tolerance[0] and 100 maps to tolerance[39].
    /// </summary>
    const int STATUS_ACTION_BEGIN = 40;
    const int STATUS_ACTION_END = 61;
    const int STATUS_ELEMENT_BEGIN = 61;
    const int STATUS_ELEMENT_LAST = 100;

    /// <summary>
    /// Content 100 makes ProcPassiveStatus add a status. AddSkill expands content 101 and 102 into
    /// fixed pairs of skill IDs. AddSkill applies its equipment and class checks only to content
    /// below 900, and it adds nothing for content 900 or above.
    /// </summary>
    const int PASSIVE_CONTENT_BUFF_STATE = 100;
    const int PASSIVE_CONTENT_SUB_TOLERANCE = 101;
    const int PASSIVE_CONTENT_CANCEL_TOLERANCE = 102;
    const int PASSIVE_CONTENT_EQUIP_LIMIT = 900;

    /// <summary>
    /// Category codes are compared against the weapon's master data; a relic or provisions weapon
    /// switches the default attack to All. PHENO_ANIMAL indexes phenoAtk, and
    /// ATK_TYPE_METAMORPHOSIS is compared against trigger-skill attack types in IsMetamo.
    /// </summary>
    const int EQUIPMENT_CATEGORY_RELIC = 7;
    const int EQUIPMENT_CATEGORY_PROVISIONS = 11;
    const int PHENO_ANIMAL = 9;
    const int ATK_TYPE_METAMORPHOSIS = 10;

    /// <summary>
    /// Inclusive range of enemy battle indexes that the other-enemy scans walk, skipping the
    /// caller's own index.
    /// </summary>
    const int ENEMY_INDEX_FIRST = 4;
    const int ENEMY_INDEX_LAST = 7;

    /// <summary>
    /// Snapshot that ResetParameterWithBase restores from. CalcHpDamage and the DEATH case read
    /// baseParam.maxhp directly, so it has to be assigned before they run.
    /// </summary>
    public workObject baseParam;
    public string name;
    public string bookIdx;
    public string userCode;
    public int non;
    public int str;
    public int agi;
    public int vit;
    public int dex;
    public int matk;
    public int mheal;
    public int cri_prat;
    public int maxhp;
    public int maxmp;
    public int supAtk;
    public int supDef;
    public int pmgc_Matk;
    public int pmgc_Mdef;
    public int sup_hit;
    public int refAtk;
    public int absAtk;
    public int refMAtk;
    public int absMAtk;
    public int defence_rate;
    public int recast;
    public int cri_avoid;
    public int avoid;
    public int itemPow;
    public int pmgc_Batk;
    public int pmgc_Bdef;
    public int physicSkillGauge;
    public int magicSkillGauge;
    public int atkAdd;
    public int defAdd;
    public int itemUse;
    public int luck;
    /// <summary>
    /// Fields nouse34 to nouse39 are reached only through param slots 34..39.
    /// </summary>
    public int nouse34;
    public int nouse35;
    public int nouse36;
    public int nouse37;
    public int nouse38;
    public int nouse39;
    /// <summary>
    /// These two are not param slots, so ResetParameterWithBase leaves them as they are. For
    /// players they start as str and vit and then gain equipment and passive amounts. For monsters
    /// they become str plus the entry's atk, and vit plus the entry's def.
    /// </summary>
    public int atk;
    public int def;
    public int classId;
    public string[] equips;
    /// <summary>
    /// Index 0 holds the weapon's unique ID. Every other index is a protector slot, converted to a
    /// part by Equip.SlotToPart.
    /// </summary>
    public long[] uniqueEquips;
    public entityLevel mLevel;
    public int hp;
    public int mp;
    public int exp;
    public int gold;
    public int pheno;
    public eBATTLE_INDEX battle_index;
    public int order_point;
    public int wait_turn;
    public eBATTLE_INDEX target;
    public float cri_probability;
    public float hit_eva;
    public float hit_hit;
    public int patk_base;
    public float patk_wcor;
    public float patk_elem;
    public int patk_widt;
    public float pmgc_base;
    public float pmgc_weak;
    public float pmgc_rate;
    public float pmgc_add;
    public int actValue;
    public int actValueSum;
    public int specialAdd;
    public eCriticalCalc criticalKind;
    public bool doCounter;
    public eDefaultAttackKind defAtkKind;
    public bool isEnemy;
    public bool isHit;
    public bool isOverkill;
    public bool isLast;
    public int overKillHp;
    public int nameKind;
    public int callFlag;
    public bool firstSpSkill;
    public string useSkillId;
    public string receiveSkillId;
    public eBATTLE_INDEX afterSkillTarget;
    public eTOLERANCE add_tolerance;
    /// <summary>
    /// Players start every tolerance at 100 and equipment then adds (value - 100) to it. Monsters
    /// copy their tolerances straight from the monster entry.
    /// </summary>
    public int[] tolerance = new int[TOLERANCE_NUM];
    /// <summary>
    /// phenoAtk holds a rate per phenotype starting at 100, and phenoAtk_add holds a flat bonus
    /// starting at 0; passives and food change the two separately.
    /// </summary>
    public int[] phenoAtk = new int[PHENO_NUM];
    public int[] phenoAtk_add = new int[PHENO_NUM];
    /// <summary>
    /// Holds one flag per skill button, set by UpdateCanOrbSkill and read by CanOrbSkill.
    /// </summary>
    public bool[] skillGaugeOn = new bool[GAMEDEFINE.SKILL_NUM_MAX];

    /// <summary>
    /// A value of -1 means nothing is covered; ResetCover restores it.
    /// </summary>
    public int coveredIndex = -1;

    public delegate void ChangeMotionCallBack( int kind );

    /// <summary>
    /// Holds one flag per party slot. ALL_COVER sets all of them, and they stay set until
    /// ResetCover, because ClearDoAction does not touch them.
    /// </summary>
    public bool[] coverTarget = new bool[PARTY_MEMBER_NUM];

    public string defaultAtkSkill;

    public string skillAI;
    public ChangeMotionCallBack changeMotioncb;

    public ComboData combo = new ComboData();
    /// <summary>
    /// Holds one flag per eDO_ACTION entry; true means the action is allowed.
    /// </summary>
    public bool[] doAction = new bool[(int)eDO_ACTION.Num];

    /// <summary>
    /// ownSkillId holds trigger skills. The passive list stores ID and level. The two food lists
    /// store IDs only, so their passives are later applied at level 1.
    /// </summary>
    public List<string> ownSkillId = new List<string>();
    public List<BattleSkillData> ownPassiveSkillId = new List<BattleSkillData>();
    public List<string> ownFoodPassiveSkillId = new List<string>();
    public List<string> ownCookedFoodPassiveSkillId = new List<string>();

    public string[] ownAI = new string[AI_NUM];

    public CharaStatusManager statusMng = new CharaStatusManager();

    /// <summary>
    /// Order matters here. InitParamFunc comes first because SetParam goes through the delegate
    /// tables. The tolerance and phenotype defaults must exist before equipment offsets are added
    /// to them. The equipment IDs must be set before SetParam reads them. Init runs last so that
    /// battle flags and the status callback start fresh.
    /// </summary>
    public workObject(eBATTLE_INDEX index, string userCode, long[] equips, entityLevel level,
                      int exp, int hp, int mp, eCLASS classid, List<string> cooking = null)
    {
        InitParamFunc();
        this.defaultAtkSkill = "ac001";
        this.userCode = userCode;
        this.classId = (int)classid;
        this.name = classid.ToString();

        this.ownSkillId.Clear();
        this.ownPassiveSkillId.Clear();

        this.ownCookedFoodPassiveSkillId.Clear();
        this.ownFoodPassiveSkillId.Clear();

        // SetParamWithLevel does not reset these arrays, so these 100s are the base onto which
        // AddParamWithEquip and the passives build.
        for (int i=0; i<this.tolerance.Length; i++)
        {
            this.tolerance[i] = 100;
        }

        for (int i=0; i<this.phenoAtk.Length; i++)
        {
            this.phenoAtk[i] = 100;
            this.phenoAtk_add[i] = 0;
        }

        this.order_point = 0;
        this.wait_turn = 0;

        this.supAtk = 100;
        this.supDef = 100;
        this.sup_hit = 100;
        this.defence_rate = 100;

        this.cri_prat = 0;
        this.pmgc_Mdef = 100;
        this.refAtk = 0;
        this.refMAtk = 0;
        this.pmgc_Matk = 100;

        this.avoid = 1;

        this.defAtkKind = eDefaultAttackKind.Normal;

        this.specialAdd = 0;

        // Must precede SetParam, because SetSkillWithEquip and AddParamWithEquip both loop over
        // uniqueEquips.
        this.SetEquips(equips);
        this.SetParam(level, cooking);
        // Looks up the member record for this slot (index + 1) and pushes the gear and passive HP
        // gain into it. For example, a computed maxhp of 1200 against a level-table maxhp of 1000
        // stores addMaxHp 200 before SetHPMax.
        entityMember member = dbMember.instance.GetMember(1, (int)index+1 );

        member.addMaxHp = this.maxhp - member.mLevel.maxhp;
        member.SetHPMax();

        this.exp = exp;
        this.gold = 0;

        this.battle_index = index;
        // Players begin at full HP and MP. SetParamWithLevel had left both slots at 100 until this
        // point.
        this.hp = this.maxhp;
        this.mp = this.maxmp;

        this.isEnemy = false;

        this.nameKind = 0;

        this.ClearDoAction();

        // Every AI slot receives the same default entry.
        for(int i=0;i<ownAI.Length;i++)
		{
		   this.ownAI[i]="BAI_NORMAL_ATTACK01";
		}

        this.skillAI = "BAI_SAMPLE1";

        this.Init();
    }

    /// <summary>
    /// Builds an enemy from a monster entry. All 40 slots start at 100, and the stats the entry
    /// supplies then overwrite them. The tolerances come from the entry. The skills are the default
    /// attack plus the entry's five skills at level 1, after which passives are applied.
    /// </summary>
    public workObject(eBATTLE_INDEX index, entityMonster m)
    {
        InitParamFunc();
        this.defaultAtkSkill = "ac001";
        this.classId = -1;
        this.name = m.id;
        this.bookIdx = m.referenceBookNo.ToString();

        this.ownSkillId.Clear();
        this.ownPassiveSkillId.Clear();
        this.ownFoodPassiveSkillId.Clear();
        this.ownCookedFoodPassiveSkillId.Clear();

        for (int i = 0; i < WORK_PARAM_NUM; i++)
        {
            this.SetParam((eWORK_PARAM)i, 100);
        }

        for (int i=0; i< this.tolerance.Length; i++)
        {
            this.tolerance[i] = m.tolerance[i];
        }

        for (int i=0; i<this.phenoAtk.Length; i++)
        {
            this.phenoAtk[i] = 100;
            this.phenoAtk_add[i] = 0;
        }

        this.equips = null;
        this.mLevel = null;
        this.str = m.str;
        this.agi = m.agi;
        this.vit = m.vit;
        this.dex = m.dex;
        this.maxhp = m.maxhp;
        this.maxmp = 0;
        this.matk = m.matk;
        this.mheal = m.mheal;
        this.luck = 0;
        this.avoid = m.avoid;
        this.atk = m.atk;
        this.def = m.def;
        this.exp = m.exp;
        this.gold = m.gold;

        this.isEnemy = true;
        this.pheno = m.phenotype;
        this.battle_index = index;
        this.hp = maxhp;
        this.mp = maxmp;
        this.order_point = 0;
        this.wait_turn = 0;

        this.supAtk = 100;
        this.supDef = 100;
        this.sup_hit = 100;
        this.pmgc_Mdef = 100;
        this.pmgc_Matk = 100;
        this.refAtk = 0;
        this.absAtk = 0;
        this.refMAtk = 0;
        this.absMAtk = 0;
        this.defence_rate = 100;
        this.cri_prat = 0;
        this.recast = 100;
        this.cri_avoid = 0;
        this.itemPow = 100;
        this.nameKind = 0;
        this.specialAdd = 0;
        this.physicSkillGauge = 100;
        this.magicSkillGauge = 100;
        this.atkAdd = 0;
        this.defAdd = 0;
        this.itemUse = 100;

        this.defAtkKind = eDefaultAttackKind.Normal;

        this.ClearDoAction();

		int lv = 1;

        this.AddSkill("ac001", lv);

		// Empty skill IDs in the entry are skipped by AddSkill, so unused monster skill slots add
		// nothing.
		for(int i=0;i<MONSTER_SKILL_NUM;i++)
		{
			this.AddSkill(m.skills[i], lv );
		}

        // Runs before atk and def are combined, so str and vit already carry any passive boosts.
        RecalcPassive();

        // For example, str 30 raised to 33 by a passive, with an entry atk of 50, gives atk 83.
        atk = str + atk;
        def = vit + def;

		// The five AI entries come from the monster entry. skillAI is left empty for enemies.
		for(int i=0;i<ownAI.Length;i++)
		{
			ownAI[i] = m.battleAi[i];
		}
        this.skillAI = string.Empty;

        this.Init();
    }

    /// <summary>
    /// MemberwiseClone is shallow: arrays, lists, statusMng and combo are shared between the copy
    /// and its source, and only value fields such as hp are independent.
    /// </summary>
    public workObject Clone()
    {
        return (workObject)this.MemberwiseClone();
    }

    /// <summary>
    /// Starts from all actions allowed. For each status that is active all the time, or active when
    /// dying while HP is in the warning range, a param in 40..60 rolls its rate and on success
    /// removes the matching permissions. The cantDefaultAttack flag needs no roll and no range
    /// match; the timing check alone is enough.
    /// </summary>
    public void UpdateDoAction()
    {
        this.ClearDoAction();

        foreach ( var potion in this.statusMng.status )
        {
            var key = potion.Key;
            var status = this.statusMng.status[key];
            if (status.entity.IsInvokeTiming(eStatusChangeTiming.Allway) ||
                    (status.entity.IsInvokeTiming(eStatusChangeTiming.Dying) && this.IsHpWarrning()) )
                {
                if( status.entity.param >= STATUS_ACTION_BEGIN &&
                    status.entity.param < STATUS_ACTION_END )
                {
                    // The roll repeats on every recompute, so the same status can block an action
                    // after one recompute and not after the next.
                    if( svBattleMng.RandPercent(status.GetRate()) )
                        {
                        switch((eSTATUS_CHANGE_KIND)status.entity.param)
                        {
                            case eSTATUS_CHANGE_KIND.DISABLE_ACTION:
                            {
                                this.SetDoAction( eDO_ACTION.Action, false );
                                this.SetDoAction( eDO_ACTION.Aboid, false );
                                this.SetDoAction( eDO_ACTION.ChargeSkill, false );
                            }break;
                            case eSTATUS_CHANGE_KIND.DISABLE_BREATH:
                            {
                                this.SetDoAction( eDO_ACTION.Breath, false );
                            }break;
                            case eSTATUS_CHANGE_KIND.DISABLE_DANCE:
                            {
                                this.SetDoAction( eDO_ACTION.Dance, false );
                            }break;
                                case eSTATUS_CHANGE_KIND.DISABLE_MGC:
                            {
                                this.SetDoAction( eDO_ACTION.Magic, false );
                            }break;
                            case eSTATUS_CHANGE_KIND.DISABLE_SKILL:
                            {
                                this.SetDoAction( eDO_ACTION.Skill, false );
                            }break;
                            case eSTATUS_CHANGE_KIND.HP_DAMAGE:
                            {

                            }break;
                            case eSTATUS_CHANGE_KIND.SLEEP:
                            {
                                this.SetDoAction( eDO_ACTION.Action, false );
                                this.SetDoAction( eDO_ACTION.ChargeSkill, false );
                                this.SetDoAction( eDO_ACTION.Aboid, false );
                            }break;
                            case eSTATUS_CHANGE_KIND.DEATH:
                            {
                                // Replaces current HP with the value computed from the base max HP
                                // and the status's rate and add, floored at 0.
                                int work = WorkCalc.GetStatusDeath( this.baseParam.maxhp, status.GetValueRate(), status.GetValueAdd() );
                                this.hp = work;
                                if (this.hp <= 0)
                                {
                                    this.hp = 0;
                                }
                            }break;
                            case eSTATUS_CHANGE_KIND.CONFUSION:
                            {
                                this.SetDoAction( eDO_ACTION.NormalAI, false );
                                this.SetDoAction( eDO_ACTION.ChargeSkill, false );
                            }break;
                            case eSTATUS_CHANGE_KIND.COVER:
                            {

                            }break;
                            // Covers every party slot at once.
                            case eSTATUS_CHANGE_KIND.ALL_COVER:
                            {
                                for( int index = 0; index < PARTY_MEMBER_NUM; ++index )
                                {
                                    this.coverTarget[index] = true;
                                }
                            }break;
                        }
                    }
                }
                if( status.entity.cantDefaultAttack )
                {
                    this.SetDoAction( eDO_ACTION.DefaultAttack, false );
                }
            }
        }
    }

    /// <summary>
    /// Compares current HP with maxhp against the game's warning threshold. Dying-timing statuses
    /// apply only while this returns true.
    /// </summary>
    public bool IsHpWarrning()
    {
        return WorkCalc.GetIsHpWarrning(this.hp,this.maxhp, GAMEDEFINE.HPCONDITION_THRESHOLD_WARNING);
    }

    /// <summary>
    /// Reads the slot, passes it through GetAddParam with the status's rate and add, and writes it
    /// back through the setter. Negative results are therefore stored as 0, except in slot 23,
    /// whose setter does not clamp.
    /// </summary>
    void CalcWorkParam(StatusAddition stAdd,eWORK_PARAM eParam)
    {
        this.SetParam(eParam, WorkCalc.GetAddParam(this.GetParam(eParam),stAdd.GetValueRate(),stAdd.GetValueAdd()));
    }
    /// <summary>
    /// Shifts a status code into a tolerance index. For example, 61 becomes 0 and 75 becomes 14.
    /// </summary>
    void CalcWorkElement(StatusAddition stAdd,int index)
    {
        index -= STATUS_ELEMENT_BEGIN;
        this.tolerance[index] = WorkCalc.GetAddElement(this.tolerance[index],stAdd.GetValueRate(),stAdd.GetValueAdd());
    }

    /// <summary>
    /// Applies the status's rate and add to its main param and then to each nonzero entry of
    /// paramAdd. Codes 40..60 and codes above 100 match neither branch and change no value.
    /// </summary>
    void CalcStatusParam( StatusAddition stAdd )
    {
        if( stAdd.entity.param < WORK_PARAM_NUM )
        {
            this.CalcWorkParam( stAdd, (eWORK_PARAM)stAdd.entity.param );
        }
        else if( stAdd.entity.param >= STATUS_ELEMENT_BEGIN  &&
                stAdd.entity.param <= STATUS_ELEMENT_LAST )
        {
            this.CalcWorkElement( stAdd, stAdd.entity.param );
        }

        int param = 0;
        for( int index = 0,arrayNum = stAdd.entity.paramAdd.Length; index < arrayNum; ++index )
        {
            param = stAdd.entity.paramAdd[ index ];
            // Zero marks an unused entry, so slot 0 can be targeted only as the main param.
            if( param == 0 )
            {
                continue;
            }

            if( param < WORK_PARAM_NUM )
            {
                this.CalcWorkParam( stAdd, (eWORK_PARAM)param );
            }
            else if( param >= STATUS_ELEMENT_BEGIN  &&
                    param <= STATUS_ELEMENT_LAST  )
            {
                this.CalcWorkElement( stAdd, param );
            }
        }
    }

    /// <summary>
    /// Rebuilds the combatant's stats from scratch. All 40 slots, the tolerances and both phenotype
    /// arrays are copied from the base. HP and MP are put back, the additions of every status
    /// active now are reapplied, and the permissions are rebuilt. A null base leaves everything
    /// unchanged.
    /// </summary>
    public void ResetParameterWithBase( workObject baseParam )
    {
        if( baseParam == null )
        {
            return;
        }

        // Slots 1 and 2 are hp and mp. Without this save and restore, the slot copy would replace
        // current HP and MP with the base values and undo battle damage.
        int hp = this.hp;
        int mp = this.mp;

        for( int index = 0, arrayNum = WORK_PARAM_NUM; index < arrayNum; ++index )
        {
            this.SetParam( (eWORK_PARAM)index, baseParam.GetParam( (eWORK_PARAM)index ) );
        }
        for( int index = 0, arrayNum = tolerance.Length; index < arrayNum; ++index )
        {
            this.tolerance[ index ] = baseParam.tolerance[ index ];
        }
        for( int index = 0, arrayNum = phenoAtk.Length; index < arrayNum; ++index )
        {
            this.phenoAtk[ index ] = baseParam.phenoAtk[ index ];
        }
        for( int index = 0, arrayNum = phenoAtk_add.Length; index < arrayNum; ++index )
        {
            this.phenoAtk_add[ index ] = baseParam.phenoAtk_add[ index ];
        }

        this.hp = hp;
        this.mp = mp;

        //パラメータ加算する状態異常をすべて加算して検索
        foreach( var potion in this.statusMng.status )
        {
            var key = potion.Key;
            var status = this.statusMng.status[ key ];

            // Dying statuses are tested against HP after the restore, so whether they count
            // depends on the HP the combatant currently has.
            if( status.entity.IsInvokeTiming( eStatusChangeTiming.Allway ) ||
                (status.entity.IsInvokeTiming( eStatusChangeTiming.Dying ) && this.IsHpWarrning()) )
            {
                this.CalcStatusParam( status );
            }
        }
        // Runs last, so the warning check and the action rolls see the fully recomputed values.
        this.UpdateDoAction();
    }

    /// <summary>
    /// Applies the additions of statuses whose timing matches, on top of the current values without
    /// restoring the base first, so each call stacks the additions again.
    /// </summary>
    public void FlashCalcStatusChange( eStatusChangeTiming timing )
    {
        //パラメータ加算する状態異常をすべて加算して検索
        foreach( var potion in this.statusMng.status )
        {
            var key = potion.Key;
            var status = this.statusMng.status[ key ];

            if( status.entity.IsInvokeTiming( timing) )
            {
                this.CalcStatusParam( status );
            }
        }
    }

    public void ResetCover()
    {
        for( int index = 0; index < coverTarget.Length; ++index )
        {
            coverTarget[index] = false;
        }

        this.coveredIndex = -1;
    }
    /// <summary>
    /// Each HP_DAMAGE status active at this timing contributes its computed amount negated. The
    /// list is sorted ascending, so amounts 30 and 50 come back as [-50, -30]; with no such status
    /// the list is empty.
    /// </summary>
    public List<int> CalcHpDamage( eStatusChangeTiming timing )
    {
        List<int> hpDamages = new List<int>();
        foreach( var potion in this.statusMng.status )
        {
            var key = potion.Key;
            var status = this.statusMng.status[ key ];

            if(status.entity.IsParam( eSTATUS_CHANGE_KIND.HP_DAMAGE ) &&
               status.entity.IsInvokeTiming( timing) )
            {
                int work = WorkCalc.GetStatusHpDamage( this.baseParam.maxhp, status.GetValueRate(), status.GetValueAdd() );
                hpDamages.Add( -work );
            }
        }

        hpDamages.Sort( (x, y) => x.CompareTo( y ) );
        return hpDamages;
    }

    /// <summary>
    /// Stores the caller's array reference without copying it.
    /// </summary>
    public void SetEquips(long[] equips)
    {
        this.uniqueEquips = equips;
    }

    /// <summary>
    /// Rebuilds a player's parameters in a fixed order. First the level base, then skills from
    /// equipment orbs, the class and cooking, then the gear stats, and the passives last, so they
    /// act on the full totals. The atk and def gain is computed from how much the passives moved
    /// str and vit, together with the ATKADD and DEFADD slots.
    /// </summary>
    public void SetParam( entityLevel level,List<string> cooking  )
    {
        this.ownSkillId.Clear();
        this.ownPassiveSkillId.Clear();
        this.ownFoodPassiveSkillId.Clear();
        this.ownCookedFoodPassiveSkillId.Clear();
        this.specialAdd = 0;

        this.SetParamWithLevel( level );
        this.SetSkillWithEquip();
        this.SetSkillWithClass( level.classid, level.point );
        this.SetSkillWithCooking( cooking );
        this.AddParamWithEquip();

        // The str and vit values are captured before the passives so that GetPassive receives both
        // the old and the new value.
        var oldStr = this.str;
        var oldVit = this.vit;
        this.RecalcPassive();
        this.atk += WorkCalc.GetPassive(this.str,oldStr,this.GetParam(eWORK_PARAM.ATKADD));
        this.def += WorkCalc.GetPassive(this.vit,oldVit,this.GetParam(eWORK_PARAM.DEFADD));
    }

    /// <summary>
    /// Sets all 40 slots to 100 before copying the level stats. Any slot not overwritten below
    /// keeps 100: hp and mp read 100 until the constructor fills them, and the same holds for slots
    /// 14, 15, 16 and 34..39. atk and def begin as plain str and vit.
    /// </summary>
    public void SetParamWithLevel(entityLevel level)
    {
        for (int i = 0; i < WORK_PARAM_NUM; i++)
        {
            this.SetParam((eWORK_PARAM)i, 100);
        }

        this.mLevel = level;
        this.str = level.str;
        this.agi = level.agi;
        this.vit = level.vit;
        this.dex = level.dex;
        this.maxhp = level.maxhp;
        this.maxmp = level.maxmp;
        this.matk = level.matk;
        this.mheal = level.mheal;
        this.atk = level.str;
        this.def = level.vit;
        this.luck = level.luck;

        this.supAtk = 100;
        this.supDef = 100;
        this.refAtk = 0;
        this.absAtk = 0;
        this.refMAtk = 0;
        this.absMAtk = 0;
        this.defence_rate = 100;
        this.cri_prat = 0;
        this.recast = 100;
        this.cri_avoid = 0;
        // The avoid default is 1, unlike the 100 used for most rate fields.
        this.avoid = 1;
        this.itemPow = 100;
        this.pmgc_Batk = 100;
        this.pmgc_Bdef = 100;

        this.physicSkillGauge = 100;
        this.magicSkillGauge = 100;
        this.atkAdd = 0;
        this.defAdd = 0;
        this.itemUse = 100;
    }

    /// <summary>
    /// Adds the default attack and then each passive that the class table returns for this class
    /// and the given point value, at its listed level.
    /// </summary>
    public void SetSkillWithClass(eCLASS classId, int exp)
    {
        this.AddSkill("ac001", 1);
        var dic = dbClassSkillMast.instance.GetPSkills(classId, exp);

        foreach( var kvp in dic )
        {
            var key = kvp.Key;
            var pSkillMast = dic[key];
            this.AddSkill( pSkillMast.pSkill, pSkillMast.pLevel );
        }
    }

    /// <summary>
    /// Slot 0 is looked up as a weapon and every other slot as a protector; missing items are
    /// skipped. A weapon with an addSkill replaces defaultAtkSkill. Each socketed orb is resolved
    /// by the parallel category and ID arrays. Trigger-skill orbs are left out, so only non-trigger
    /// orb skills pass to AddSkill.
    /// </summary>
    public void SetSkillWithEquip()
    {
        for (int i=0; i<this.uniqueEquips.Length; i++)
        {
            eSKILL_CATEGORY[] skillOrbCategorys = null;
            long[] skillOrbIds = null;
            infoEquipmentUnique equip = null;

            if (i == 0)
            {
                equip = dbUser.instance.GetEquipmentWeapon(this.userCode, this.uniqueEquips[i]);

                if (equip == null)
                {
                    continue;
                }

                skillOrbCategorys = equip.skillOrbCategorys;
                skillOrbIds = equip.skillOrbIds;

                if (!string.IsNullOrEmpty(equip.mEquipment.addSkill))
                {
                    this.defaultAtkSkill = equip.mEquipment.addSkill;
                }
            }
            else
            {
                equip = dbUser.instance.GetEquipmentProtector(this.userCode, Equip.SlotToPart((eEQUIPMENT_SLOT)i), this.uniqueEquips[i]);

                if (equip == null)
                {
                    continue;
                }

                skillOrbCategorys = equip.skillOrbCategorys;
                skillOrbIds = equip.skillOrbIds;
            }

            if (skillOrbIds != null)
            {
                for (int j = 0; j < skillOrbIds.Length; j++)
                {
                    var skillOrb = dbUser.instance.GetSkillOrb(this.userCode, skillOrbCategorys[j], skillOrbIds[j]);

                    if (skillOrb != null && skillOrb.skillId != null && !dbTriggerSkill.isTriggerSkill(skillOrb.skillId))
                    {
                        this.AddSkill(skillOrb.skillId, skillOrb.level);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds each equipped item's stats and level bonus attack and defense. The weapon also sets the
    /// default attack kind and shifts phenoAtk by (weapon rate - 100). Tolerances shift the same
    /// way and are floored at 0: two pieces at 60 take a tolerance of 100 to 60 and then 20, and a
    /// third piece would stop it at 0.
    /// </summary>
    public void AddParamWithEquip()
    {
        int atkwork = 0;
        int defwork = 0;

        for (int i=0; i<this.uniqueEquips.Length; i++)
        {
            atkwork = 0;
            defwork = 0;

            entityEquipment equipment = null;
            infoEquipmentUnique info = null;

            if (i == 0)
            {
                info = dbUser.instance.GetEquipmentWeapon(this.userCode, this.uniqueEquips[i]);

                if (info == null)
                {
                    continue;
                }

                equipment = info.mEquipment;

                if (info.mEquipment.category == EQUIPMENT_CATEGORY_PROVISIONS || info.mEquipment.category == EQUIPMENT_CATEGORY_RELIC)
                {
                    this.defAtkKind = eDefaultAttackKind.All;
                }
                else
                {
                    this.defAtkKind = eDefaultAttackKind.Normal;
                }

                for (int j = 0; j < this.phenoAtk.Length; j++)
                {
                    this.phenoAtk[j] += (info.mEquipmentWeapon.phenoAtk[j] - 100);
                }

                // Runs only on the weapon slot, after the weapon's offsets are applied. For
                // example, an animal rate of 100 plus a weapon rate of 150 gives 150, which raises
                // specialAdd by 1.
                if (this.phenoAtk[PHENO_ANIMAL] > 100)
                {
                    this.specialAdd++;
                }

            }
            else
            {
                info = dbUser.instance.GetEquipmentProtector(this.userCode, Equip.SlotToPart((eEQUIPMENT_SLOT)i), this.uniqueEquips[i]);

                if (info == null)
                {
                    continue;
                }

                equipment = info.mEquipment;
            }

            if (equipment == null) {
                continue;
            }

            // The level bonus is added to the item's base atk and def before both go into the
            // totals.
            atkwork = info.CalcLevelAddAtk();
            defwork = info.CalcLevelAddDef();
            if (equipment != null)
            {
                this.str += equipment.str;
                this.agi += equipment.agi;
                this.vit += equipment.vit;
                this.dex += equipment.dex;
                this.maxhp += equipment.maxHp;
                this.maxmp += equipment.maxMp;
                this.matk += equipment.mAtk;
                this.mheal += equipment.mHeal;
                atkwork += equipment.atk;
                defwork += equipment.def;
                for (int j = 0; j < this.tolerance.Length; j++)
                {
                    this.tolerance[j] += (equipment.tolerance[j] - 100);
                    if (this.tolerance[j] < 0)
                    {
                        this.tolerance[j] = 0;
                    }
                }
                this.atk += atkwork;
                this.def += defwork;
            }
        }
    }

    /// <summary>
    /// Sorts a skill ID into the right list. Empty IDs are ignored, trigger skills go to
    /// ownSkillId, and IDs that are neither trigger nor passive are dropped. A passive below
    /// content 900 must fit the equipped weapon's category, when a weapon is found, and the class.
    /// It then reaches addXSkillFunc, which defaults to AddPassiveSkill.
    /// </summary>
    public void AddSkill(string skillID, int level, Action<string, int> addXSkillFunc = null)
    {
        if( string.IsNullOrEmpty( skillID ) )
        {
            return;
        }

        if( addXSkillFunc == null )
        {
            addXSkillFunc = this.AddPassiveSkill;
        }

        if (dbTriggerSkill.isTriggerSkill(skillID))
        {
            this.ownSkillId.Add(skillID);
        }
        else if (dbPassiveSkill.instance.isPassiveSkill(skillID))
        {
            var pSkill = dbPassiveSkill.instance.Get(skillID);

            if (pSkill.content < PASSIVE_CONTENT_EQUIP_LIMIT)
            {
                // This reads uniqueEquips[0] when equipment is set; without equipment there is no
                // weapon to check.
                var weapon = this.uniqueEquips != null ? dbUser.instance.GetEquipmentWeapon( this.userCode, this.uniqueEquips[ 0 ] ) : null;
                if( weapon != null )
                {
                    if( !pSkill.IsSkillEquip( (eEQUIPMENT_CATEGORY)(weapon.mEquipment.category) ) )
                    {
                        return;
                    }
                }

                // Enum.ToObject also converts values that eCLASS does not define, so a monster's
                // classId of -1 still reaches this check.
                if( !pSkill.IsSkillEquip( (eCLASS)Enum.ToObject(typeof(eCLASS), this.classId) ) )
                {
                    return;
                }

                // The replacement IDs go straight to addXSkillFunc and skip the weapon and class
                // checks above.
                if ( pSkill.content == PASSIVE_CONTENT_SUB_TOLERANCE ) {
                    addXSkillFunc( "ps900", level );
                    addXSkillFunc( "ps901", level );
                }
                else if ( pSkill.content == PASSIVE_CONTENT_CANCEL_TOLERANCE )
                {
                    addXSkillFunc( "ps902", level );
                    addXSkillFunc( "ps903", level );
                }
                else
                {
                    addXSkillFunc( skillID, level );
                }
            }
        }
    }

    /// <summary>
    /// Records an owned passive with its level and orb set to 0; RecalcPassive later reads both ID
    /// and level.
    /// </summary>
    public void AddPassiveSkill( string skillID,int level )
    {
        var passiveSkill = new BattleSkillData();
        passiveSkill.Id = skillID;
        passiveSkill.Level = level;
        passiveSkill.orb = 0;

        this.ownPassiveSkillId.Add(passiveSkill);
    }

    /// <summary>
    /// The level is discarded; the food list keeps only IDs, and its passives are applied at level
    /// 1.
    /// </summary>
    public void AddFoodPassiveSkill( string skillID, int level )
    {
        this.ownFoodPassiveSkillId.Add( skillID );
    }

    /// <summary>
    /// Applies every owned passive at its stored level to the current values, then the food
    /// effects. It works on whatever values are present, so a second call without a base reset
    /// applies them again on top.
    /// </summary>
    public void RecalcPassive()
    {
        for (int i=0; i<this.ownPassiveSkillId.Count; i++)
        {
            var pSkill = dbPassiveSkill.instance.Get(this.ownPassiveSkillId[i].Id);
            pSkill.SetTargetLevel(this.ownPassiveSkillId[i].Level);
            workObject.ProcPassiveCalc(pSkill, this);
        }
        this.RecalcFoodPassive();
    }

    /// <summary>
    /// Groups the food passive IDs by key into plus and minus parts and combines them into one rate
    /// and one add per key. The key selects the target: below 40 is a param slot, 40..79 is
    /// tolerance[key - 40], and 80..99 is phenotype index key - 80, so key 45 hits tolerance[5] and
    /// key 83 hits phenotype 3. Keys from 100 up are ignored. Set-meal passives follow at level 1.
    /// </summary>
    public void RecalcFoodPassive()
    {
        var multiFoodStates = SubPartyCookingUtil.GetCalcMultiFoodState( this.ownFoodPassiveSkillId );

        foreach( var potion in multiFoodStates )
        {
            var key = potion.Key;
            var plus = multiFoodStates[key].plus;
            var minus = multiFoodStates[key].minus;

            var rate = WorkCalc.GetFoodRateFinal( plus.rate, plus.multiRateRate, minus.rate, minus.multiRateRate );
            var add = WorkCalc.GetFoodAddFinal( plus.add, plus.multiAddRate, minus.add, minus.multiAddRate );

            if( key < WORK_PARAM_NUM )
            {
                var ep = (eWORK_PARAM)key;
                this.SetParam( ep, WorkCalc.GetFoodAddParam( this.GetParam( ep ), rate, add ) );
            }
            else if( key < WORK_PARAM_NUM + TOLERANCE_NUM )
            {
                int workKey = key - WORK_PARAM_NUM;
                // Tolerance index 0 is never changed by food, and CalcPassiveTolerance keeps the
                // same rule for passives.
                if( workKey != 0 )
                {
                    this.tolerance[ workKey ] = WorkCalc.GetFoodAddParam( this.tolerance[ workKey ], rate, add );
                }
            }
            else if( key < WORK_PARAM_NUM + TOLERANCE_NUM + PHENO_NUM )
            {
                int workKey = key - WORK_PARAM_NUM - TOLERANCE_NUM;
                this.phenoAtk[ workKey ] = WorkCalc.GetPheno( this.phenoAtk[ workKey ], rate );
                this.phenoAtk_add[ workKey ] = WorkCalc.GetPhenoAdd( this.phenoAtk_add[ workKey ], add );
            }
        }

        for( int index = 0,arrayNum =  this.ownCookedFoodPassiveSkillId.Count; index < arrayNum; ++index )
        {
            var pSkill = dbPassiveSkill.instance.Get( this.ownCookedFoodPassiveSkillId[index] );
            pSkill.SetTargetLevel( 1 );
            workObject.ProcPassiveCalc( pSkill, this );
        }
    }
    
    /// <summary>
    /// Walks all three passive lists, using the stored level for owned passives and level 1 for
    /// food. Only content 100 has an effect here: it adds a status through ProcPassiveStatus.
    /// </summary>
    public void RecalcPassiveState()
    {
        for (int i=0; i<this.ownPassiveSkillId.Count; i++)
        {
            var pSkill = dbPassiveSkill.instance.Get(ownPassiveSkillId[i].Id);
            pSkill.SetTargetLevel(ownPassiveSkillId[i].Level);
            workObject.ProcPassiveStatus(pSkill, this);
        }

        for (int i=0; i<this.ownFoodPassiveSkillId.Count; i++)
        {
            var pSkill = dbPassiveSkill.instance.Get(ownFoodPassiveSkillId[i]);
            pSkill.SetTargetLevel(1);
            workObject.ProcPassiveStatus(pSkill, this);
        }

        for (int i=0; i<ownCookedFoodPassiveSkillId.Count; i++) 
        {
            var pSkill = dbPassiveSkill.instance.Get(ownCookedFoodPassiveSkillId[i]);
            pSkill.SetTargetLevel(1);
            workObject.ProcPassiveStatus(pSkill, this);
        }
    }

    /// <summary>
    /// Battle-usable items are fed to AddSkill by item ID at level 1, so only IDs known as trigger
    /// or passive skills take effect.
    /// </summary>
    public void SetBaggageSkill(List<infoItem> baggageItems)
    {
        if (baggageItems == null)
        {
            return;
        }

        for (int i=0; i<baggageItems.Count; i++)
        {
            if (baggageItems[i].mItem.isUseBattle())
            {
                this.AddSkill(baggageItems[i].mItem.id, 1);
            }
        }
    }

    // 料理のスキル追加
    public void SetSkillWithCooking(List<string> baggageCooking)
    {
        // Without a cooking list, neither single dishes nor set meals add skills.
        if (baggageCooking == null)
        {
            return;
        }

        // 単品料理
        for (int i = 0; i < baggageCooking.Count; i++)
        {
            if (!string.IsNullOrEmpty(baggageCooking[i]))
            {
                // Each effect ID goes through AddSkill with AddFoodPassiveSkill, so passive
                // effects land in the food list while trigger effects still go to ownSkillId.
                var cooking = dbFoodMaster.instance.Get(baggageCooking[i]);
                for (int j = 0; j < cooking.effective.Length; j++)
                {
                    AddSkill(cooking.effective[j], 1, AddFoodPassiveSkill);
                }
            }
        }

        // セット完成料理
        var completedCookingId = dbFoodSetMast.instance.GetSetFoodId(baggageCooking,EarthUtil.NowUnixTime());
        if ( !string.IsNullOrEmpty(completedCookingId))
        {
            var completedCooking = dbFoodMaster.instance.Get(completedCookingId);
            for ( int j = 0; j < completedCooking.effective.Length; j++ )
            {
                AddSkill( completedCooking.effective[j], 1, ( id, level ) =>
                {
                    this.ownCookedFoodPassiveSkillId.Add( id );
                } );
            }
        }

    }

    /// <summary>
    /// Reinitializes the status manager and registers ChangeStatusCallback, so any later status
    /// change triggers a full ResetParameterWithBase. It also resets per-battle flags, with
    /// overKillHp starting at 1 and no skill gauge marked ready.
    /// </summary>
    void Init()
    {
        this.statusMng.Init();
        statusMng.SetStatusChangeCallback(ChangeStatusCallback);
        this.callFlag = 0;
        this.criticalKind = eCriticalCalc.Normal;
        this.doCounter = false;
        this.isOverkill = false;
        this.isLast = false;
        this.overKillHp = 1;
        this.firstSpSkill = true;
        this.useSkillId = null;
        this.receiveSkillId = null;
        this.afterSkillTarget = 0;
        for (int i = 0, length = this.skillGaugeOn.Length; i < length; ++i)
        {
            this.skillGaugeOn[i] = false;
        }
    }

    /// <summary>
    /// Adds the status. If its entity counts at the Just timing, the manager immediately counts
    /// that timing once, with a callback that does nothing.
    /// </summary>
    public void AddStatus(string id, int num, bool isOwn)
    {
        this.statusMng.Add(id, num, isOwn);

        if ( dbStatusChange.instance.Get(id).IsCountTiming(eStatusChangeTiming.Just))
        {
            statusMng.Count(eStatusChangeTiming.Just, (StatusAddition stAdd, int p_kind) =>
            {
            });
        }
    }

    /// <summary>
    /// Every status change recomputes from baseParam; while baseParam is null this returns without
    /// changing anything.
    /// </summary>
    public void ChangeStatusCallback(StatusAddition statusTrigger)
    {
        this.ResetParameterWithBase( this.baseParam );
    }

    /// <summary>
    /// At scene start and end, initFlag is cleared and the delegate tables are replaced. Start
    /// allocates empty arrays for the next InitParamFunc to fill, and end sets them to null until
    /// the next scene starts.
    /// </summary>
    public class ResetableUtil : Resetable
    {
        public override void OnStartScene_Impl()
        {
            workObject.initFlag = false;
            paramSelector = new ParamSelector[ WORK_PARAM_NUM ];
            paramSetter = new ParamSetter[ WORK_PARAM_NUM ];
        }
        public override void OnEndScene_Impl()
        {
            workObject.initFlag = false;
            paramSelector = null;
            paramSetter = null;
        }
    }

    /// <summary>
    /// This flag is static, so it is shared by every instance and the tables are filled once per
    /// scene.
    /// </summary>
    private static bool initFlag = false;

    /// <summary>
    /// Every constructor calls this first, because GetParam and SetParam index the static tables.
    /// </summary>
    public static void InitParamFunc()
    {
        if( initFlag )
        {
            return;
        }
        SetParamFunc();
        initFlag = true;
    }

    /// <summary>
    /// Both tables are indexed by the integer value of eWORK_PARAM, from 0 to 39.
    /// </summary>
    public delegate int ParamSelector(workObject work);
    public static ParamSelector[] paramSelector = new ParamSelector[ WORK_PARAM_NUM ];
    public static ParamSetter[] paramSetter = new ParamSetter[ WORK_PARAM_NUM ];

    /// <summary>
    /// Maps each slot number to its field, so this order has to match eWORK_PARAM. Some names
    /// differ from their fields: 14 and 15 hold pmgc_Matk and pmgc_Mdef, 16 holds sup_hit and 21
    /// holds defence_rate. The Nouse28 to Nouse32 entries hold physicSkillGauge, magicSkillGauge,
    /// atkAdd, defAdd and itemUse, and 33 holds luck.
    /// </summary>
    static void SetParamFunc()
    {
        paramSelector[ 0 ] = ParamNone;
        paramSelector[ 1 ] = ParamHp;
        paramSelector[ 2 ] = ParamMp;
        paramSelector[ 3 ] = ParamStr;
        paramSelector[ 4 ] = ParamVit;
        paramSelector[ 5 ] = ParamAgi;
        paramSelector[ 6 ] = ParamDex;
        paramSelector[ 7 ] = ParamMatk;
        paramSelector[ 8 ] = ParamMheal;
        paramSelector[ 9 ] = ParamCri;
        paramSelector[ 10 ] = ParamMaxHp;
        paramSelector[ 11 ] = ParamMaxMp;
        paramSelector[ 12 ] = ParamSupAtk;
        paramSelector[ 13 ] = ParamSupDef;
        paramSelector[ 14 ] = ParamSupMgcAtk;
        paramSelector[ 15 ] = ParamSupMgcDef;
        paramSelector[ 16 ] = ParamHit;
        paramSelector[ 17 ] = ParamRefAtk;
        paramSelector[ 18 ] = ParamAbsAtk;
        paramSelector[ 19 ] = ParamRefMAtk;
        paramSelector[ 20 ] = ParamAbsMAtk;
        paramSelector[ 21 ] = ParamGuard;
        paramSelector[ 22 ] = ParamRecast;
        paramSelector[ 23 ] = ParamCriAvoid;
        paramSelector[ 24 ] = ParamAvoid;
        paramSelector[ 25 ] = ParamItempow;
        paramSelector[ 26 ] = ParamSupBAtk;
        paramSelector[ 27 ] = ParamSupBDef;
        paramSelector[ 28 ] = ParamNouse28;
        paramSelector[ 29 ] = ParamNouse29;
        paramSelector[ 30 ] = ParamNouse30;
        paramSelector[ 31 ] = ParamNouse31;
        paramSelector[ 32 ] = ParamNouse32;
        paramSelector[ 33 ] = ParamLuck;
        paramSelector[ 34 ] = ParamNouse34;
        paramSelector[ 35 ] = ParamNouse35;
        paramSelector[ 36 ] = ParamNouse36;
        paramSelector[ 37 ] = ParamNouse37;
        paramSelector[ 38 ] = ParamNouse38;
        paramSelector[ 39 ] = ParamNouse39;

        paramSetter[ 0 ] = SetParamNone;
        paramSetter[ 1 ] = SetParamHp;
        paramSetter[ 2 ] = SetParamMp;
        paramSetter[ 3 ] = SetParamStr;
        paramSetter[ 4 ] = SetParamVit;
        paramSetter[ 5 ] = SetParamAgi;
        paramSetter[ 6 ] = SetParamDex;
        paramSetter[ 7 ] = SetParamMatk;
        paramSetter[ 8 ] = SetParamMheal;
        paramSetter[ 9 ] = SetParamCri;
        paramSetter[ 10 ] = SetParamMaxHp;
        paramSetter[ 11 ] = SetParamMaxMp;
        paramSetter[ 12 ] = SetParamSupAtk;
        paramSetter[ 13 ] = SetParamSupDef;
        paramSetter[ 14 ] = SetParamSupMgcAtk;
        paramSetter[ 15 ] = SetParamSupMgcDef;
        paramSetter[ 16 ] = SetParamHit;
        paramSetter[ 17 ] = SetParamRefAtk;
        paramSetter[ 18 ] = SetParamAbsAtk;
        paramSetter[ 19 ] = SetParamRefMAtk;
        paramSetter[ 20 ] = SetParamAbsMAtk;
        paramSetter[ 21 ] = SetParamGuard;
        paramSetter[ 22 ] = SetParamRecast;
        paramSetter[ 23 ] = SetParamCriAvoid;
        paramSetter[ 24 ] = SetParamAvoid;
        paramSetter[ 25 ] = SetParamItemPow;
        paramSetter[ 26 ] = SetParamSupBAtk;
        paramSetter[ 27 ] = SetParamSupBDef;
        paramSetter[ 28 ] = SetParamNouse28;
        paramSetter[ 29 ] = SetParamNouse29;
        paramSetter[ 30 ] = SetParamNouse30;
        paramSetter[ 31 ] = SetParamNouse31;
        paramSetter[ 32 ] = SetParamNouse32;
        paramSetter[ 33 ] = SetParamLuck;
        paramSetter[ 34 ] = SetParamNouse34;
        paramSetter[ 35 ] = SetParamNouse35;
        paramSetter[ 36 ] = SetParamNouse36;
        paramSetter[ 37 ] = SetParamNouse37;
        paramSetter[ 38 ] = SetParamNouse38;
        paramSetter[ 39 ] = SetParamNouse39;
    }

    /// <summary>
    /// A slot of 40 or more throws IndexOutOfRangeException, and invoking an unfilled table entry
    /// throws NullReferenceException.
    /// </summary>
    public int GetParam(eWORK_PARAM ep)
    {
        return paramSelector[(int)ep](this);
    }

    public void SetParam(eWORK_PARAM ep,int obj)
    {
        paramSetter[(int)ep](this,obj);
    }

    public delegate void ParamSetter(workObject work,int obj);

    static int ParamNone( workObject work ) { return work.non; }
    static int ParamHp( workObject work ) { return work.hp; }
    static int ParamMp( workObject work ) { return work.mp; }
    static int ParamStr( workObject work ) { return work.str; }
    static int ParamVit( workObject work ) { return work.vit; }
    static int ParamAgi( workObject work ) { return work.agi; }
    static int ParamDex( workObject work ) { return work.dex; }
    static int ParamMatk( workObject work ) { return work.matk; }
    static int ParamMheal( workObject work ) { return work.mheal; }
    static int ParamCri( workObject work ) { return work.cri_prat; }
    static int ParamMaxHp( workObject work ) { return work.maxhp; }
    static int ParamMaxMp( workObject work ) { return work.maxmp; }
    static int ParamSupAtk( workObject work ) { return work.supAtk; }
    static int ParamSupDef( workObject work ) { return work.supDef; }
    static int ParamSupMgcAtk( workObject work ) { return work.pmgc_Matk; }
    static int ParamSupMgcDef( workObject work ) { return work.pmgc_Mdef; }
    static int ParamHit( workObject work ) { return work.sup_hit; }
    static int ParamRefAtk( workObject work ) { return work.refAtk; }
    static int ParamAbsAtk( workObject work ) { return work.absAtk; }
    static int ParamRefMAtk( workObject work ) { return work.refMAtk; }
    static int ParamAbsMAtk( workObject work ) { return work.absMAtk; }
    static int ParamGuard( workObject work ) { return work.defence_rate; }
    static int ParamRecast( workObject work ) { return work.recast; }
    static int ParamCriAvoid( workObject work ) { return work.cri_avoid; }
    static int ParamAvoid( workObject work ) { return work.avoid; }
    static int ParamItempow( workObject work ) { return work.itemPow; }
    static int ParamSupBAtk( workObject work ) { return work.pmgc_Batk; }
    static int ParamSupBDef( workObject work ) { return work.pmgc_Bdef; }
    static int ParamNouse28( workObject work ) { return work.physicSkillGauge; }
    static int ParamNouse29( workObject work ) { return work.magicSkillGauge; }
    static int ParamNouse30( workObject work ) { return work.atkAdd; }
    static int ParamNouse31( workObject work ) { return work.defAdd; }
    static int ParamNouse32( workObject work ) { return work.itemUse; }
    static int ParamLuck( workObject work ) { return work.luck; }
    static int ParamNouse34( workObject work ) { return work.nouse34; }
    static int ParamNouse35( workObject work ) { return work.nouse35; }
    static int ParamNouse36( workObject work ) { return work.nouse36; }
    static int ParamNouse37( workObject work ) { return work.nouse37; }
    static int ParamNouse38( workObject work ) { return work.nouse38; }
    static int ParamNouse39( workObject work ) { return work.nouse39; }

    /// <summary>
    /// Each setter floors negative input at 0 with Mathf.Max. For example, a status that takes 15
    /// from a str of 10 stores 0.
    /// </summary>
    static void SetParamNone( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.non = obj; }
    static void SetParamHp( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.hp = obj; }
    static void SetParamMp( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.mp = obj; }
    static void SetParamStr( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.str = obj; }
    static void SetParamVit( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.vit = obj; }
    static void SetParamAgi( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.agi = obj; }
    static void SetParamDex( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.dex = obj; }
    static void SetParamMatk( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.matk = obj; }
    static void SetParamMheal( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.mheal = obj; }
    static void SetParamCri( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.cri_prat = obj; }
    static void SetParamMaxHp( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.maxhp = obj; }
    static void SetParamMaxMp( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.maxmp = obj; }
    static void SetParamSupAtk( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.supAtk = obj; }
    static void SetParamSupDef( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.supDef = obj; }
    static void SetParamSupMgcAtk( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.pmgc_Matk = obj; }
    static void SetParamSupMgcDef( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.pmgc_Mdef = obj; }
    static void SetParamHit( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.sup_hit = obj; }
    static void SetParamRefAtk( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.refAtk = obj; }
    static void SetParamAbsAtk( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.absAtk = obj; }
    static void SetParamRefMAtk( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.refMAtk = obj; }
    static void SetParamAbsMAtk( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.absMAtk = obj; }
    static void SetParamGuard( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.defence_rate = obj; }
    static void SetParamRecast( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.recast = obj; }
    /// <summary>
    /// This setter does not clamp, so cri_avoid may hold negative values.
    /// </summary>
    static void SetParamCriAvoid( workObject work,int obj ) { work.cri_avoid = obj; }
    static void SetParamAvoid( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.avoid = obj; }
    static void SetParamItemPow( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.itemPow = obj; }
    static void SetParamSupBAtk( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.pmgc_Batk = obj; }
    static void SetParamSupBDef( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.pmgc_Bdef = obj; }
    static void SetParamNouse28( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.physicSkillGauge = obj; }
    static void SetParamNouse29( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.magicSkillGauge = obj; }
    static void SetParamNouse30( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.atkAdd = obj; }
    static void SetParamNouse31( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.defAdd = obj; }
    static void SetParamNouse32( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.itemUse = obj; }
    static void SetParamLuck( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.luck = obj; }
    static void SetParamNouse34( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.nouse34 = obj; }
    static void SetParamNouse35( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.nouse35 = obj; }
    static void SetParamNouse36( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.nouse36 = obj; }
    static void SetParamNouse37( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.nouse37 = obj; }
    static void SetParamNouse38( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.nouse38 = obj; }
    static void SetParamNouse39( workObject work,int obj ) { obj = UnityEngine.Mathf.Max(0, obj); work.nouse39 = obj; }

    public delegate void DelegateSelecter(entityPassiveSkill ePassive, workObject work);

    /// <summary>
    /// Routes a passive by content: below 40 it changes a param slot, 40..79 a tolerance and 80..99
    /// a phenotype. Content 100 and above changes no value here. The element is written for every
    /// passive processed, so the last one applied decides add_tolerance.
    /// </summary>
    public static void ProcPassiveCalc(entityPassiveSkill ePassive,workObject work)
    {
        int content = ePassive.content;

        if (content < WORK_PARAM_NUM)
        {
            workObject.CalcPassiveParam(ePassive, work, (eWORK_PARAM)content);
        }
        else if (content < WORK_PARAM_NUM + TOLERANCE_NUM)
        {
            workObject.CalcPassiveTolerance(ePassive, work);
        }
        else if (content < WORK_PARAM_NUM + TOLERANCE_NUM + PHENO_NUM)
        {
            workObject.CalcPassivePhenotype(ePassive, work);
        }

        work.add_tolerance = (eTOLERANCE)ePassive.element;// DefenceSkillの特殊消滅対策
    }

    /// <summary>
    /// Only content 100 acts here: it adds the status named by skillAction, with a count equal to
    /// the level-scaled add truncated to int, marked as not own.
    /// </summary>
    public static void ProcPassiveStatus(entityPassiveSkill ePassive,workObject work)
    {
        int content = ePassive.content;
        if ( content == PASSIVE_CONTENT_BUFF_STATE )
        {
            work.AddStatus( ePassive.skillAction, (int)ePassive.GetValueAddWithLevel(), false );
        }
    }

    /// <summary>
    /// Reads the slot, applies the level-scaled rate and add, and writes the result back through
    /// the clamping setter.
    /// </summary>
    public static void CalcPassiveParam(entityPassiveSkill ePassive, workObject work,eWORK_PARAM ep)
    {
        work.SetParam(ep, WorkCalc.GetPassiveParam(work.GetParam(ep), ePassive.GetValueRateWithLevel(), ePassive.GetValueAddWithLevel()));
    }

    /// <summary>
    /// Content minus 40 gives the tolerance index, so content 47 updates tolerance[7]; content 40,
    /// which is index 0, is skipped.
    /// </summary>
    public static void CalcPassiveTolerance(entityPassiveSkill ePassive, workObject work)
    {
        int workIndex = ePassive.content - WORK_PARAM_NUM;
        if (workIndex == 0)
        {
            return;
        }
        work.tolerance[workIndex] = WorkCalc.GetPassiveParam(work.tolerance[workIndex], ePassive.GetValueRateWithLevel(), ePassive.GetValueAddWithLevel());
    }

    /// <summary>
    /// Content minus 80 gives the phenotype index, so content 85 updates index 5. The rate goes
    /// into phenoAtk and the add into phenoAtk_add.
    /// </summary>
    public static void CalcPassivePhenotype(entityPassiveSkill ePassive, workObject work)
    {
        int workIndex = ePassive.content - WORK_PARAM_NUM - TOLERANCE_NUM;
        work.phenoAtk[workIndex] = WorkCalc.GetPheno(work.phenoAtk[workIndex], ePassive.GetValueRateWithLevel());
        work.phenoAtk_add[workIndex] = WorkCalc.GetPhenoAdd(work.phenoAtk_add[workIndex], ePassive.GetValueAddWithLevel());
    }

    /// <summary>
    /// num is the combo length so far, and stackNum is a pending step that AddCombo folds in.
    /// </summary>
    public class ComboData
    {
        public int num;
        public int stackNum;

        public ComboData()
        {
        }

        /// <summary>
        /// A skill counts toward combos when the action is magic or breath, or when its kind is 0
        /// and the skill is not a default skill.
        /// </summary>
        public bool IsCombo(entityTriggerSkill skill, entityTriggerSkillAction action)
        {
            if (action.skillKind == eSKILL_KIND.magic || action.skillKind == eSKILL_KIND.breath ||
                    ((int)action.skillKind == 0 && !skill.IsDefaultSkill()) )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The pending step is set to 1 rather than incremented, so stacking twice before AddCombo
        /// still adds one. For example, Stack, Stack, Add raises num by 1.
        /// </summary>
        public void StackCombo()
        {
            this.stackNum = 1;
        }
        public void AddCombo()
        {
            if (this.stackNum != 0)
            {
                this.num += this.stackNum;
            }
            this.stackNum = 0;

        }
        public void ClearCombo()
        {
            this.num = 0;
            this.stackNum = 0;
        }

        /// <summary>
        /// num - 1 is clamped into the rate table, so num values of 0 and 1 both use entry 0, and
        /// any num past COMBO_MAX uses the last entry.
        /// </summary>
        public float GetComboRate()
        {
            int n = this.num - 1;
            n = UnityEngine.Mathf.Clamp(n, 0, SingletonMonoBehaviour<svBattleMng>.instance.COMBO_MAX - 1);
            return SingletonMonoBehaviour<svBattleMng>.instance.COMBO_RATE[n];
        }

        /// <summary>
        /// A single hit is not a combo. A num of 3 reports 2, and 0 or 1 reports 0.
        /// </summary>
        public int GetComboCount()
        {
            if (this.num <= 1)
            {
                return 0;
            }
            return this.num - 1;
        }
    }

    public class BattleSkillData
    {
        public string Id;
        public int Level;
        public long orb;

        public BattleSkillData() { }
    }

    public enum eCriticalCalc
    {
        Normal,
        FirstOnly,
        ForceCritical,
        NonCritical,
    }

    /// <summary>
    /// Num is the entry count and sizes doAction.
    /// </summary>
    public enum eDO_ACTION
    {
        Action,
        Magic,
        Skill,
        Breath,
        Dance,
        Item,
        NormalAI,
        Escape,
        DefaultAttack,
        ChargeSkill,
        Aboid,
        
        Num,
    }

	public void ClearDoAction()
	{
		for(int i = 0; i < (int)eDO_ACTION.Num; i++)
		{
			this.doAction[i] = true;
		}
	}

	/// <summary>
	/// Writing only when the value differs leaves the same result as a plain assignment.
	/// </summary>
	public void SetDoAction(eDO_ACTION act, bool flag)
	{
		if (this.doAction[(int)act] != flag)
		{
			this.doAction[(int)act] = flag;
		}
	}


	/// <summary>
	/// Status param 40, the first action-restriction code, blocks charging whenever it is present,
	/// without the rate roll that UpdateDoAction uses; otherwise the ChargeSkill permission
	/// decides.
	/// </summary>
	public bool CanChargeSkill()
	{
        if( statusMng.IsStatusParam(40) )
        {
            return false;
        }

		return this.CanAction(workObject.eDO_ACTION.ChargeSkill);
	}

	public bool CanAction(eDO_ACTION act)
	{
		return this.doAction[(int)act];
	}


	/// <summary>
	/// An item needs both the general action permission and the item permission.
	/// </summary>
	public bool CanUseItem()
	{
		return this.CanAction(eDO_ACTION.Action) && this.CanAction(eDO_ACTION.Item);
	}

	public bool CanTarget()
	{
		return !this.IsDead();
	}

	/// <summary>
	/// While isOverkill is set the combatant counts as alive at any HP, so CanTarget stays true.
	/// </summary>
	public bool IsDead()
	{
		if (this.isOverkill)
		{
			return false;
		}
		return ( this.hp <= 0 );
	}

	/// <summary>
	/// Only enemies can report this; it is true when any owned trigger skill has the metamorphosis
	/// attack type.
	/// </summary>
	public bool IsMetamo()
	{
		if (this.isEnemy)
		{
			for (int i = 0; i < this.ownSkillId.Count; i++)
			{
				var skill = dbTriggerSkill.instance.Get(this.ownSkillId[i]);
				if ((int)skill.atkType == ATK_TYPE_METAMORPHOSIS)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns whether the hit kills. With 50 HP, 30 damage leaves 20 HP, sets overKillHp to 20 and
	/// returns false. With 80 damage, overKillHp goes 0 - 30 = -30, HP becomes 0 and it returns
	/// true. Damage equal to HP also kills. If the combatant was already at 0, overKillHp keeps
	/// falling from its previous value. The NoDead script flag leaves 1 HP and returns false.
	/// </summary>
	public bool AddDamageAndDead(int damage)
	{
		if (damage < this.hp)
		{
			this.hp -= damage;
			this.overKillHp = this.hp;
			return false;
		}
		if (this.hp > 0)
		{
			this.overKillHp = 0;
		}
		this.overKillHp -= damage - this.hp;
		this.hp = 0;
		if (svBattleMng.instance.GetScriptFlag(svBattleMng.eBattleScriptFlag.NoDead))
		{
            this.hp = 1;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Setting HP to 0 makes IsDead report true unless isOverkill is set.
    /// </summary>
    public void Escape()
    {
        this.hp = 0;
    }

	/// <summary>
	/// Enemies read the charged time from the enemy status UI. Players read the center skill
	/// button; without a live UI object the result is 0.
	/// </summary>
	public float GetSkillGauge()
	{
		if (this.isEnemy)
		{
            return Earth.BattleUI.EnemyStatusUI.GetSkillGaugeChargedTime( 1, this.battle_index );
		}
		euiBattleChara spCharaUi = null;
		Earth.BattleUI.Chara.Get(1, this.battle_index, out spCharaUi, true);
		if (spCharaUi)
		{
			return spCharaUi.GetCenterSkillButton().chargedTime;
		}
		return 0f;
	}

	/// <summary>
	/// Returns charged time divided by recast time, with a recast of 0 or less treated as 1. For
	/// example, 3 of 6 gives 0.5, and a player with no UI object gets 0.
	/// </summary>
	public float GetSkillGaugeRate()
	{
        float nowCharge = 0f;
		float rechargeTime = 1f;
		if (this.isEnemy)
		{
            nowCharge = Earth.BattleUI.EnemyStatusUI.GetSkillGaugeChargedTime( 1, this.battle_index );
            rechargeTime = Earth.BattleUI.EnemyStatusUI.GetSkillGaugeRecastTime(1, this.battle_index);
		}
		else
		{
			euiBattleChara spCharaUi = null;
			Earth.BattleUI.Chara.Get(1, this.battle_index, out spCharaUi, true);
			if (spCharaUi)
			{
				nowCharge = spCharaUi.GetCenterSkillButton().chargedTime;
				rechargeTime = spCharaUi.GetCenterSkillButton().recastTime;
			}
		}
		if (rechargeTime <= 0f)
		{
			rechargeTime = 1f;
		}
        return nowCharge / rechargeTime;
	}

	/// <summary>
	/// Requires the combatant alive, the general action allowed and this button's gauge full.
	/// </summary>
	public bool CanOrbSkill(int num)
	{
		return !this.IsDead() && this.CanAction(eDO_ACTION.Action) && this.skillGaugeOn[num];
	}

	/// <summary>
	/// An enemy has one gauge, and its full or not-full state is copied to every flag. A player is
	/// checked button by button. If the UI object is missing, the previous button's times are
	/// reused, starting from 0 and 1. A button needs charge at least equal to recast, for example 5
	/// of 5, to count as ready.
	/// </summary>
	public void UpdateCanOrbSkill()
	{
		float chargeTime = 0f;
		float rechargeTime = 1f;
        int arrayNum = this.skillGaugeOn.Length;
        if(this.isEnemy)
        {
            chargeTime = Earth.BattleUI.EnemyStatusUI.GetSkillGaugeChargedTime(1, this.battle_index);
            rechargeTime = Earth.BattleUI.EnemyStatusUI.GetSkillGaugeRecastTime(1, this.battle_index);
            if(rechargeTime <= 0f)
            {
                rechargeTime = 1f;
            }
            float gaugeValue = chargeTime / rechargeTime;
            for(int index = 0; index < arrayNum; index++)
            {
                this.skillGaugeOn[index] = gaugeValue >= 1f;
            }

        }
        else
        {
            euiBattleChara spCharaUi = null;
            for(int index = 0; index < arrayNum; index++)
            {
                Earth.BattleUI.Chara.Get(1, this.battle_index, out spCharaUi, true);
                if(spCharaUi)
                {
                    // Indexes the button array by flag index, so the UI must expose at least as
                    // many skill buttons as skillGaugeOn has entries.
                    chargeTime = spCharaUi.GetSkillButtons()[ index ].chargedTime;
                    rechargeTime = spCharaUi.GetSkillButtons()[ index ].recastTime;
                }
                if(rechargeTime <= 0f)
                {
                    rechargeTime = 1f;
                }
                float gaugeValue = chargeTime / rechargeTime;
                this.skillGaugeOn[index] = gaugeValue >= 1f;
            }
        }
	}

	/// <summary>
	/// True only for an enemy whose current UI skill resolves to an all-range trigger skill;
	/// players and unknown IDs give false.
	/// </summary>
	public bool ChargeAllRangeSkill()
	{
		if (this.isEnemy)
		{
            string skillId = Earth.BattleUI.EnemyStatusUI.GetUseSkillId( 1, this.battle_index );
			var skill = dbTriggerSkill.instance.Get(skillId);
			if (skill != null)
			{
				return skill.IsAllRange();
			}
		}
		return false;
	}

	/// <summary>
	/// Sums the interval-and-charge times of every other enemy slot from 4 to 7; players get 0.
	/// </summary>
	public float GetOtherIntervalAndChargeTime()
	{
		float time = 0f;
		if (this.isEnemy)
		{
			for (int i = ENEMY_INDEX_FIRST; i <= ENEMY_INDEX_LAST; i++)
			{
				if (i != (int)this.battle_index)
				{
                    time += Earth.BattleUI.EnemyStatusUI.GetSkillIntervalAndChargeTime(1, (eBATTLE_INDEX)i );
				}
			}
		}
		return time;
	}

	/// <summary>
	/// Among other enemies using the same skill, returns the lowest charge ratio as a percentage.
	/// The starting value of 1 caps the result at 100, which is also what no match returns. Two
	/// others at 2/8 and 6/8 give 25.
	/// </summary>
	public float GetSkillToChargePercent(string skillId)
	{
		float pIndex = 1f;
		if (this.isEnemy)
		{
			for (int i = ENEMY_INDEX_FIRST; i <= ENEMY_INDEX_LAST; i++)
			{
				if (i != (int)this.battle_index)
				{
                    string noval = Earth.BattleUI.EnemyStatusUI.GetUseSkillId(1, (eBATTLE_INDEX)i);
					if (skillId == noval)
					{
                        float reChargeTime = Earth.BattleUI.EnemyStatusUI.GetSkillGaugeRecastTime(1, (eBATTLE_INDEX)i);
                        float chargeTime = Earth.BattleUI.EnemyStatusUI.GetSkillGaugeChargedTime(1, (eBATTLE_INDEX)i);
						float index = chargeTime / reChargeTime;
						if (pIndex > index)
						{
							pIndex = index;
						}
					}
				}
			}
		}
		return pIndex * 100f;
	}
}
