/// <summary>
/// Holds one class master record. IsRateUpEquip tests an equipment category against the equipKind
/// bit mask, and Identity builds a fresh default record on each access.
/// </summary>
public class entityClassMast
{
	public const int EquipBaseRate = 100;
	
	public byte id;
	public string requiredItemId;
	public byte rebirthCap;
	public byte levelCap;
	public int equipKind;
		
	public void SetFromRaw( class_mast_raw raw ) {
		id = (byte)raw.id;
		requiredItemId = raw.requiredItemId;
		rebirthCap = (byte)raw.rebirthCap;
		levelCap = (byte)raw.levelCap;
		equipKind = (int)raw.equipKind;
	}
		
	public bool IsRateUpEquip( eEQUIPMENT_CATEGORY cate ) {
		// Category n tests bit n-1, so equipKind 5 accepts categories 1 and 3; 0 accepts every
		// category, and bit 0x100000 rejects all of them.
		int shift = (int)cate - 1;
		if ( equipKind == 0 ) {
			return true;
		}
		if ( ( equipKind & 0x100000 ) != 0 ) {
			return false;
		}
		if ( ( equipKind & ( 1 << shift ) ) != 0 ) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// ボタンはないが職業が「無し」と同じものを取得できるクラス
	/// </summary>
	public static entityClassMast Identity {
		get {
			entityClassMast entity = new entityClassMast();
			entity.id = 0;
			entity.levelCap = 1;
			entity.rebirthCap = 0;
			entity.requiredItemId = string.Empty;
			entity.equipKind = 0;
			return entity;
		}
	}
}
