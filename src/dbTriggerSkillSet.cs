/*
 * Loads trigger skill sets, each an id with up to four skill ids, and finds which sets a party can
 * form from the skills its members hold. Both loaders sort each set's ids and pad any set with
 * fewer than four ids into one or more four-entry variants, all stored under the same id in
 * m_cache. GetSkillSetList walks every cached variant with the recursive searchData, which gives
 * each member one slot of the set, and it returns a copy for each full assignment it finds. Awake
 * must run before loading, because it creates the list that the loaders and Clear use.
 */
using UnityEngine;
using System.Collections.Generic;

//--------------------------------------------------

public class entityTriggerSkillSet
{
	public string                  id;
	public List<string>            SkillId;

	/// <summary>
	/// Copies the four raw slots, skipping null or empty ones, and returns how many were skipped.
	/// SkillId keeps only the filled slots, in slot order.
	/// </summary>
	public int SetFromRaw( active_skill_set_mast_raw raw )
	{
		int nullCnt = 0;
		id					= raw.id;
		SkillId				= new List<string>();
		if( !AddSkillId( raw.skillId1 ) ){
			nullCnt++;
		}
		if( !AddSkillId( raw.skillId2 ) ){
			nullCnt++;
		}
		if( !AddSkillId( raw.skillId3 ) ){
			nullCnt++;
		}
		if( !AddSkillId( raw.skillId4 ) ){
			nullCnt++;
		}

		return nullCnt;
	}

	private bool AddSkillId( string skillId )
	{
		if( !string.IsNullOrEmpty( skillId ) ){
			SkillId.Add( skillId );
			return true;
		}
		return false;
	}
}

//--------------------------------------------------

public class dbTriggerSkillSet : SingletonMonoBehaviour<dbTriggerSkillSet>
{
	/// <summary>
	/// Holds every stored set variant; after padding, several entries can share one id.
	/// </summary>
	private List<entityTriggerSkillSet>		m_cache		= null;

	// キャッシュクリア
	public void Clear()
	{
		m_cache.Clear();
	}

	// インスタンス生成チェック
	protected override void Awake()
	{
		base.Awake();

		m_cache = new List<entityTriggerSkillSet>();
	}

	// キャッシュファイルから
	public bool LoadCache( string filename )
	{
		Clear();

		var fullpath = ExternalUtil.CreateFullpath( filename, eLOAD_PATH.CACHE, false );
		// ファイルがあるかcache
		var textReader = new TextReader( fullpath, filename );

		if( textReader.Exist() ) {
			AddFromJson( textReader.text );
			return true;
		}
		
		return false;
	}

	// jsonファイルから読み込み
	private void AddFromJson( string text )
	{
		// 空の要素の数
		int nullCnt = 0;
		
		//スキルIDを入れるtmp
		string skillId;

		List<object> list = (List<object>)MiniJSON.Json.Deserialize( text );
		foreach( Dictionary<string, object> row in list ){
			//アクティブスキルセットID
			nullCnt = 0;
			entityTriggerSkillSet ret = new entityTriggerSkillSet();
			ret.id = dbUtil.GetString( row, "id", null );
			ret.SkillId = new List<string>();
			// Reads skillId1, skillId2 and so on up to PARTY_MEMBER_MAX, counting each field that
			// is missing or empty.
			for( int i = 0; i < GAMEDEFINE.PARTY_MEMBER_MAX; i++ ){
				skillId = dbUtil.GetString( row, "skillId" + (1+i), null );
				if( !string.IsNullOrEmpty( skillId ) ){
					ret.SkillId.Add( skillId );
				}else{
					nullCnt++;
				}
			}
			// Sorting with string.Compare puts the ids in a fixed order, so the index-based
			// padding below repeats the same ids for the same input.
			ret.SkillId.Sort( delegate( string a, string b )
			                 {
				return string.Compare( a, b );
			} );
			//要素が一つしかない場合は、同じ要素で3を充填
			if( nullCnt == 3 ){
				ret.SkillId.Add( ret.SkillId[0] );
				ret.SkillId.Add( ret.SkillId[0] );
				ret.SkillId.Add( ret.SkillId[0] );
				m_cache.Add( ret );
			} else if( nullCnt == 2 ){
				// Two ids [A,B] become three variants: j=0 gives [A,B,A,A], j=1 gives [A,B,A,B]
				// and j=2 gives [A,B,B,B]. Together they cover the 3+1, 2+2 and 1+3 splits of four
				// slots between the two skills.
				for( int j = 0; j < 3 ; j++){
					var entityTest = new entityTriggerSkillSet();
					entityTest.id = ret.id;
					entityTest.SkillId = new List<string>();
					entityTest.SkillId.Add( ret.SkillId[0] );
					entityTest.SkillId.Add( ret.SkillId[1] );
					entityTest.SkillId.Add( ret.SkillId[Mathf.Clamp(j - 1, 0, 1)] );
					entityTest.SkillId.Add( ret.SkillId[Mathf.Clamp(j - 1 + 1, 0, 1)] );
					m_cache.Add( entityTest );
				}
			} else if( nullCnt == 1 ){
				// Three ids [A,B,C] become [A,B,C,A], [A,B,C,B] and [A,B,C,C], one variant for
				// each id that can fill the fourth slot.
				for( int j = 0; j < 3 ; j++){
					var entityTest = new entityTriggerSkillSet();
					entityTest.id = ret.id;
					entityTest.SkillId = new List<string>();
					entityTest.SkillId.Add( ret.SkillId[0] );
					entityTest.SkillId.Add( ret.SkillId[1] );
					entityTest.SkillId.Add( ret.SkillId[2] );
					entityTest.SkillId.Add( ret.SkillId[j] );
					m_cache.Add( entityTest );
				}
			}else{
				m_cache.Add( ret );
			}

		}

	}

