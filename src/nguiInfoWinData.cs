/*
 * Holds one info-window request: the target object id, the start and goal positions, floor,
 * message ids and two classification enums, which euiObjInfo fills and reads.
 */
using UnityEngine;

public class nguiInfoWinData
{
    public string msgId;

    public nguiInfoWinData.InfoType infoType;

    public nguiInfoWinData.ObjType objType;

    public string objId;

    public Vector3 startPos;

    public Vector3 goalPos;

    public int floor;

    public string btnMsgId;

    public enum ObjType
    {
        NULL,
        NameLabel,
        ObjModel,
        Pin
    }

    public enum InfoType
    {
        NULL,
        NAVI_GOAL,
        OBJ_MONSTER,
        OBJ_TREASURE,
        UNKNOWN,
        NAVI_PIN,
        MAP_CHANGE
    }
}
