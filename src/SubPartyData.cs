using UnityEngine;

/// <summary>
/// サブパーティーデータ.
/// </summary>
public class SubPartyData
{
	/// <summary>追加モデルのY位置.</summary>
	public static readonly float ModelY = 0.0f;
	/// <summary>追加モデルのZ位置.</summary>
	public static readonly float ModelZ = 8.0f;

	/// <summary>
	/// サイズ.
	/// </summary>
	/// <returns>The monster size.</returns>
	/// <param name="id">Identifier.</param>
	/// <param name="mode">Mode.</param>
	public static eMONSTER_SIZE GetMonsterSize(string id, int mode) {
		if( string.IsNullOrEmpty(id) ) {
			return eMONSTER_SIZE.Unknown;
		}
		entityMonster monster = SingletonMonoBehaviour<dbMonster>.instance.Get(id);
		if( monster == null ) {
			return eMONSTER_SIZE.Unknown;
		}
		// mode indexes cameraSize directly and must lie within its length.
		return (eMONSTER_SIZE)monster.cameraSize[mode];
	}

	/// <summary>
	/// GetEnemyPosition
	/// </summary>
	/// <returns>The enemy position.</returns>
	/// <param name="order">Order.</param>
	public static Vector3 GetEnemyPosition(int order) {
		Vector3 pos = Vector3.zero;
		switch(order)
		{
		case 1:
			pos = SubPartyMng.instance.GetPosData().m1Pos;
			break;
		case 2:
			pos = SubPartyMng.instance.GetPosData().m2Pos;
			break;
		case 3:
			pos = SubPartyMng.instance.GetPosData().m3Pos;
			break;
		}
		// Orders other than 1 to 3 place the enemy at BasePos.
		return pos + SubPartyMng.instance.GetPosData().BasePos;
	}
	
	/// <summary>
	/// GetCameraPosType
	/// </summary>
	/// <returns>The camera position type.</returns>
	/// <param name="id1">Id1.</param>
	/// <param name="id2">Id2.</param>
	/// <param name="id3">Id3.</param>
	/// <param name="mode">Mode.</param>
	public static ePosType GetCameraPosType(string id1, string id2, string id3, int mode) {
		eMONSTER_SIZE[] sizes = new eMONSTER_SIZE[] {
			GetMonsterSize(id1, mode),
			GetMonsterSize(id2, mode),
			GetMonsterSize(id3, mode)
		};
		string[] ids = new string[]{ id1, id2, id3 };

		int bigCount = 0;
		int maxSize = 0;
		int monsterQty = 0;
		for(int i=0; i<3; i++) {
			if( !string.IsNullOrEmpty(ids[i]) ) {
				++monsterQty;
			}
			// Unknown sizes still take part in the maximum, so the enum's order decides their
			// weight.
			if( (int)sizes[i] > maxSize ) {
				maxSize = (int)sizes[i];
			}
			if( (int)sizes[i] >= (int)eMONSTER_SIZE.Large ) {
				++bigCount;
			}
		}
		// The size is capped at 5; with three monsters, two or more large ones pick framing 4 and
		// a single large one picks 5.
		if(maxSize >= 6) {
			maxSize = 5;
		}
		if(2 <= bigCount && 3 <= monsterQty) {
			maxSize = 4;
		} else if(bigCount == 1 && 3 <= monsterQty) {
			maxSize = 5;
		}

		return (ePosType)maxSize;
	}
	/// <summary>
	/// モデルの初期位置・回転・拡大率.
	/// Party members stand at their order's slot facing playerRotY, enemies and treasure boxes at
	/// the enemy slot (BasePos added) facing enemyRotY. mode picks the position data (walk 0,
	/// battle 1); below 0 the current battle mode is used.
	/// </summary>
	public static void GetParam(SubModel.eType modelType, int order, out Vector3 pos, out Vector3 rot, out Vector3 scale
								, string kindId = null, int partyCount = 1, int mode = -1, entityMonster monster = null) {
		PositionData data = (mode < 0) ? SubPartyMng.instance.GetPosData() : SubPartyMng.instance.GetPosData(mode);
		switch(modelType)
		{
		case SubModel.eType.Enemy:
		case SubModel.eType.TreasureBox:
			pos = GetEnemyPosition(order);
			rot = new Vector3(0.0f, data.enemyRotY, 0.0f);
			scale = data.mScl;
			break;
		case SubModel.eType.PartyMember:
			pos = SubPartyMng.instance.GetPosition(order);
			rot = new Vector3(0.0f, data.playerRotY, 0.0f);
			scale = data.pScl;
			break;
		default:
			pos = Vector3.zero;
			rot = Vector3.zero;
			scale = Vector3.one;
			break;
		}
	}
}