	private void AddFromMsgPack(byte[] bytes)
	{
		var pack = new MsgPack.ObjectPacker();
		var rawList = pack.Unpack<active_skill_set_mast_raw[]>( bytes );
		
		for( int i=0; i<rawList.Length; i++ ) {
			entityTriggerSkillSet ret = new entityTriggerSkillSet();
			// Uses the same sort and padding as AddFromJson, but nullCnt comes from the four fixed
			// raw slots.
			int nullCnt = ret.SetFromRaw( rawList[i] );
			ret.SkillId.Sort( delegate( string a, string b )
			                 {
								return string.Compare( a, b );
			} );
			//要素が一つしかない場合は、同じ要素で3を充填
			if( nullCnt == 3 ){
				ret.SkillId.Add( ret.SkillId[0] );
				ret.SkillId.Add( ret.SkillId[0] );
				ret.SkillId.Add( ret.SkillId[0] );
				m_cache.Add( ret );
			} else if( nullCnt == 2 ){
				for( int j = 0; j < 3 ; j++){
					var entityTest = new entityTriggerSkillSet();
					entityTest.id = ret.id;
					entityTest.SkillId = new List<string>();
					entityTest.SkillId.Add( ret.SkillId[0] );
					entityTest.SkillId.Add( ret.SkillId[1] );
					entityTest.SkillId.Add( ret.SkillId[Mathf.Clamp(j - 1, 0, 1)] );
					entityTest.SkillId.Add( ret.SkillId[Mathf.Clamp(j - 1 + 1, 0, 1)] );
					m_cache.Add( entityTest );
				}
			} else if( nullCnt == 1 ){
				for( int j = 0; j < 3 ; j++){
					var entityTest = new entityTriggerSkillSet();
					entityTest.id = ret.id;
					entityTest.SkillId = new List<string>();
					entityTest.SkillId.Add( ret.SkillId[0] );
					entityTest.SkillId.Add( ret.SkillId[1] );
					entityTest.SkillId.Add( ret.SkillId[2] );
					entityTest.SkillId.Add( ret.SkillId[j] );
					m_cache.Add( entityTest );
				}
			}else{
				// A full set is stored as read. A record with all four slots empty also lands here
				// with an empty list, which searchData never matches because its slot loop never
				// runs.
				m_cache.Add( ret );
			}
			
		}
	}
	
	// キャッシュファイルから
	public bool LoadMessagePack(string filename)
	{
		var cacheReader = new CacheReader();
		cacheReader.Initialize(filename, eLOAD_PATH.CACHE, true);
		
		if( cacheReader.Exist() ) {
			// Clears only when the file exists, so a missing file keeps the previous sets, whereas
			// LoadCache clears before checking.
			Clear();
			AddFromMsgPack( cacheReader.GetAllBytes() );
			cacheReader.Terminate();
			
			return true;
		}
		cacheReader.Terminate();
		
		return false;
	}

