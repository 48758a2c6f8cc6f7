using System;

/// <summary>
/// アチーブメント 
/// </summary>
public class entityAchievement : entityTemplate
{
	/// <summary>
	/// valid 
	/// [デフォルト値]: 0
	/// </summary>
	public Boolean valid;
	
	/// <summary>
	/// listPos 
	/// [デフォルト値]: 0
	/// </summary>
	public int listPos;
	
	/// <summary>
	/// 達成条件 
	/// [デフォルト値]: 0
	/// </summary>
	public int clear;
	
	/// <summary>
	/// 達成条件数値 
	/// [デフォルト値]: 0
	/// </summary>
	public int clearNum;
	
	/// <summary>
	/// 報酬ジェム 
	/// [デフォルト値]: 0
	/// </summary>
	public int rewardGem;
	
	/// <summary>
	/// achievementIdApple 
	/// [デフォルト値]: 0
	/// </summary>
	public string achievementIdApple;
	
	/// <summary>
	/// achievementIdGoogle 
	/// [デフォルト値]: 0
	/// </summary>
	public string achievementIdGoogle;
	
	
	public entityAchievement(){}

	/// <summary>
	/// マスタデータからデータ作成
	/// </summary>
	/// <param name='raw'>マスタから直接読み込んだraw型データ</param>
	public void SetFromRaw(achievement_mast_raw raw)
	{
		id = raw.id;
		valid = (raw.valid == 0) ? false : true;
		listPos = (int)raw.listPos;
		clear = (int)raw.clear;
		clearNum = (int)raw.clearNum;
		rewardGem = (int)raw.rewardGem;
		achievementIdApple = raw.achievementIdApple;
		achievementIdGoogle = raw.achievementIdGoogle;
		
	}

	public string GetSorcialServiceId()
	{
#if UNITY_EDITOR
#if UNITY_ANDROID
        return this.achievementIdGoogle;
#elif UNITY_IOS
        return this.achievementIdApple;
#else
		return "";
#endif
#else
#if UNITY_ANDROID
        return this.achievementIdGoogle;
#elif UNITY_IOS
        return this.achievementIdApple;
#else
		return "";
#endif
#endif
	}
	
	public string NameId
	{
		get
		{
			return id;
		}
	}

	public string TextId
	{
		get
		{
			return id + "_TEXT";
		}
	} 
}
