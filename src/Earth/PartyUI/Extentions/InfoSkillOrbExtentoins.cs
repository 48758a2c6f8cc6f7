/*
 * Skill orb helpers: one decides whether an orb's passive skill may be attached to a class,
 * treating an unset class on either side as allowed, and the other returns the orb's recast time,
 * using 999 when there is no trigger skill.
 */
namespace Earth.PartyUI.Extentions {
	static public class InfoSkillOrbExtentoins {

		static public bool IsEnableClassPassive(this infoSkillOrb info, eCLASS classValue) {
			// 未設定はメンバー編成ミスがないように常に付与可能扱いにする
			if (classValue == eCLASS.NONE || classValue >= eCLASS.MAX) {
				return true;
			}
			// パッシブスキルのオーブが 未設定の場合も常に付与可能扱い
			if (info.mPassiveSkill == null) {
				return true;
			}
			// マスタのクラスIDをenum型に変換する
			eCLASS orbClassValue = (eCLASS)info.mPassiveSkill.jobKind;
			// マスタの設定が未設定の場合は常に付与可能扱い
			if (orbClassValue == eCLASS.NONE || orbClassValue >= eCLASS.MAX) {
				return true;
			}
			// 自クラスとマスタの設定が一致する場合は付与可能扱い
			return orbClassValue == classValue;
		}

		static public int GetRecastTime(this infoSkillOrb info) {
			if (info.mTriggerSkill == null) {
				// スキルが存在しない場合は再使用不許可
				// ソート時に 「#」とかのオーブがどっかにいっちゃうので対策
				return 999;
			}
			// The level-adjusted recast time is truncated to int.
			return (int)info.mTriggerSkill.GetRecastTimeWithLevel(info.level);
		}
	}
}
