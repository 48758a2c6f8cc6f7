/*
 * Groups an object id with eight related ids, copied from a MessagePack record, and returns them
 * as lists. GetAllIdList gives nine entries with the object's own id first, and GetRelIdList gives
 * the eight related ones. Each call builds a new list, and null ids are kept in place, so
 * positions stay fixed.
 */
using UnityEngine;
using System.Collections.Generic;
using MsgPack.Serialization;

public class entityObjDiscovery
{
    public string id;
    public string relId1;
    public string relId2;
    public string relId3;
    public string relId4;
    public string relId5;
    public string relId6;
    public string relId7;
    public string relId8;

    public void SetFromRaw(cacheObjDiscovery_raw raw)
    {
        this.id = raw.id;
        this.relId1 = raw.relId1;
        this.relId2 = raw.relId2;
        this.relId3 = raw.relId3;
        this.relId4 = raw.relId4;
        this.relId5 = raw.relId5;
        this.relId6 = raw.relId6;
        this.relId7 = raw.relId7;
        this.relId8 = raw.relId8;
    }

    public List<string> GetAllIdList()
    {
        return new List<string>()
        {
            id,
            relId1,
            relId2,
            relId3,
            relId4,
            relId5,
            relId6,
            relId7,
            relId8,
        };
    }

    public List<string> GetRelIdList()
    {
        return new List<string>()
        {
            relId1,
            relId2,
            relId3,
            relId4,
            relId5,
            relId6,
            relId7,
            relId8,
        };
    }
}
