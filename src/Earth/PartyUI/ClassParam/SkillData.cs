/*
 * Holds one class skill entry for the party UI: the class level it belongs to, a skill id, a skill
 * level, a type bit field and an optional label. IsValid and IsLabel only test for null or empty
 * strings. Compare matches on id, level and type and ignores classLevel and label.
 */
using UnityEngine;


namespace Earth.PartyUI.ClassParam {
	/// <summary>
	/// ジョブスキルパラメータ.
	/// </summary>
	public struct SkillData {

		public int classLevel;
		public string skillId;
		public int level;	//< スキルレベル.
		/// <summary>
		/// Bit flags from ClassSkillParam; the four-argument constructor always sets TypeTrigger.
		/// </summary>
		public int type;
		public string skillLabel;

		/// <summary>
		/// 発動スキルの情報が入ります.
		/// </summary>
		public SkillData( int classLevel_, string skillId_, int level_, string label_ ) {
			classLevel = classLevel_;
			skillId = skillId_;
			level = level_;
			type = ClassSkillParam.TypeTrigger;
			skillLabel = label_;
		}

		public SkillData( int classLevel_, string skillId_, int level_, int type_, string label_ ) {
			classLevel = classLevel_;
			skillId = skillId_;
			level = level_;
			type = type_;
			skillLabel = label_;
		}

		/// <summary>
		/// スキルIDが有効かどうかを判定します.
		/// </summary>
		public bool IsValid() {
			return (string.IsNullOrEmpty( skillId ) ? false : true);
		}

		public bool IsLabel() {
			return (string.IsNullOrEmpty( skillLabel ) ? false : true);
		}

		public bool Compare( SkillData target ) {
			return (this.skillId == target.skillId && this.level == target.level && this.type == target.type);
		}

		/// <summary>
		/// 空の情報を返します.
		/// </summary>
		public static SkillData Identity {
			get {
				return new SkillData();
			}
		}
	}
}
