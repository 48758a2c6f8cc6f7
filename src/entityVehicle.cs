/*
 * Plain data for one vehicle, filled by dbVehicle either field by field from JSON or through
 * SetFromRaw from a MessagePack row.
 */
using UnityEngine;

public class entityVehicle
{
	public string       id;
	public eTRANSPORT   transport;

	public string       labelMsgId;
	public string       vehicleImage;

	public float        speed;
	public float        accelTime;
	public float        rotDegPerSec;
	public Vector3      cameraOffset;
	public float        encountOffset;

	public string       bgId;

	public string       bgmSoundId;

	public entityVehicle()
	{
	}

	public void SetFromRaw(cacheVehicle_raw raw)
	{
		this.id = raw.id;
		this.transport = (eTRANSPORT)raw.transport;
		this.labelMsgId = raw.labelMsgId;
		this.vehicleImage = raw.vehicleImage;
		this.speed = raw.speed;
		this.accelTime = raw.accelTime;
		this.rotDegPerSec = raw.rotDegPerSec;
		// cameraOffset is a Vector3 struct field, so setting its components updates it in place;
		// the raw row stores the three axes separately.
		this.cameraOffset.x = raw.cameraOffsetX;
		this.cameraOffset.y = raw.cameraOffsetY;
		this.cameraOffset.z = raw.cameraOffsetZ;
		this.encountOffset = raw.encountOffset;
		this.bgId = raw.bg;
		this.bgmSoundId = raw.bgmSoundId;
	}
};
