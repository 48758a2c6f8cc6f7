/*
=========================================================================
	<<< エモーショナルスタンプマスタ管理 >>>
=========================================================================
*/


// ==============================
//! entity
// ==============================

public class entityEmotionalStampMast
{
	public string id;
	public string fileName;
	public string anim;
	public string seId;
	public float delayTime;
	public bool register;

	public entityEmotionalStampMast() {}

	public void SetFromRaw(emotional_stamp_mast_raw raw)
	{
		this.id = raw.id;
		this.fileName = raw.fileName;
		this.anim = raw.anim;
		this.seId = raw.seId;
		// Copied unchanged from the raw record, with no unit conversion.
		this.delayTime = raw.delayTime;
		// Only a have value of exactly 1 sets register; 0, 2 or any other value leaves it false.
		this.register = (raw.have == 1) ? true : false;
	}
}
