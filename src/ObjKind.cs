/*
 * Holds one object kind's display settings: prefab path, default action, shadow, label and HP bar
 * offsets, and three levels of detail. SetFromRaw fills it from a MessagePack record, and
 * dbObjKind.AddFromJson fills the same fields from JSON. dbObjKind.SetupWork later derives disDraw
 * from the LOD scale ids.
 */
using UnityEngine;
using MsgPack.Serialization;

public class objKind: ObjectBase
{
    public string               id;            //コードID
    public string               path;          //プレハブの置いてあるファイルパス
    public string               actionid;      //デフォルトのアニメーション

    public float                shadowsize;    //影の大きさ
    public float               dropRadius; //ドロップアイテムの出やすさ(km)

    public float                bookScale;
    public float                bookOffsetY;

    public float                labeloffset; //ダメージなどの表示の開始位置
    public float                hitOffsetX;
    public float                hitOffsetY;
    public float                damageLabelOffsetX;  // ダメージ表示のオフセット
    public float                damageLabelOffsetY;
    public float                hpBarOffsetX;        // HPバー、戦闘開始時ダメージ表示のオフセット
    public float                hpBarOffsetY;

    public int                  unknownIcon;       
    public string               image;

    //LOD関連≦=======
    public int lodNum;
    /// <summary>
    /// Parallel arrays indexed by LOD level, with lodNum as their length: 0 is the hi column set, 1
    /// the lo set and 2 the base set.
    /// </summary>
    public string[] lodFile;
    public string[] lodPrefab;
    /// <summary>
    /// Holds scale ids, not numbers; SetupWork looks each one up in dbObjScale.
    /// </summary>
    public string[] lodScale;
    /// <summary>
    /// SetFromRaw does not set this. dbObjKind.SetupWork computes it as the largest cutoff distance
    /// over the LOD levels that have a file.
    /// </summary>
    public float disDraw;

    //LOD関連＝＝＝＝＝

    #region header
    public objKind() { }

    public void SetFromRaw(obj_kind_mast_raw raw)
    {
        // A null id is stored as the text "null", so the dictionary in dbObjKind never receives a
        // null key.
        this.id             = raw.id != null ? raw.id : "null";
        this.path           = raw.path;
        this.actionid       = raw.actionId;

        this.shadowsize     = raw.shadowSize;
        this.dropRadius     = raw.dropRadius;
        this.bookScale      = raw.bookScale;
        this.bookOffsetY    = raw.bookOffsetY;

        this.labeloffset    = raw.labelOffset;
        this.hitOffsetX     = raw.hitOffsetX;
        this.hitOffsetY     = raw.hitOffsetY;
        this.damageLabelOffsetX   = raw.damageLabelOffsetX;
        this.damageLabelOffsetY   = raw.damageLabelOffsetY;
        this.hpBarOffsetX   = raw.hpBarOffsetX;
        this.hpBarOffsetY   = raw.hpBarOffsetY;

        this.unknownIcon    = (int)raw.unknownIcon; 
        this.image          = raw.image; 

        // The level count is fixed at three, matching the three raw column sets copied below.
        this.lodNum = 3;
        this.lodFile = new string[this.lodNum];
        this.lodPrefab = new string[this.lodNum];
        this.lodScale = new string[this.lodNum];
        
        this.lodFile[0] = raw.hiFile;
        this.lodPrefab[0] = raw.hiPrefab;
        // A missing scale id becomes "default", the same id SetupWork falls back to when a lookup
        // fails.
        this.lodScale[0] = raw.hiScale != null ? raw.hiScale : "default";
        this.lodFile[1] = raw.loFile;
        this.lodPrefab[1] = raw.loPrefab;
        this.lodScale[1] = raw.loScale != null ? raw.loScale : "default";
        this.lodFile[2] = raw.baseFile;
        this.lodPrefab[2] = raw.basePrefab;
        this.lodScale[2] = raw.baseScale != null ? raw.baseScale : "default";
    }
    #endregion // header
}
