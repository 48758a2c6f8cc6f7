/*
 * Per-object event hub. Callers register a delegate and an argument under an event kind. Firing a
 * kind runs its delegates in registration order and then empties that list, so each registration
 * fires at most once. Firing Hit also sets a flag on the Scene singleton.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;

//----------------------------------------------------------------
/*!
	@brief	イベント
*/
//----------------------------------------------------------------
public class objEvent : MonoBehaviour
{
	//----------------------------------------------------------------
	/*!
		@brief	イベント種別
	*/
	//----------------------------------------------------------------
	public enum EventKind
	{
		Hit		= 0,
		Miss	= 1,
		Show	= 2,
		/// <summary>
		/// Num counts the real kinds and bounds the loop in ClearEvent; it is not an event itself.
		/// </summary>
		Num,
	}

	public delegate void CommonDelegate( object data );
	/// <summary>
	/// Pairs a callback with the argument given at registration, which is handed back when the
	/// event fires.
	/// </summary>
	public struct CommonDelegateHolder
	{
		public CommonDelegateHolder( CommonDelegate del, object args )
		{
			this.del	= del;
			this.args = args;
		}
		public CommonDelegate	del;
		public object			args;
	}

	//----------------------------------------------------------------
	/*!
		@brief	デリゲート管理
	*/
	//----------------------------------------------------------------
	private class DelegateMng
	{
		//--------------------------------------------------------
		// メンバ変数
		//--------------------------------------------------------
		private Dictionary<int, List<CommonDelegateHolder>> dictList = new Dictionary<int, List<CommonDelegateHolder>>();
		
		//--------------------------------------------------------
		/*!
			@brief	追加
		*/
		//--------------------------------------------------------
		public void Add( int index, CommonDelegateHolder holder )
		{
			// A list is created the first time an index is used; later it is only cleared, never
			// removed.
			if( !dictList.ContainsKey( index ) )
			{
				dictList.Add(index, new List<CommonDelegateHolder>() );
			}
			dictList[ index ].Add( holder );
		}
		
		//--------------------------------------------------------
		/*!
			@brief	削除
		*/
		//--------------------------------------------------------
		public void Del( int index )
		{
			// Drops pending delegates without calling them; an unknown index is ignored.
			if( dictList.ContainsKey( index ) )
			{
				dictList[ index ].Clear();
			}
		}
		
		//--------------------------------------------------------
		/*!
			@brief	実行
		*/
		//--------------------------------------------------------
		public void Run( int index )
		{
			if( !dictList.ContainsKey( index ) )
			{
				return;
			}
			List<CommonDelegateHolder> _list = dictList[index];
			// The count is taken before the loop, so delegates added to this kind while it runs
			// are not called now, and the Clear below discards them too.
			int _total = _list.Count;
			for( int i = 0; i < _total; ++i )
			{
				// Null delegates are skipped.
				if( _list[ i ].del != null )
				{
					_list[ i ].del( _list[ i ].args );
				}
			}
			_list.Clear();
		}
	}

	//--------------------------------------------------------
	//	メンバ変数
	//--------------------------------------------------------
	private DelegateMng delMng = new DelegateMng();


	public void AddEvent( EventKind kind, CommonDelegate del, object args )
	{
		delMng.Add( (int)kind, new CommonDelegateHolder( del, args ) );
	}
	public void DeleteEvent( EventKind kind )
	{
		delMng.Del( (int)kind );
	}
	public void ClearEvent()
	{
		//	この関数を呼んだ時点で無効化したいイベントは全て消すのでループ
		for( int i = 0; i < (int)EventKind.Num; ++i )
		{
			delMng.Del( i );
		}
	}
	/// <summary>
	/// Fires without a real hit: Miss delegates run first, then Hit (setting the Scene flag), then
	/// Show, and each list is emptied.
	/// </summary>
	public void ForceCallEventHit()
	{
		EventMiss();
		EventHit();
		EventShow();
	}

	//--------------------------------------------------------
	//	内部メソッド
	//--------------------------------------------------------
	//	中身を気にして触らなくて良いメソッド
	[System.Reflection.ObfuscationAttribute(Exclude = true)] void EventHit(){ SingletonMonoBehaviour<Scene>.instance.m_EventHit = true; delMng.Run( (int)EventKind.Hit ); }
	/// <summary>
	/// Unlike EventHit, this only runs the delegates and sets no Scene flag.
	/// </summary>
	[System.Reflection.ObfuscationAttribute(Exclude = true)] void EventMiss(){ delMng.Run( (int)EventKind.Miss ); }
	[System.Reflection.ObfuscationAttribute(Exclude = true)] void EventShow(){ delMng.Run( (int)EventKind.Show ); }
}
