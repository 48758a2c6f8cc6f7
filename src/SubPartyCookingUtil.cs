/*
 * Turns lists of cooked food into skill data. One method expands each food's effect skills into
 * plain skill IDs and pulls out foods with a content-100 effect as special. The other groups
 * passive skills by content and keeps, for each group, the strongest value and multipliers that
 * grow with the number of stacked effects.
 */
using System.Collections.Generic;

/// <summary>
/// フィールド調理ユーティリティ
/// </summary>
public class SubPartyCookingUtil {
	/// <summary>
	/// 複数バフ時の倍率系スキル
	/// 加算用の文字列
	/// </summary>
	public static readonly string PlusPref = "ST_PLUS_";
	/// <summary>
	/// 複数バフ時の倍率系スキル
	/// 減算用の文字列
	/// </summary>
	public static readonly string MinusPref = "ST_MINUS_";
	/// <summary>
	/// 複数バフ時の倍率系スキル
	/// 加算用の文字列(%)
	/// </summary>
	public static readonly string PlusRatePref = "ST_PLUS_PER_";
	/// <summary>
	/// 複数バフ時の倍率系スキル
	/// 減算用の文字列(%)
	/// </summary>
	public static readonly string MinusRatePref = "ST_MINUS_PER_";

	/// <summary>
	/// 料理リストからスキル抽出
	/// </summary>
	/// <returns>特別な処理が必要なスキル単位リストと通常のスキルリストの構造体.</returns>
	/// <param name="items">調理済み料理リスト</param>
	public static FoodSkillIds GetCookingListToFoodSkillIds(List<string> items)
	{
		// Each food's effect skills are read in order, skipping empty entries. Content 101 and 102
		// expand to fixed ID pairs, content 100 marks the whole food as special, and content 900
		// or more is kept as is. Both 100 and 900+ stop reading that food's remaining skills, but
		// skills read before them stay, e.g. effects [a (content 5), b (content 100), c] add a and
		// the food ID, and c is never read.
		FoodSkillIds data = new FoodSkillIds();
		for (int i=0; i<items.Count; i++) {
			var item = SingletonMonoBehaviour<dbFoodMaster>.instance.Get( items[i] );
			for (int sk=0; sk<item.effective.Length; sk++) {
				if( !string.IsNullOrEmpty (item.effective[sk])  ) {
					var skilldata = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get( item.effective[sk] );
					if(skilldata.content < 900 ) {
						if(skilldata.content == 101) {
							data.nomalSkillIds.Add( "ps900" );
							data.nomalSkillIds.Add( "ps901" );
						}
						else if(skilldata.content == 102) {
							data.nomalSkillIds.Add( "ps902" );
							data.nomalSkillIds.Add( "ps903" );
						}
						else if(skilldata.content == 100) {
							data.specialFoodIds.Add(items[i]);
							break; //次の料理へ
						}
						else {
							data.nomalSkillIds.Add( item.effective[sk] );
						}
					}
					else {
						//パッシブスキルは一種類のみ
						data.nomalSkillIds.Add( item.effective[sk] );
						break;
					}
				}
			}
		}

		return data;
	}

	/// <summary>
	/// 料理から抽出したスキルID
	/// </summary>
	public class FoodSkillIds
	{
		/// <summary>
		/// 特殊料理の料理id(100の効果の料理) 
		/// </summary>
		public List<string> specialFoodIds = new List<string>();
		
		/// <summary>
		/// 通常料理(msg)
		/// </summary>
		public List<string> nomalSkillIds = new List<string>();
	}

