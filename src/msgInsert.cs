/*
 * Keeps tag insertions as three parallel lists of equal length, created lazily by Add, and replays
 * them into the message manager in Insert. The copy constructor gets fresh lists through
 * CopyValue, so copy and source never share lists.
 */
using System.Collections.Generic;


public class msgInsert {
	// 挿入キー、メッセージリスト
	private List<string>	 m_tag;
	private List<string>	 m_msg;
	private List<eMsgKind>	 m_kind;


	public msgInsert() {
	}
	
	public msgInsert( string tag, string msg, eMsgKind kind = eMsgKind.MsgID ) {
		Add( tag, msg, kind );
	}

	public msgInsert( string tag, int value ) {
		Add( tag, value );
	}

	public msgInsert( msgInsert insert ) {
		if( insert != null ) {
			insert.CopyValue( out m_tag, out m_msg, out m_kind );
		}
	}
	
	public void CopyValue( out List<string> tag, out List<string> msg, out List<eMsgKind> kind ) {
		tag = null;
		if( m_tag != null ) {
			tag = new List<string>( m_tag );
		}
		
		msg = null;
		if( m_msg != null ) {
			msg = new List<string>( m_msg );
		}
		
		kind = null;
		if( m_kind != null ) {
			kind = new List<eMsgKind>( m_kind );
		}
	}
	
	public void Add( string tag, string msg, eMsgKind kind = eMsgKind.MsgID ) {
		if( m_tag == null ) {
			m_tag = new List<string>();
		}
		if( m_msg == null ) {
			m_msg = new List<string>();
		}
		if( m_kind == null ) {
			m_kind = new List<eMsgKind>();
		}
		
		m_tag.Add( tag );
		m_msg.Add( msg );
		m_kind.Add( kind );
	}
	
	/// <summary>
	/// Integers are stored as Text kind, so 12 is inserted as "12".
	/// </summary>
	public void Add( string tag, int value ) {
		Add( tag, value.ToString(), eMsgKind.Text );
	}
	
	public void Insert() {
		if( m_tag != null && m_msg != null && m_kind != null ) {
			// Insertions are replayed from last added to first; with tags A then B added, B is
			// inserted first.
			for( int i = m_tag.Count-1; 0 <= i; i-- ) {
				msgMng.instance.InsertMsg( m_tag[i], m_msg[i], m_kind[i] );
			}
		}
	}

	/// <summary>
	/// After Clear all lists are null, so Insert does nothing until Add runs again.
	/// </summary>
	public void Clear() {
		if( m_tag != null ) {
			m_tag.Clear();
			m_tag = null;
		}
		
		if( m_msg != null ) {
			m_msg.Clear();
			m_msg = null;
		}
		
		if( m_kind != null ) {
			m_kind.Clear();
			m_kind = null;
		}
	}
}
