/*
 * Holds the login-bonus data that is shown on stamp cards. LoginReward values are grouped into
 * LoginRewardSet entries, one per day, and each set can chain to a following set. A
 * LoginRewardSheet orders these sets and can flatten them into one set for the card image.
 * LoginEvent hands out LoginCard entries one at a time in list order. Each LoginCard pairs a sheet
 * with that day's reward set.
 */
using System;
using System.Collections.Generic;

namespace Earth.Login
{
	//
	// 報酬リストのデータ構造
	//
	public struct LoginReward
	{
		public string itemId;
		public int num;
		public int day;
		public bool bStamp;

		/// <summary>
		/// LoginReward is a struct, so code that reads it from a list gets a copy, and any Set call
		/// changes only that copy until it is written back.
		/// </summary>
		public LoginReward( string itemId, int num, int day, bool bStamp )
		{
			this.itemId = itemId;
			this.num = num;
			this.day = day;
			this.bStamp = bStamp;
		}

		public LoginReward( string itemId, int num )
		{
			this.itemId = itemId;
			this.num = num;
			this.day = 0;
			this.bStamp = false;
		}

		public void SetItemId( string itemId )
		{
			this.itemId = itemId;
		}

		public void SetNum( int num )
		{
			this.num = num;
		}

		public void SetDay( int day )
		{
			this.day = day;
		}

		public void SetStamp( bool bStamp )
		{
			this.bStamp = bStamp;
		}
	}

	//
	// 報酬リストセットのデータ構造
	//
	public class LoginRewardSet
	{
		public List<LoginReward> rewardList;
		public int day;
		public bool bStamp;
		public string getMsgId;
		public string nextMsgId;
		public LoginRewardSet nextSet;

		/// <summary>
		/// The list is copied, and every reward in the copy has its day overwritten with the set's
		/// day. Because of the copy, the caller's list keeps its original day values.
		/// </summary>
		public LoginRewardSet( List<LoginReward> rewardList, int day, bool bStamp, string getMsgId, string nextMsgId, LoginRewardSet nextSet )
		{
			// リストをコピーする
			this.rewardList = new List<LoginReward>( rewardList );

			// 日付指定
			for ( int i = 0; i < this.rewardList.Count; i++ ) {
				// The item is read out, changed and stored back, because changing a struct element
				// in place would only alter a temporary copy.
				LoginReward reward = this.rewardList[i];
				reward.SetDay( day );
				this.rewardList[i] = reward;
			}

			// その他入力
			this.day = day;
			this.bStamp = bStamp;
			this.getMsgId = getMsgId;
			this.nextMsgId = nextMsgId;
			this.nextSet = nextSet;
		}
		public LoginRewardSet() : this( new List<LoginReward>(), 0, false, null, null, null )
		{
		}
		public LoginRewardSet( List<LoginReward> rewardList, int day, bool bStamp = false ) : this( rewardList, day, bStamp, null, null, null )
		{
		}
		/// <summary>
		/// Unlike the other constructors, this one leaves each reward's own day and bStamp
		/// untouched. createFeaturedProduct relies on that so every entry keeps the day of the set
		/// it came from.
		/// </summary>
		public LoginRewardSet( List<LoginReward> rewardList )
		{
			this.rewardList = new List<LoginReward>( rewardList );
			this.day = 0;
			this.bStamp = false;
			this.getMsgId = null;
			this.nextMsgId = null;
			this.nextSet = null;
		}
	}

	//
	// 報酬シートのデータ構造
	//
	public class LoginRewardSheet
	{
		public string sheetId;
		public string bannerImg;
		public int sortOrder;
		public List<LoginRewardSet> setList;

		public LoginRewardSheet()
		{
			this.sheetId = null;
			this.bannerImg = null;
			this.setList = new List<LoginRewardSet>();
		}

		//
		// スタンプカードの画像用にデータを作る.
		// json内の各1日にセットされたrewardListの報酬の1つ目しか使わずに拘束する
		//
		public LoginRewardSet createFeaturedProduct()
		{
			// Every set must hold at least one reward, since index 0 is read. Only that first
			// reward is kept, with the set's day and stamp state copied onto it.
			List<LoginReward> rewardList = new List<LoginReward>();
			foreach ( LoginRewardSet rewardSet in this.setList ) {
				LoginReward reward = rewardSet.rewardList [0];
				reward.day = rewardSet.day;
				reward.bStamp = rewardSet.bStamp;
				rewardList.Add( reward );
			}

			return new LoginRewardSet( rewardList );
		}

		//
		// 指定された日付のデータを取得する.
		// 指定日がない場合はnullが戻ります
		//
		public LoginRewardSet findRewardSetData( int day )
		{
			// Returns the first set whose day matches exactly, in list order.
			foreach ( LoginRewardSet rewardSet in this.setList ) {
				if ( rewardSet.day == day ) {
					return rewardSet;
				}
			}
			return null;
		}

		//
		// 指定された報酬受けた合計日付のデータを取得する.
		//
		[Obsolete( "this is not mentainance! use 'findRewardSetData'" )]
		public LoginRewardSet findRewardSetDataFromTotalDay( int totalDay )
		{
			// Days are summed as a running total until the total equals totalDay. For example,
			// with set days 1, 1, 1 and totalDay 2, the second set is returned. If the total
			// passes totalDay without ever matching it, null is returned.
			int day = 0;
			foreach ( LoginRewardSet rewardSet in this.setList ) {
				day += rewardSet.day;
				if ( day == totalDay ) {
					return rewardSet;
				}
			}
			return null;
		}
	}

	public class LoginEvent
	{
		private List<LoginCard> cardList;

		public LoginEvent( List<LoginCard> cardList )
		{
			// The list is stored by reference, so GetNext also removes cards from the caller's
			// list.
			this.cardList = cardList;
		}

		/** 
		* 未始動状態なのか調べます 
		* @return 未始動状態
		*/
		public bool IsNothing()
		{
			if ( this.cardList == null ) {
				return true;
			}
			if ( this.cardList.Count == 0 ) {
				return true;
			}
			return false;
		}

		/**
		* 次に始動させるカードを取得します.
		* このメソッドを呼び出した後のカードはリリースされます 
		* @param  card 取得するカード
		* @return 取得できか
		*/
		public bool GetNext( out LoginCard card )
		{
			card = null;
			if ( this.cardList == null ) {
				return false;
			}
			if ( this.cardList.Count == 0 ) {
				return false;
			}

			// Cards are handed out in first-in, first-out order: the front card is returned and
			// removed.
			card = this.cardList [0];
			this.cardList.Remove( card );
			return true;
		}
	}

	public class LoginCard
	{
		public LoginRewardSheet sheet
		{
			get;
			private set;
		}
		public LoginRewardSet todayReward
		{
			get;
			private set;
		}

		public LoginCard( LoginRewardSheet sheet, LoginRewardSet todayReward )
		{
			this.sheet = sheet;
			this.todayReward = todayReward;
		}

		public int sortOrder
		{
			get {
				if ( this.sheet != null ) {
					return this.sheet.sortOrder;
				}
				return 0;
			}
		}

		public bool CompareData( string cardId )
		{
			if ( this.sheet == null ) {
				return false;
			}
			// If sheetId and cardId are both null, this counts as a match.
			return this.sheet.sheetId == cardId;
		}

		public bool CompareData( ApiInfo info )
		{
			return this.CompareData( info.cardId );
		}
	}
}
