/*
 * Holds one scale setting row: cut-in and cut-off distances, scale distance bounds, angle settings
 * and z offsets, copied from a MessagePack record. dbObjKind.SetupWork reads disCutoff and
 * disCutoffH from these entries to set an object's draw distance.
 */
using MsgPack.Serialization;
using UnityEngine;


public class entityObjScale
{
    public string               id;            //コードID
    public int                  type;          //1:AABB 2:ANGLE
    public float                disCutin;
    public float                disCutoff;
    public float                disCutinH;
    public float                disCutoffH;
    
    //　スケール
    public float                disMin;
    public float                disMax;
    public float                disMinH;
    public float                disMaxH;
    public float                anglePitch;
    public float                angleDisMin;
    public float                angleDisMax;
    public float                zoffsetMin;
    public float                zoffsetMax;

    #region header
    public entityObjScale()
    {
    }

    public void SetFromRaw(obj_scale_mast_raw raw)
    {
        this.id = raw.id;
        this.type = (int)raw.type;
        this.disCutin = raw.disCutin;
        // A zero cut-off is stored as 1000, and disCutoffH below follows the same rule, so an
        // unset distance still gives a positive cutoff. Example: raw 0 becomes 1000, and raw 250
        // stays 250.
        this.disCutoff = (raw.disCutoff == 0 ? 1000 : raw.disCutoff);
        this.disCutinH = raw.disCutinH;
        this.disCutoffH = (raw.disCutoffH == 0 ? 1000 : raw.disCutoffH);
        this.disMin = raw.disMin;
        this.disMax = raw.disMax;
        this.disMinH = raw.disMinH;
        this.disMaxH = raw.disMaxH;
        this.anglePitch = raw.anglePitch;
        this.angleDisMin = raw.angleDisMin;
        this.angleDisMax = raw.angleDisMax;
        this.zoffsetMin = raw.zoffsetMin;
        this.zoffsetMax = raw.zoffsetMax;
    }
    #endregion
}
