/*
 * Attaches the upper tree piece, then raises it according to the base size.
 */
using UnityEngine;


public class BaseObjectTreeUpper : BaseObject {

	int		m_base_size	= 0;
	public int BaseSize
	{
		get{ return m_base_size; }
		set{ m_base_size = value; }
	}

	public override void ObjSetup()
	{
		//アタッチ
		SetupHierarchy(m_attach_root.transform, m_attach_offset);

		// Size 0 counts as 1; for example, size 3 sits two slot heights above m_base_slot_pos_y.
		int size = (BaseSize == 0) ? 1 : BaseSize;
		Instance.transform.localPosition = new Vector3( 0, m_base_slot_pos_y + m_base_slot_height * (size-1), 0 );

		m_state		= STATE.UPDATE;
	}

	private void OnDestroy(){
		ObjUnload();
	}
}