	// 候補を検索する
	private void searchData(	List< entityTriggerSkillSet >	outList		,	// 出力先
	                        	List< string >					idBuff		,	// workでつかうバッファ
	                        	entityTriggerSkillSet			target		,	// ターゲットデータ
	                        	int								flagBuffer	,	// フラグbitで調べたものを記憶する
	                        	List< List< string > >			skillListList,	// 検索元データ
	                        	int 							depth			// 現在の深さ
	                        )
	{
		// とりあえず未生成だったら作る
		if( idBuff == null ) {
			// The top-level call passes null. The list created here is then shared by all deeper
			// calls, each of which adds at index depth and removes that entry again on the way
			// back.
			idBuff = new List< string >();
		}

		// 検索データが最大数だったら、これ以上検索しなくていい
		if( depth == skillListList.Count ) {
			// Every member has been given a slot at this point; the caller checks flagBuffer for a
			// full match.
			return;
		}
		
		// このプロセスで大元のリストで調べたタイミング
		// ノードは生成しない
		List<string> isSearchList = new List<string>();

		int skillCount = target.SkillId.Count;
		List< string > skillList = skillListList[depth];

		foreach( string scanStr in skillList ) {

			// 再帰で来るわけだけど、全部調べる必要はない
			// 前調べたところと同じアクティブスキルにあたったら調べなくていい
		
			for( int j=0; j<skillCount; ++j ) {
			
				// 調べたかどうかチェック
				if( ( flagBuffer & ( 1 << j ) ) != 0 ) {
					continue;
				}

				// 調べたタイミング、条件に当てはまるかどうかチェック
				bool isSearch = false;
				foreach( string str in isSearchList ) {
					if( target.SkillId[j] == str ) {
						isSearch = true;
						break;
					}
				}
				if( isSearch ){
					continue;
				}
				//--------------------------------------------------------------------------
				// 本格的に検索開始する
				//--------------------------------------------------------------------------

				// このパスで調べた
				if( target.SkillId[j] == scanStr ) {
					
					// 片方のノードをここで生成
					isSearchList.Add( target.SkillId[j] );

					// 調べた
					flagBuffer = flagBuffer | ( 1 << ( j % 32 ) );

					// 次の深さで探索するもの
					idBuff.Add( scanStr );

					// なかったら再帰で深く探索する
					searchData( outList, idBuff, target, flagBuffer, skillListList, depth + 1 );
					
					// 見つかったが帰ってきた
					// 全部調べて4つの条件全部見つかってるかどうかチェック
					if( flagBuffer == 15 ) {

						// 全部見つかっている
						entityTriggerSkillSet addList = new entityTriggerSkillSet();
						addList.id = target.id;
						addList.SkillId = new List<string>( idBuff );
						outList.Add( addList );
					}
					
					// もし、見つかっていなくて調べ終わったらこのパスに条件がないのだから、
					// このパスから抜ける、調べたアクティブスキルをノードにaddして調べたかどうか抜ける
					flagBuffer = flagBuffer & ~( 1 << ( j % 32 ) );
					idBuff.RemoveAt( depth );
				}
			}
		}
	}


	public List< entityTriggerSkillSet > GetSkillSetList( List< List< string > > skillListList )
	{
		// 総数チェック
		if( skillListList.Count != GAMEDEFINE.PARTY_MEMBER_MAX ) {
			return null;
		}
		
		// 中身のリストがゼロかどうかチェック
		foreach( List<string> list in skillListList ) {
			if( list.Count == 0 ) {
				return null;
			}
		}
		
		List< entityTriggerSkillSet > retList = new List< entityTriggerSkillSet >();

		// 検索を開始する
		foreach( entityTriggerSkillSet it in m_cache ) {
			// For example, take members [[A,B],[A],[C],[B]] and the sorted set [A,A,B,C]. Member 0
			// takes A, member 1 the other A, member 2 C and member 3 B, giving one result
			// [A,A,C,B]. Starting member 0 on B instead leaves no B for member 3, so nothing more
			// is added.
			searchData( retList, null, it, 0, skillListList, 0 );
		}

		// Holds one entry per matching assignment, so a set can appear more than once if the
		// members can fill it in different ways.
		return retList;
	}
}
