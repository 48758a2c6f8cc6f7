/*
 * Holds one user's state for a quest: its master entity, its progress and a set of notice bit
 * flags that the methods below test, add and remove.
 */
using System.Collections.Generic;

//====================================================================================================
/*!
 * @brief ユーザ情報
 */
//====================================================================================================
public class entityQuestUser
{
    public entityQuest mQuest; ///< 依頼ID
    public eQUEST_PROGRESS progress; ///< 状態
    public eQUEST_NOTICE notice;
    public List<int> num;

    public entityQuestUser()
    {
        mQuest = null;
        progress = eQUEST_PROGRESS.DISABLE;
        notice = eQUEST_NOTICE.NONE; //お知らせ
        num = new List<int>();
    }

	public bool IsNotice(eQUEST_NOTICE notice)
	{
		// True only when every bit of the argument is already set.
		return ((this.notice & notice) == notice);
	}

	public void AddNotice(eQUEST_NOTICE notice)
	{
		this.notice |= notice;
	}

	public void DelNotice(eQUEST_NOTICE notice)
	{
		// mono では列挙型の定数値をビット反転できないため、int で演算する
		this.notice = (eQUEST_NOTICE) ((int) this.notice & ~(int) notice);
	}
}
