/*
 * Component on a list entry object that carries its 1-based index and bounds, with links to parent
 * and child items.
 */
using UnityEngine;

public class nguiListItem : MonoBehaviour {

	private Transform	m_trans;
	public	int			index;
	public	Bounds		bounds;
	
	public	CallBackOnChangeScale	onChangeScale;
		
	public delegate void CallBackOnChangeScale( nguiListItem item, float dis );


	public Transform trans {
		get {
			if ( m_trans == null ) {
				m_trans = transform;
			}
			return m_trans;
		}
	}
	
	private Transform m_childOffset;
	public Transform childOffset {
		get {
			if ( m_childOffset == null ) {
				m_childOffset = trans.FindChild( "Child_Offset" );
			}
			return m_childOffset;
		}
	}
	
	public nguiListItem parentItem;
	public nguiListItem childItem;
	
	
	/// <summary>
	/// Index 0 marks an item with no entry, in line with the 1-based numbering.
	/// </summary>
	public virtual bool IsValid() {
		if ( index == 0 ) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// When a "Child_Offset" child exists, its nonzero local y becomes the bottom of bounds and its
	/// nonzero local x becomes the right edge; a zero leaves that edge as it is.
	/// </summary>
	public virtual void CalculateBounds() {
		Transform child = childOffset;
		if ( child != null ) {
			Vector3 size = bounds.min;
			Vector3 max  = bounds.max;
			if ( child.localPosition.y != 0f ) {
				size.y = child.localPosition.y;
			}
			if ( child.localPosition.x != 0f ) {
				max.x = child.localPosition.x;
			}
			bounds.SetMinMax( size, max );
		}
	}
	
}
