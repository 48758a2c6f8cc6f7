/*
 * Holds one equipment record's build-up, skill and evolution settings, and SetFromRaw copies a
 * MessagePack row into it field by field. rare, buildupLimit, buildupKind and evolutionCnt are
 * narrowed to byte, which in the default unchecked context keeps only the low 8 bits, so 300
 * becomes 44.
 */
using UnityEngine;
using MsgPack;
using MsgPack.Serialization;

/// <summary>
/// 装備防具データ.
/// </summary>
public class entityEquipmentProtectors {

	public string equipmentId;
	public string itemId;
	public int initialBuildup;
	public string initialSkillId;
	public int initialSkillLevel;
	public string initialSkillId2;
	public int initialSkillLevel2;
	public byte rare;
	public string buildupUnderId;
	public byte buildupLimit;
	public byte buildupKind;
	public int buildupValueMax;
	public string evolutionId;
	public byte evolutionCnt;
	public int evolutionGold;
	public int evolutionExp;
	public int point;

	public void SetFromRaw(equipment_protectors_mast_raw raw)
	{
		equipmentId	= raw.equipmentId;
		itemId		= raw.itemId;
		initialBuildup = raw.initialBuildup;
		initialSkillId = raw.initialSkillId1;
		initialSkillLevel = raw.initialSkillLevel1;
		initialSkillId2 = raw.initialSkillId2;
		initialSkillLevel2 = raw.initialSkillLevel2;
		rare		= (byte)raw.rare;
		buildupUnderId = raw.buildupUnderId;
		buildupLimit = (byte)raw.buildupLimit;
		buildupKind = (byte)raw.buildupKind;
		buildupValueMax = raw.buildupValueMax;
		evolutionId = raw.evolutionId;
		evolutionCnt = (byte)raw.evolutionCnt;
		evolutionGold = raw.evolutionGold;
		evolutionExp = raw.evolutionExp;

		point = raw.point;
	}
}
