/*
 * Holds the battle UI state carried into a continued battle: per-character skill gauge times,
 * per-enemy skill state keyed by battle index, and item recast state. StoreContinueData builds a
 * default-filled WindowUIContinueData, then overwrites its parts with what BattleUI.Chara,
 * BattleUI.EnemyStatusUI and BattleUI.Item return.
 */
using System.Collections.Generic;
using UnityEngine;
using Earth;
using Earth.BattleUI;

namespace Earth.Battle
{
    public struct CharaUIContinueData
    {
        public float[] skillGaugeChargedTime;

        public void identity()
        {
            // Allocates one charged-time slot per skill, sized by euiBattleChara.SkillNumMax; a
            // default struct holds a null array until this runs.
            skillGaugeChargedTime = new float[euiBattleChara.SkillNumMax];
        }

        public static CharaUIContinueData Identity()
        {
            CharaUIContinueData identity = new CharaUIContinueData();
            identity.identity();
            return identity;
        }
    }

    public class EnemyUIContinueData
    {
        public Dictionary<eBATTLE_INDEX, EnemyContinueData> enemies = new Dictionary<eBATTLE_INDEX, EnemyContinueData>();
    }

    public struct EnemyContinueData
    {
        public int currentUseSkillIndex;
        public float skillCastWaitRestTime;
        public float skillGaugeChargedTime;

        public void identity()
        {
            currentUseSkillIndex = 0;
            skillCastWaitRestTime = 0.0f;
            skillGaugeChargedTime = 0.0f;
        }

        public static EnemyContinueData Identity()
        {
            EnemyContinueData identity = new EnemyContinueData();
            identity.identity();
            return identity;
        }
    }

    public struct ItemUIContinueData
    {
        public static ItemUIContinueData Identity
        {
            get
            {
                ItemUIContinueData data = new ItemUIContinueData();
                data.recastState = 0;
                data.restTime = 0.0f;
                return data;
            }
        }

        public int recastState;
        public float restTime;

        /// <summary>
        /// A saved Active state loads as End (the recast is over).
        /// </summary>
        public euiBattleItem.ItemRecastState GetRecastState()
        {
            euiBattleItem.ItemRecastState rcState = (euiBattleItem.ItemRecastState)recastState;
            return rcState == euiBattleItem.ItemRecastState.Active ? euiBattleItem.ItemRecastState.End : rcState;
        }

        public void SetRecastState(euiBattleItem.ItemRecastState state)
        {
            // An Active recast is stored as Suspend, so SetRecastState never writes Active;
            // GetRecastState's Active-to-End mapping only applies to values put into recastState
            // some other way.
            if (state == euiBattleItem.ItemRecastState.Active)
            {
                state = euiBattleItem.ItemRecastState.Suspend;
            }
            recastState = (int)state;
        }
    }

    public class WindowUIContinueData
    {
        public CharaUIContinueData[] charaDatas;
        public EnemyUIContinueData enemyUIData;
        public ItemUIContinueData itemUIDatas;

        public WindowUIContinueData()
        {
            charaDatas = new CharaUIContinueData[GAMEDEFINE.PARTY_MEMBER_MAX];
            enemyUIData = new EnemyUIContinueData();

            for (int i = 0; i < charaDatas.Length; i++)
			{
                // The array element is changed in place, because identity is called on the array
                // slot itself rather than on a copy.
                charaDatas[i].identity();
			}

            enemyUIData = new EnemyUIContinueData();
            itemUIDatas = ItemUIContinueData.Identity;
        }

        public static WindowUIContinueData StoreContinueData()
        {
            WindowUIContinueData continueData = new WindowUIContinueData();
            // Slots past the returned array's length keep their identity values; the returned
            // array must not be longer than PARTY_MEMBER_MAX or the copy loop throws.
            CharaUIContinueData[] datas = BattleUI.Chara.GetCharaUIContinueDatas(1);

            for (int i = 0; i < datas.Length; i++)
            {
                continueData.charaDatas[i] = datas[i];
            }

            // Both calls replace the constructor's defaults with what the UI returns for the
            // argument 1.
            continueData.enemyUIData = BattleUI.EnemyStatusUI.GetEnemyUIContinueData(1);
            continueData.itemUIDatas = BattleUI.Item.GetItemUIContinueData(1);

            return continueData;
        }
    }
}
