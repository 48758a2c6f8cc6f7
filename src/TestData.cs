/*
 * Static entry points that pass requests on to manager singletons. A talk request goes to LuaMng
 * only for a non-empty object id. The quest check walks the objects shown by each received quest.
 * Quest progress is refreshed through QuestMng.ChangeProgress. Map labels get one font size and
 * the same two colour triples for every label kind and icon. Tutorial rewards are requested by
 * flag name.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ゲームデータ操作の窓口（会話、依頼、ラベル設定、チュートリアル用データ）
/// </summary>
public static class TestData
{
	/// <summary>ラベルの既定の文字サイズ</summary>
	public static int LabelFontSize = 20;

	/// <summary>
	/// オブジェクトの会話スクリプトを呼ぶ
	/// </summary>
	public static void QuestTalk(string objectId, LuaMng.eReservedFunction functionType, bool isTalk)
	{
		// A null or empty id returns before LuaMng is reached, so no script is created.
		if (string.IsNullOrEmpty(objectId))
		{
			return;
		}
		SingletonMonoBehaviour<LuaMng>.instance.CreateFromObjectId(objectId, functionType, isTalk);
	}

	/// <summary>
	/// 受注中の依頼がこのオブジェクトを示しているか
	/// </summary>
	public static bool IsQuestID(string objectId)
	{
		if (string.IsNullOrEmpty(objectId))
		{
			return false;
		}
		List<entityQuestUser> list = new List<entityQuestUser>();
		// When GetProgressList reports false there is no list to scan, so the answer is false.
		if (!SingletonMonoBehaviour<QuestMng>.instance.GetProgressList(ref list, eQUEST_PROGRESS.RECEIVE))
		{
			return false;
		}
		foreach (entityQuestUser uQuest in list)
		{
			// Entries without quest data are skipped instead of being dereferenced.
			if (uQuest.mQuest == null)
			{
				continue;
			}
			List<string> objects = SingletonMonoBehaviour<QuestMng>.instance.GetDispQuestObjects(uQuest.mQuest.id);
			if (objects != null && objects.Contains(objectId))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// 初回起動時：依頼の進行を最新にする
	/// </summary>
	public static void Beginning()
	{
		SingletonMonoBehaviour<QuestMng>.instance.ChangeProgress();
	}

	/// <summary>
	/// ラベル種別毎の表示設定（白文字・黒縁）
	/// </summary>
	public static void SetLabelKindConfig()
	{
		foreach (eLABELKIND kind in System.Enum.GetValues(typeof(eLABELKIND)))
		{
			// Every eLABELKIND value gets the same LabelFontSize and the same colour values, so a
			// kind added to the enum is configured with no change here.
			euiMapObjMng.SetKindConfig((int)kind, LabelFontSize, 255, 255, 255, 0, 0, 0);
		}
	}

	/// <summary>
	/// ラベルアイコン毎の表示設定（白文字・黒縁）
	/// </summary>
	public static void SetLabelIconConfig()
	{
		foreach (eTARGETICON icon in System.Enum.GetValues(typeof(eTARGETICON)))
		{
			euiMapObjMng.SetIconConfig((int)icon, LabelFontSize, 255, 255, 255, 0, 0, 0);
		}
	}

	/// <summary>
	/// 強化チュートリアル用の装備を受け取る
	/// </summary>
	public static void Tutorial_GiveBuildupEquipment()
	{
		// The reward is keyed by the flag's name string, such as "TUT_WeaponBuild_001", not by its
		// number, and the first argument is passed as null.
		SingletonMonoBehaviour<SessionMng>.instance.UserGetTutorialReward(null, eFLAGID.TUT_WeaponBuild_001.ToString());
	}

	/// <summary>
	/// 強化チュートリアル用のアイテムを受け取る
	/// </summary>
	public static void Tutorial_GiveBuildupItem()
	{
		SingletonMonoBehaviour<SessionMng>.instance.UserGetTutorialReward(null, eFLAGID.TUT_ItemBuild_001.ToString());
	}

	/// <summary>
	/// チュートリアル後：依頼の進行を最新にし直す
	/// </summary>
	public static void Tutorial_Revert()
	{
		SingletonMonoBehaviour<QuestMng>.instance.ChangeProgress();
	}
}
