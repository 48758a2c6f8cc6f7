/*
 * Each LateUpdate, while its parent panel clips, pins this object's x and y to the clip region's
 * center plus offset, so it stays put in view as the content scrolls; z is kept.
 */
using UnityEngine;

public class nguiListItemFixed : MonoBehaviour {

	public UIPanel panel;
	public Vector3 offset = Vector3.zero;

	private Transform m_trans;
	private Vector3   m_pos  = Vector3.zero;



	public void LateUpdate() {
		if ( panel == null ) {
			panel = GetComponentInParent<UIPanel>();
		}
		if ( panel != null && panel.clipping != UIDrawCall.Clipping.None ) {
			if ( m_trans == null ) {
				m_trans = transform;
			}
			
			m_pos = m_trans.localPosition;
			m_pos.x = panel.baseClipRegion.x + panel.clipOffset.x + offset.x;
			m_pos.y = panel.baseClipRegion.y + panel.clipOffset.y + offset.y;
			m_trans.localPosition = m_pos;
		}
	}
	
}