	/// <summary>
	/// 料理効果を種別ごとに集計
	/// </summary>
	/// <returns>content</returns>
	/// <param name="items">調理済み料理リスト.</param>
	public static Dictionary<int,MultiFoodStateValuePMSet> GetCalcMultiFoodState( List<string> items )
	{
		// Items here are passive skill IDs, read at level 1 and grouped by content. Groups at or
		// above PASSIVE_SERVER_CONTENT start both plus multipliers at 0 instead of 0.8.
		Dictionary<int, MultiFoodStateValuePMSet> ret = new Dictionary<int, MultiFoodStateValuePMSet> ();
		for (int i=0; i<items.Count; i++) {
			var skdt = SingletonMonoBehaviour<dbPassiveSkill>.instance.Get( items[i] );
			skdt.SetTargetLevel( 1 );
			var content = skdt.content;
			var addvalue = skdt.GetValueAddWithLevel();
			var ratevalue = skdt.GetValueRateWithLevel();
			if( !ret.ContainsKey( content ) ) {
				ret[content] = new MultiFoodStateValuePMSet();
				if(skdt.content >= GAMEDEFINE.PASSIVE_SERVER_CONTENT) {
					ret[content].plus.multiAddRate = 0;
					ret[content].plus.multiRateRate = 0;
				}
			}
			var curPM = ret[content];
			
			MultiFoodDataValue curData = null;
			if( skdt.content < GAMEDEFINE.PASSIVE_SERVER_CONTENT ) {
				// Below the threshold a rate of 1 or more goes to plus, keeping the highest, and a
				// lower rate goes to minus, keeping the lowest, e.g. 0.9 then 0.7 leaves
				// minus.rate at 0.7. Higher contents always use plus with rate 1.
				if( ratevalue >= 1 ) {
					curData = curPM.plus;
					if(curData.rate < ratevalue) {
						curData.rate = ratevalue;
					}
				}
				else {
					curData = curPM.minus;
					if(curData.rate > ratevalue) {
						curData.rate = ratevalue;
					}
				}
			}
			//パッシブは数値で入っているが、加算は＋1して判定
			else {
				curData = curPM.plus;
				curData.rate = 1;
			}
			
			// add keeps the largest value seen; because it starts at 0, a negative add is never
			// stored.
			if(curData.add < addvalue) {
				curData.add = addvalue;
			}
			
			// Each effect raises one multiplier, by 0.2 below the threshold and by 1 above it: the
			// add multiplier when the add value is positive, the rate multiplier otherwise.
			if(skdt.content < GAMEDEFINE.PASSIVE_SERVER_CONTENT) {
				if(addvalue > 0) {
					curData.multiAddRate += 0.2f;
				}
				else {
					curData.multiRateRate += 0.2f;
				}
			}
			//パッシブスキルは引く数を把握しておく(100 は100%引かれる0倍とかにマイナスで表記があるので)
			else
			{
				if(addvalue > 0) {
					curData.multiAddRate ++;
				}
				else {
					curData.multiRateRate ++;
				}

			}
			curData.duplicationCnt ++;
		}

		//最後に原点ボーナスを計算(料理効果倍率, 料理効果増減)
		foreach(var key in ret.Keys)
		{
			// Multipliers are floored at 1, e.g. one effect gives 0.8 + 0.2 = 1 and two give 1.2,
			// a side with no effects ends at 1, and a passive group with two positive adds gets
			// multiAddRate 2.
			ret[key].plus.multiRateRate = System.Math.Max(1f, ret [key].plus.multiRateRate);
			ret[key].plus.multiAddRate = System.Math.Max(1f, ret [key].plus.multiAddRate);
			ret[key].minus.multiRateRate = System.Math.Max(1f, ret [key].minus.multiRateRate);
			ret[key].minus.multiAddRate = System.Math.Max(1f, ret [key].minus.multiAddRate);
		}
		return ret;
	}
	
	
	/// <summary>
	/// 複数料理の積算 0%から150% 0固定に見えるけど実際は-100%～150↑
	/// </summary>
	public class MultiFoodDataValue
	{
		/// <summary>
		/// 値...
		/// </summary>
		public float add;
		/// <summary>
		/// 重複カウント(複数有効な場合にちょっといじる 同じ系統無効系)
		/// </summary>
		public int duplicationCnt;
		/// <summary>
		/// 倍率...
		/// </summary>
		public float rate = 1.0f;

		/// <summary>
		/// 複数効果倍率(倍率を上げる)
		/// </summary>
		public float multiRateRate = 0.8f;

		/// <summary>
		/// 複数効果倍率(増減)
		/// </summary>
		public float multiAddRate = 0.8f; 
	}

	/// <summary>
	/// 複数料理計算(2種類)
	/// </summary>
	public class MultiFoodStateValuePMSet
	{
		/// <summary>
		/// 足す
		/// </summary>
		public MultiFoodDataValue plus = new MultiFoodDataValue();
		/// <summary>
		/// 引く
		/// </summary>
		public MultiFoodDataValue minus = new MultiFoodDataValue();
	}
}
