/*
 * Builds a de-duplicated list of skill entries for one class from the class skill master table,
 * then serves it in pages for the UI. The constructor reads each table row and may add up to two
 * entries per row, one trigger and one passive, both also flagged TypeClass. The paging helpers
 * work on 1-based pages of a fixed column count. The static helpers test bits in a type value or
 * write a list out as text.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Text;

namespace Earth.PartyUI {
	/// <summary>
	/// ジョブスキルパラメータ.
	/// </summary>
	public sealed class ClassSkillParam {
		/// <summary>
		/// Low bits say trigger or passive, higher bits say weapon, protector or class kind; values
		/// combine with OR, so a trigger class skill has type 1 | 64 = 65.
		/// </summary>
		public const int TypeTrigger = (1);
		public const int TypePassive = (1 << 1);

		public const int TypeWeapon		= (1 << 4);
		public const int TypeProtecter	= (1 << 5);
		public const int TypeClass		= (1 << 6);

		private List<ClassParam.SkillData> classSkillDataList;

		public ClassSkillParam( global::eCLASS value ) {
			classSkillDataList = new List<ClassParam.SkillData>();

			global::entityClassSkillMast entity = null;
			List<global::entityClassSkillMast> entityList = global::SingletonMonoBehaviour<global::dbClassSkillMast>.instance.GetEntitiesFromClassId( value );
			if( entityList != null ) {
				for( int i=0 ; i<entityList.Count ; ++i ) {
					entity = entityList[i];

					//! 発動スキル
					{
						string entityLabel = null;
						if( !string.IsNullOrEmpty( entity.skillLabel ) ) {
							entityLabel = string.Copy( entity.skillLabel );
						}

						ClassParam.SkillData skillData = new ClassParam.SkillData( (int)entity.level, entity.tSkill, (int)entity.tLevel, TypeTrigger, entityLabel );
						// The entry type becomes TypeTrigger | TypeClass; a row with an empty
						// tSkill fails IsValid and adds no trigger entry.
						skillData.type |= (int)TypeClass;
						if( skillData.IsValid() && !exists( skillData ) ) {
							classSkillDataList.Add( skillData );
						}
					}
					//! 常時発動スキル
					{
						// The label goes on the passive entry only when the row has no trigger
						// skill, so a row's label ends up on at most one entry.
						string entityLabel = null;
						if( !string.IsNullOrEmpty( entity.skillLabel ) ) {
							//! 発動スキル無しの場合のみ、ラベルをセットする.
							if( string.IsNullOrEmpty( entity.tSkill ) ) {
								entityLabel = string.Copy( entity.skillLabel );
							}
						}

						ClassParam.SkillData skillData = new ClassParam.SkillData( (int)entity.level, entity.pSkill, (int)entity.pLevel, TypePassive, entityLabel );
						skillData.type |= (int)TypeClass;
						// exists compares id, level and type, so the same passive at the same
						// level from a later row is dropped and the first one kept.
						if( skillData.IsValid() && !exists( skillData ) ) {
							classSkillDataList.Add( skillData );
						}
					}
				}
			}
		}

		/// <summary>
		/// 既にリストに登録されているかどうか.
		/// </summary>
		private bool exists( ClassParam.SkillData data ) {
			for( int i=0 ; i<classSkillDataList.Count ; ++i ) {
				if( classSkillDataList[i].Compare( data ) ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 各ページのジョブスキルデータを取得します.<br />
		/// "1"で指定したページ数と"2"で指定したアイテム数は対応している前提として処理を行います.<br />
		/// <br />
		/// "1 ～ (総ページ数)"までのページ数を扱います.<br />
		/// 
		/// <param name="pageNum">取得するページ数(最小1)</param>
		/// <param name="column">1ページ当たりの取得アイテム数</param>
		/// 
		/// <param name="list">リストへの参照.リストのインスタンスは作成しません</param>
		/// </summary>
		public void GetPageData( int pageNum, int column, List<ClassParam.SkillData> list ) {
			if( list == null ) {
				list = new List<ClassParam.SkillData>();
			}

			// Page 2 with column 5 gives start 5 and last 10 and copies indices 5 to 9; a final
			// partial page stops at Count, and a page past the end adds nothing.
			int start = (pageNum-1) * column;
			int last = start + column;

			int max = classSkillDataList.Count;
			for( int i=start ; i<last && i<max ; ++i ) {
				list.Add( classSkillDataList[i] );
			}
			
		}

		/// <summary>
		/// 表示すべきページ数が返ります.
		/// </summary>
		/// <param name="column">1ページ当たりのアイテム数</param>
		public int GetAllPageNum( int column ) {
			column = Mathf.Clamp( column, 1, int.MaxValue );

			// Ceiling division, e.g. 11 entries at column 5 give 2, plus 1 for the remainder, so 3
			// pages; an empty list still reports 1 page, and the clamp keeps the divisor at least
			// 1.
			int data = classSkillDataList.Count / column;
			if( (classSkillDataList.Count % column) > 0) {
				data += 1;
			}
			return ( (data > 0) ? data : 1);
		}

		/// <summary>
		/// リストの中身をすべて出力する.
		/// </summary>
		public static string OutputSkillDataString( List<ClassParam.SkillData> list ) {

			StringBuilder output = new StringBuilder();
			int max = list.Count;
			output.Append(" count: ").Append(max).AppendLine();

			// A Class Lv header is written whenever classLevel changes from the previous entry;
			// because this starts at 0, leading entries at level 0 get no header.
			int classLevel = (int)0;
			for( int i=0 ; i<max ; ++i ) {

				if( classLevel != list[i].classLevel ) {
					classLevel = list[i].classLevel;
					output.Append("Class Lv: ").Append( classLevel ).AppendLine();
				}

				output.Append("  ").Append( list[i].skillId ).Append(" Lv: ").Append( list[i].level );
				// Trigger is tested first, so a type with both bits prints only {Trigger}, and a
				// type with only kind bits prints {Unknown}.
				if( IsTypeTrigger( list[i].type ) ) {
					output.Append(" {Trigger}");
				} else if( IsTypePassive( list[i].type ) ) {
					output.Append(" {Passive}");
				} else {
					output.Append(" {Unknown}");
				}

				output.AppendLine();
			}

			return output.ToString();
		}


		/// <summary>
		/// Typeが発動スキルかどうかを判定します.
		/// </summary>
		public static bool IsTypeTrigger( int type ) {
			return ((type & TypeTrigger)==0) ? false : true;
		}

		/// <summary>
		/// Typeが常時発動スキルかどうかを判定します.
		/// </summary>
		public static bool IsTypePassive( int type ) {
			return ((type & TypePassive)==0) ? false : true;
		}


		public static bool IsKindWeapon( int type ) {
			return ((type & TypeWeapon)==0) ? false : true;
		}

		public static bool IsKindProtecter( int type ) {
			return ((type & TypeProtecter)==0) ? false : true;
		}

		public static bool IsKindClass( int type ) {
			return ((type & TypeClass)==0) ? false : true;
		}

	}

}
