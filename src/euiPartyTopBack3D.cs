/*
 * Scene whose active state mirrors its party top UI; false without one.
 */
using UnityEngine;

public class euiPartyTopBack3D : euiScene
{
    public euiPartyTop partyTopUI;

    public override bool IsActive()
    {
        return partyTopUI != null ? partyTopUI.IsActive() : false;
    }

    protected override void FinalizeScene()
    {
    }
}
