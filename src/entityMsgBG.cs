/*
 * Holds one message background row: its id, background id and outside file name, copied field by
 * field from a MessagePack record by SetFromRaw.
 */
using UnityEngine;
using MsgPack.Serialization;


public class entityMsgBG : ObjectBase
{
    public string id;
    public string bgId;
    public string  outsideFilename;

    public void SetFromRaw(cacheMsgBG_raw raw)
    {
        this.id = raw.id;
        this.bgId = raw.bgId;
        this.outsideFilename = raw.outsideFilename;
    }
}
