/*
 * Holds one buildup master record with its kind, display rate and start and end times.
 */
using UnityEngine;

public class entityBuildupMast : ObjectBase
{
	public string	id;
	public string	kind;
	public long		startDt;
	public long		endDt;
	public float	dispRate;
	
	public void SetFromRaw(buildup_mast_raw raw){
		this.id = raw.id;
		this.kind = raw.kind;
		this.dispRate = raw.dispRate;
		this.startDt = raw.beginDt;
		this.endDt = raw.endDt;
	}
}
