/*
 * Sets up one middle board piece for a slot: once IsWaitListSetuped passes, ObjSetup attaches the
 * instance under m_attach_root, names it ResName[NN], shows only the part for the slot's column,
 * hides it while unconfirmed, places it by slot and switches m_state to UPDATE. Before that it
 * returns early and must be called again.
 */
using UnityEngine;

public class BaseObjectMiddle : BaseObject {

	//! スロット番号.
	private int m_slot_no = 0;
	public int SlotNo {
		get { return m_slot_no; }
		set { m_slot_no = value; }
	}

	//! 完成状態.
	private	bool	m_confirmed = true;
	public bool		Confirmed {
		get { return m_confirmed; }
		set { m_confirmed = value; }
	}


	private void OnDestroy()
	{
		ObjUnload();
	}
	public override void ObjSetup()
	{
		//-------------------------------------
		//	必要なリソースが取得できるまで、このまま.
		//-------------------------------------
		if(!IsWaitListSetuped()) return;

		//-------------------------------------
		//	指定の親にアタッチ.
		//-------------------------------------
		SetupHierarchy(m_attach_root.transform, m_attach_offset);
		Instance.name = ResName + "[" + SlotNo.ToString("00") + "]";

		//-------------------------------------
		//	表示パーツの調整.
		//-------------------------------------
		if(SlotNo == 0)
		{
			Instance.transform.FindChild("offset_miki/base_miki01").gameObject.SetActive(false);

		} else {
			int	remain = 1;
			if(Confirmed == true) {
				// Cycles the three columns: slot 1 gives 1, 2 gives 2, 3 gives 3, 4 gives 1 again;
				// an unconfirmed piece keeps base_miki01.
				remain = ((SlotNo - 1) % 3) + 1;
			}

			for(int j=0; j<3; j++) {	//	3列なので.
				foreach(Transform child in Instance.transform.FindChild("offset_miki")) {
					if(child.name != "offset_koubou") {
						if(child.name == "base_k_00") {
							child.gameObject.SetActive(true);
						} else {
							child.gameObject.SetActive(("base_miki" + remain.ToString("00")) == child.name);
						}
					}
				}
			}
		}

		//-------------------------------------
		//	未確定ならば、設定を削る.
		//-------------------------------------
		int board_slot = SlotNo;	//	土台のスロット番号.
		if(Confirmed == false) {
			if(SlotNo != 0) {
				int new_slot_num = SingletonMonoBehaviour<dbPlantUser>.instance.GetConfirmedCount();
				if(SingletonMonoBehaviour<dbPlantUser>.instance.IsFirstGrowth() == true) {
					new_slot_num++;
				}
				// An unconfirmed piece is placed at the next free slot: 2 confirmed slots plus
				// first growth gives 3.
				board_slot = new_slot_num;
				Instance.SetActive(false);

			} else if(SlotNo == 0) {
				Instance.SetActive(false);
			}
		}

		//-------------------------------------
		//	位置補正.
		//-------------------------------------
		float pos_y = m_base_slot_pos_y + (m_base_slot_height * (board_slot - 1));
		Instance.transform.localPosition = new Vector3(0.0f, pos_y, 0.0f);
		Instance.transform.localRotation = Quaternion.identity;
		Instance.transform.localScale = Vector3.one;

		//-------------------------------------
		//	セットアップ完了.
		//-------------------------------------
		m_state = STATE.UPDATE;
	}


}
